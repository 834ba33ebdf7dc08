/*
 * Turns single-finger touches into calls on Lua managers, sent as script strings through
 * XLuaManager.SafeDoString. Update calls MobilePick every frame. A drag that passes a 5-pixel
 * threshold sends incremental move callbacks to the entity and camera managers. A release without
 * a drag raycasts into the scene and reports the hit object's name. StartTouch and EndTouch toggle
 * a flag that gates only that tap report, not move reports. GetInstance lazily builds the single
 * component under a "Boot" object.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using XLua;
using UnityEngine.EventSystems;

/// <summary>
/// calss:触摸管理
/// log:
///   2018.6.7 纯lua版
/// </summary>
[LuaCallCSharp(GenFlag.No)]
public class TouchManager : MonoBehaviour
{
    /// ---- singleton ---- ///
    private static TouchManager instance;

    /// ---- vars ---- ///

    private bool isEnableTouch = false;
    private int characterLayer = 8;
    /// <summary>
    /// Origin for the next move delta. It is rebased after each reported move, so deltas are
    /// incremental rather than measured from the touch start.
    /// </summary>
    private Vector3 oldPosition;
    private Vector3 curPosition;
    /// <summary>
    /// Buffer reused by IsTouchUI and cleared on each call.
    /// </summary>
    List<RaycastResult> results = new List<RaycastResult>();
    /// <summary>
    /// Set once a drag crosses the threshold. It stops the release from being treated as a tap.
    /// </summary>
    private bool isMoved = false;
    /// ---- functions ---- ///

    public static TouchManager GetInstance()
    {
        // First call creates the GameObject and component. A newly created "Boot" is marked
        // DontDestroyOnLoad, but an existing one found by name is used as is.
        if (instance == null)
        {
            GameObject go = new GameObject("TouchManager");
            instance = go.AddComponent<TouchManager>();

            GameObject boot = GameObject.Find("Boot");
            if (boot == null)
            {
                boot = new GameObject("Boot");
                DontDestroyOnLoad(boot);
            }

            if (boot != null)
                go.transform.parent = boot.transform;
        }

        return instance;
    }

    public void Update()
    {
        //摄像机后台和EditorSceneMenuItem会禁用鼠标操作所以用旧方法写点光标
        MobilePick();
    }

    private void MobilePick()
    {
        // Frames with zero or several touches are ignored entirely.
        if (Input.touchCount == 1)
        {
            // A UI hit under the finger skips the whole frame, whatever the phase, so Began or
            // Ended over UI is not handled.
            if (IsTouchUI(Input.GetTouch(0).position))
            {
                return;
            }

            if (Input.GetTouch(0).phase == TouchPhase.Began)
            {
                isMoved = false;
                oldPosition = Input.GetTouch(0).position;
            }
            else if (Input.GetTouch(0).phase == TouchPhase.Moved)
            {
                curPosition = Input.GetTouch(0).position;
                // Example: old (100,200) and current (103,208) give dx 3, dy 8. Since dy is past
                // 5, a move is sent. At (104,203), both deltas are within ±5, so the code returns
                // without rebasing, and small steps accumulate until one axis passes 5.
                float dx = curPosition.x - oldPosition.x;
                float dy = curPosition.y - oldPosition.y;

                //触发moved的像素范围
                if (dx >= -5 && dx <= 5 && dy >= -5 && dy <= 5)
                {
                    return;
                }

                isMoved = true;
                // Numbers are written with the invariant culture, so a comma decimal separator never
                // adds arguments to the Lua call.
                string doString = @"EntityManager:GetInstance():TouchMoveCallBack(" + oldPosition.x.ToString(CultureInfo.InvariantCulture) + ", " + curPosition.x.ToString(CultureInfo.InvariantCulture) + ")";
                // The entity manager gets the old and new x. The camera manager gets dx and dy.
                MonoSingleton<XLuaManager>.Instance.SafeDoString(doString);

                doString = @"CameraManager:GetInstance():TouchMoveCallBack(" + dx.ToString(CultureInfo.InvariantCulture) + ", " + dy.ToString(CultureInfo.InvariantCulture) + ")";
                MonoSingleton<XLuaManager>.Instance.SafeDoString(doString);

                oldPosition = curPosition;
            }
            else if (Input.GetTouch(0).phase == TouchPhase.Ended)
            {
                Camera cam = Camera.main;
                if (cam != null)
                {
                    // The finger's fingerId is passed so the EventSystem checks that touch.
                    bool isUI = EventSystem.current != null && EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId);
                    if (!isUI && !isMoved)
                    {
                        Vector2 p = Input.GetTouch(0).position;
                        // Maps the point into the main camera's viewport rect. Example: rect x
                        // 0.5, width 0.5, Screen.width 1000, and touch x 400 give 500 + 200 = 700.
                        p.x = cam.rect.x * Screen.width + p.x * cam.rect.width;
                        p.y = cam.rect.y * Screen.height + p.y * cam.rect.height;
                        //从摄像机发出到触摸点的射线  
                        Ray ray = cam.ScreenPointToRay(p);
                        //射线检测  
                        RaycastHit hit;
                        // Takes the first collider along the ray at unlimited range. Only its
                        // transform name is reported.
                        if (Physics.Raycast(ray, out hit, Mathf.Infinity))
                        {
                            TouchCallBack(hit.transform.name);
                        }
                    }
                }

                isMoved = false;
            }
        }
    }

    /// <summary>
    /// Returns true when any raycaster in the current EventSystem reports a hit at the point. It
    /// returns false when there is no EventSystem.
    /// </summary>
    private bool IsTouchUI(Vector2 touchPos)
    {
        if (EventSystem.current == null)
            return false;

        PointerEventData pointer = new PointerEventData(EventSystem.current);
        pointer.position = touchPos;

        results.Clear();
        EventSystem.current.RaycastAll(pointer, results);

        if (results.Count > 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Mouse-button-0 counterpart of MobilePick. The UI check runs only on press or hold frames, so
    /// the release frame is not filtered by it.
    /// </summary>
    private void MousePick()
    {
        //只有是通过点击UI界面才允许移动人物
        if (Input.GetMouseButtonDown(0) || Input.GetMouseButton(0))
        {
            if (IsTouchUI(Input.mousePosition))
            {
                return;
            }
        }

        if (Input.GetMouseButtonDown(0))
        {
            isMoved = false;
            oldPosition = Input.mousePosition;
        }

        if (Input.GetMouseButton(0))
        {
            curPosition = Input.mousePosition;
            float dx = curPosition.x - oldPosition.x;
            float dy = curPosition.y - oldPosition.y;

            //触发moved的像素范围
            if (dx >= -5 && dx <= 5 && dy >= -5 && dy <= 5)
            {
                return;
            }

            isMoved = true;
            string doString = @"EntityManager:GetInstance():TouchMoveCallBack(" + oldPosition.x.ToString(CultureInfo.InvariantCulture) + ", " + curPosition.x.ToString(CultureInfo.InvariantCulture) + ")";
            MonoSingleton<XLuaManager>.Instance.SafeDoString(doString);

            doString = @"CameraManager:GetInstance():TouchMoveCallBack(" + dx.ToString(CultureInfo.InvariantCulture) + ", " + dy.ToString(CultureInfo.InvariantCulture) + ")";
            MonoSingleton<XLuaManager>.Instance.SafeDoString(doString);

            oldPosition = curPosition;
        }

        if (Input.GetMouseButtonUp(0))
        {
            Camera cam = Camera.main;
            if (cam != null)
            {
                bool isUI = EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();
                if (!isUI && !isMoved)
                {
                    Vector2 p = Input.mousePosition;
                    p.x = cam.rect.x * Screen.width + p.x * cam.rect.width;
                    p.y = cam.rect.y * Screen.height + p.y * cam.rect.height;
                    //从摄像机发出到触摸点的射线  
                    Ray ray = cam.ScreenPointToRay(p);
                    //射线检测  
                    RaycastHit hit;
                    if (Physics.Raycast(ray, out hit, Mathf.Infinity))
                    {
                        TouchCallBack(hit.transform.name);
                    }
                }
            }

            isMoved = false;
        }
    }

    /// <summary>
    /// 启用触摸
    /// </summary>
    public void StartTouch()
    {
        // The flag is read only by TouchCallBack.
        isEnableTouch = true;
        isMoved = false;
    }

    /// <summary>
    /// 禁用掉触摸
    /// </summary>
    public void EndTouch()
    {
        isEnableTouch = false;
        isMoved = false;
    }

    public Vector3 WorldToScreenPos(Vector3 _worldPos)
    {
        Camera cam = Camera.main;
        if (cam != null)
        {
            // Returns the screen position relative to the screen centre, keeping depth in z.
            // Example: on 1920x1080, a point at screen (960,540) gives (0,0). Width and height are
            // halved by integer division. Without a main camera, the zero vector is returned.
            return cam.WorldToScreenPoint(_worldPos) - new Vector3(Screen.width / 2, Screen.height / 2, 0);
        }

        return new Vector3();
    }

    /// ---- 内部函数 ---- ///

    private void TouchCallBack(string _objName)
    {
        if (isEnableTouch)
        {
            // Null becomes empty. Backslashes are escaped first so the backslashes added
            // afterwards are not doubled. Quotes and line breaks are then escaped to keep the name
            // inside one single-quoted Lua string.
            string safeName = (_objName ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'").Replace("\n", "\\n").Replace("\r", "\\r");
            string doString = @"EntityManager:GetInstance():TouchObjCallBack('" + safeName + @"')";
            MonoSingleton<XLuaManager>.Instance.SafeDoString(doString);
        }
    }
}
