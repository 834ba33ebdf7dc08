/*
 * Checks scene-level helpers: CharacterRender's skin switching, GameUtil's texture and video
 * helpers, and TouchManager's move, tap and projection handling. Touch feeds one touch into Input
 * and runs a frame. Calls picks the manager callbacks out of the log. Those callbacks reach Lua
 * through the receivers defined by Game.StartLua, so each appears as a "Name:Method" line with
 * tab-separated arguments.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Video;
using Xunit;

public class SceneTests
{
    [Fact]
    public void CharacterSkinsSwitchMaterials()
    {
        Game.Reset();
        GameObject character = new GameObject("Wolf");
        SkinnedMeshRenderer skin = new GameObject("Body").AddComponent<SkinnedMeshRenderer>();
        skin.transform.SetParent(character.transform);
        Color grey = new Color(0.5f, 0.5f, 0.5f), red = new Color(1, 0, 0);
        skin.sharedMaterial = new Material(Shader.Find("Standard")) { color = grey };
        CharacterRender render = character.AddComponent<CharacterRender>();
        // The renderer's own material instance; the normal skin must hand back this same instance.
        Material own = skin.material;
        Texture2D texture = new Texture2D();
        // The main texture set here must carry over to every skin.
        render.SetMainTexure(texture);

        // The chosen skin uses the outline shader, with the given rim color and a rim power of 1.
        render.ChangeToChoosedSkin(red);
        Assert.Equal("Custom/OutLine", skin.material.shader.name);
        Assert.Equal(red, skin.material.GetColor("_RimColor"));
        Assert.Equal(1f, skin.material.GetFloat("_RimPower"));
        Assert.Same(texture, skin.material.mainTexture);
        render.ChangeToDeadSkin();
        Assert.Equal("Custom/OccTrans", skin.material.shader.name);
        Assert.Equal(Color.white, skin.material.GetColor("_RimColor"));
        Assert.Same(texture, skin.material.mainTexture);
        render.ChangeToNormalSkin();
        // Back to the original instance, still grey.
        Assert.Same(own, skin.material);
        Assert.Equal(grey, own.color);
        Assert.Same(texture, own.mainTexture);
    }

    [Fact]
    public void SetTextureForGameObjectSetsTheFirstChildRenderer()
    {
        Game.Reset();
        GameObject card = new GameObject("Card");
        // The first child has no renderer, so the call must go on to the Face renderer after it.
        new GameObject("Empty").transform.SetParent(card.transform);
        Renderer face = new GameObject("Face").AddComponent<Renderer>();
        face.transform.SetParent(card.transform);
        face.sharedMaterial = new Material(Shader.Find("Standard")) { mainTexture = new Texture2D() };
        Texture2D texture = new Texture2D();

        GameUtil.SetTextureForGameObject(card, texture, "_MainTex");
        Assert.Same(texture, face.material.mainTexture);
        // A missing property, a null object and an object without a renderer each log one line and
        // change nothing. The log holds exactly these three lines, so the successful call logged
        // nothing.
        GameUtil.SetTextureForGameObject(card, texture, "_Missing");
        GameUtil.SetTextureForGameObject(null, texture, "_MainTex");
        GameUtil.SetTextureForGameObject(new GameObject("Bare"), texture, "_MainTex");
        Assert.False(face.material.HasProperty("_Missing"));
        Assert.Equal(new[] { "prop _Missing undefined when SetTextureForGameObject.", "invalid args when SetTextureForGameObject.", "render undefined when SetTextureForGameObject." }, Game.Log);
    }

    [Fact]
    public void VideoEventsReachLuaWithTheUrlWhole()
    {
        Game.StartLua();
        string file = Path.Combine(Game.NewFolder(), "intro.mp4");
        File.WriteAllText(file, "");
        VideoPlayer video = new GameObject("Video").AddComponent<VideoPlayer>();
        video.url = file;
        GameUtil.AddVideoListener(video);
        video.Prepare();
        video.Play();
        // Quotes, a backslash and a line break must all reach Lua unchanged.
        video.url = "missing \"quoted\" \\ name\r\n.mp4";
        video.Prepare();
        // Substring(20) removes the 20-character prefix made of "UIManager:Broadcast" and the tab.
        Assert.Equal(new[] { "VIDEO_PREPARE\t" + file, "VIDEO_STARTED\t" + file, "VIDEO_REACHED\t" + file, "VIDEO_ERROR\t" + video.url },
            Game.Log.Where(line => line.StartsWith("UIManager:Broadcast\t")).Select(line => line.Substring(20)));
    }

    /// <summary>
    /// Replaces Input's touches with a single touch and runs one frame so TouchManager reads it.
    /// </summary>
    static void Touch(TouchPhase phase, float x, float y)
    {
        Input.touches = new[] { new Touch { phase = phase, position = new Vector2(x, y) } };
        Host.Frame();
    }

    static string[] Calls()
    {
        return Game.Log.Where(line => line.Contains("Manager:Touch")).ToArray();
    }

    [Fact]
    public void TouchMovesAndTapsReachLua()
    {
        Game.StartLua();
        new GameObject("Main Camera").AddComponent<Camera>();
        new GameObject("EventSystem").AddComponent<EventSystem>();
        GameObject wolf = new GameObject("Wolf");
        wolf.transform.position = new Vector3(100, 100, 10);
        wolf.AddComponent<BoxCollider>().size = new Vector3(20, 20, 20);
        TouchManager touch = TouchManager.GetInstance();
        // GetInstance returns one shared instance, which lives under the Boot object.
        Assert.Same(touch, TouchManager.GetInstance());
        Assert.Same(touch.gameObject, GameObject.Find("Boot/TouchManager"));

        Touch(TouchPhase.Began, 95, 95);
        // The move to (100,100) is expected to report nothing. The move to (110,100) gives
        // EntityManager 95 and 110 and a camera delta of 15,5 from the start point (95,95). The
        // next move reports 0,30 from (110,100).
        Touch(TouchPhase.Moved, 100, 100);
        Touch(TouchPhase.Moved, 110, 100);
        Touch(TouchPhase.Moved, 110, 130);
        Touch(TouchPhase.Ended, 100, 100);
        Assert.Equal(new[] { "EntityManager:TouchMoveCallBack\t95\t110", "CameraManager:TouchMoveCallBack\t15\t5",
            "EntityManager:TouchMoveCallBack\t110\t110", "CameraManager:TouchMoveCallBack\t0\t30" }, Calls());

        Game.Log.Clear();
        // Taps before StartTouch and after EndTouch are ignored. Between them, the tap at
        // (100,100) hits the Wolf's box and the one at (300,300) hits nothing.
        Touch(TouchPhase.Began, 100, 100);
        Touch(TouchPhase.Ended, 100, 100);
        touch.StartTouch();
        Touch(TouchPhase.Began, 100, 100);
        Touch(TouchPhase.Ended, 100, 100);
        Touch(TouchPhase.Began, 300, 300);
        Touch(TouchPhase.Ended, 300, 300);
        touch.EndTouch();
        Touch(TouchPhase.Began, 100, 100);
        Touch(TouchPhase.Ended, 100, 100);
        Assert.Equal(new[] { "EntityManager:TouchObjCallBack\tWolf" }, Calls());

        // With the 2340×1080 screen, the expected result is the world x and y minus half the
        // screen, 100−1170 and 100−540, with z kept at 10.
        Assert.Equal(new Vector3(-1070, -440, 10), touch.WorldToScreenPos(wolf.transform.position));
        Object.Destroy(GameObject.Find("Main Camera"));
        // Without a main camera, the result is zero.
        Assert.Equal(Vector3.zero, touch.WorldToScreenPos(wolf.transform.position));

        new GameObject("Main Camera").AddComponent<Camera>();
        // Taps still hit objects when no EventSystem is present.
        Object.Destroy(GameObject.Find("EventSystem"));
        touch.StartTouch();
        Game.Log.Clear();
        Touch(TouchPhase.Began, 100, 100);
        Touch(TouchPhase.Ended, 100, 100);
        Assert.Equal(new[] { "EntityManager:TouchObjCallBack\tWolf" }, Calls());
    }

    [Fact]
    public void TouchMovesKeepTheirDecimalsUnderACommaCulture()
    {
        Game.StartLua();
        TouchManager.GetInstance();
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Touch(TouchPhase.Began, 0, 0);
            // Under de-DE the values must still be written with points, so 12.5 does not become
            // 12,5. This move of 12.5 is reported, unlike the 5,5 move in the previous test.
            Touch(TouchPhase.Moved, 12.5f, 0.25f);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
        Assert.Equal(new[] { "EntityManager:TouchMoveCallBack\t0\t12.5", "CameraManager:TouchMoveCallBack\t12.5\t0.25" }, Calls());
    }
}
