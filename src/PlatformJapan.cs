/*
 * Connects the game to outside services and reports outcomes back to Lua through XLuaManager.
 * Adjust events are sent only while Adjust is enabled, and they carry the user, role and server
 * fields inherited from BasePlatform. Purchases go through Adjust's Android verification, whose
 * later callback reads the price and currency that TrackPurchase stored, and also send an
 * AppsFlyer event. Share, the single UniWebView and Facebook login each report their results
 * either to Lua or to the inherited login-state fields.
 */
using UnityEngine;
using com.adjust.sdk;
using com.adjust.sdk.purchase;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using AssetBundles;

public class PlatformJapan : BasePlatform
{
    /// <summary>
    /// These hold the price and currency of the latest TrackPurchase for VerificationInfoDelegate,
    /// which receives only the verification info. The currency stays USD until the first purchase.
    /// </summary>
    private float __price;
    private UniWebView __web_view;
    private string __currency = "USD";

    public bool isEnabled()
    {
        return Adjust.isEnabled();
    }

    public override void TrackRegistration()
    {
        if (isEnabled())
        {
            AdjustEvent adjustEvent = new AdjustEvent ("gkdabl");
            // Session callback parameters stay attached to later Adjust events too, not just this
            // one.
            Adjust.addSessionCallbackParameter ("userId",_uid);
            Adjust.addSessionCallbackParameter ("roleName",_role);
            Adjust.addSessionCallbackParameter ("userDistrict",_server);
            Adjust.trackEvent(adjustEvent);
        }
    }

    public override void TrackPushToken(string p_device_push_token)
    {
        if (isEnabled())
        {
            AdjustEvent adjustEvent = new AdjustEvent ("15rtlx");
            Adjust.addSessionCallbackParameter ("userId",_uid);
            Adjust.addSessionCallbackParameter ("pushToken",p_device_push_token);
            Adjust.trackEvent(adjustEvent);
            // Besides being sent as an event parameter, the token is registered with Adjust as the
            // device's push token.
            Adjust.setDeviceToken (p_device_push_token);
        }
    }

    public override void TrackLogin()
    {
        if (isEnabled())
        {
            AdjustEvent adjustEvent = new AdjustEvent ("ci7bzj");
            Adjust.addSessionCallbackParameter ("userId",_uid);
            Adjust.addSessionCallbackParameter ("roleName",_role);
            Adjust.addSessionCallbackParameter ("userDistrict",_server);
            Adjust.trackEvent(adjustEvent);
        }
    }

    public virtual void TrackTutorial()
    {
        if (isEnabled())
        {
            AdjustEvent adjustEvent = new AdjustEvent ("w76z81");
            Adjust.addSessionCallbackParameter ("userId",_uid);
            Adjust.addSessionCallbackParameter ("roleName",_role);
            Adjust.addSessionCallbackParameter ("userDistrict",_server);
            Adjust.trackEvent(adjustEvent);
        }
    }

    public override void TrackLoadResource()
    {
        if (isEnabled())
        {
            AdjustEvent adjustEvent = new AdjustEvent ("9x1uci");
            Adjust.trackEvent(adjustEvent);
        }
    }

    public override void TrackADView()
    {
        if (isEnabled())
        {
            AdjustEvent adjustEvent = new AdjustEvent ("85ms6h");
            Adjust.trackEvent(adjustEvent);
        }
    }

    private IEnumerator StartShare(string p_title, string p_image_url, string p_desc)
    {
        WWW www = new WWW(p_image_url);
        yield return www;
        bool invalid = true;
        string error = string.Empty;
        try {
            // A download error and an empty body both count as invalid. Reading the result is
            // wrapped in a try block, and any exception message it throws becomes the reason.
            invalid = www == null || !string.IsNullOrEmpty(www.error) || www.bytes == null || www.bytes.Length == 0;
        }
        catch (System.Exception ex) {
            Debug.Log ("share load error:" + ex.Message);
            invalid = true;
            error = ex.Message;
        }
        if (invalid)
        {
            Debug.Log("share load error:" + p_image_url);
            // Lua gets the reason as a quoted string: the caught message, else the download's error.
            string reason = GameUtil.EscapeLuaString(string.IsNullOrEmpty(error) ? www.error : error);
            www.Dispose();
            XLuaManager.Instance.SafeDoString("Platform:GetInstance():OnShareComplete(false, \"" + reason + "\")");
            yield break;
        }

        // The name is always "share." plus an extension taken from the URL, so each share
        // overwrites the previous image.
        string filename = "share." + GameUtility.GetFileExtension(p_image_url);
        string path = AssetBundleUtility.GetPersistentDataPath("share/" + filename);

        GameUtility.SafeWriteAllBytes(path, www.bytes);
        www.Dispose();
        Debug.Log ("share:" + path);
        AndroidJavaClass share = new AndroidJavaClass ("com.unitylib.ShareUtil");
        share.CallStatic ("share", p_title, path,p_desc);

        // Success is reported as soon as the static call returns. Nothing here waits for the
        // outcome of the share itself.
        XLuaManager.Instance.SafeDoString("Platform:GetInstance():OnShareComplete(true)");
    }
    
    public override void Share(string p_title, string p_image_url, string p_desc)
    {
        // StartCoroutine needs a MonoBehaviour, so the coroutine runs on TouchManager's instance
        // and stops if that object is destroyed or deactivated.
        TouchManager.GetInstance().StartCoroutine(StartShare(p_title, p_image_url, p_desc));
    }

    public override Component CreateWeb(string p_url, RectTransform p_rect)
    {
        GameObject go = GameObject.Find("WebView");
        if (go == null)
        {
            go = new GameObject("WebView");
        }

        // An existing object named WebView is reused, but each call still adds a new UniWebView
        // component, and __web_view keeps only the latest one.
        __web_view = go.AddComponent<UniWebView>();
        __web_view.ReferenceRectTransform = p_rect;
        __web_view.OnPageFinished += OnWebLoadComplete;
        __web_view.OnPageErrorReceived += OnWebLoadComplete;
        __web_view.OnShouldClose += OnWebHide;

        // With an empty URL nothing loads, so no completion callback fires until a later Load.
        if (!string.IsNullOrEmpty (p_url))
        {
            __web_view.Load(p_url, false);
        }
        
        return __web_view;
    }

    private void OnWebLoadComplete(UniWebView webView, int success, string url)
    {
        // Only codes 200 through 206 count as success. A 200 shows the view and reports true,
        // while a 404 or any other code reports false and closes the view.
        bool is_success = success >= 200 && success < 207;
        Debug.Log (string.Format("load complete:{0},{1}", success,url));
        if (is_success)
        {
            webView.Show(false, UniWebViewTransitionEdge.None, 0.4f, null);
            XLuaManager.Instance.SafeDoString ("Platform:GetInstance():OnWebComplete(true)");
        }
        else
        {
            XLuaManager.Instance.SafeDoString ("Platform:GetInstance():OnWebComplete(false)");
            CloseWeb ();
        }
    }

    private bool OnWebHide(UniWebView webView)
    {
        XLuaManager.Instance.SafeDoString ("Platform:GetInstance():OnWebHide()");
        // Returning true lets UniWebView go on closing after Lua has been told.
        return true;
    }

    public override void CloseWeb()
    {
        if (__web_view != null)
        {
            __web_view.Hide(false, UniWebViewTransitionEdge.None, 0.0f, null);
            // This destroys the whole host object at once, together with any other components on
            // it. Clearing the field makes repeated calls do nothing.
            Object.DestroyImmediate(__web_view.gameObject);
            __web_view = null;
        }
    }

    private void VerificationInfoDelegate(ADJPVerificationInfo verificationInfo)
    {
        // Failed, unknown and not-verified states each get their own event, and every other state
        // takes the last one.
        AdjustEvent adjustEvent = null;

        if (verificationInfo.VerificationState == ADJPVerificationState.ADJPVerificationStateFailed)
        {
            adjustEvent = new AdjustEvent ("5kzvg7");
        }
        else if (verificationInfo.VerificationState == ADJPVerificationState.ADJPVerificationStateUnknown)
        {
            adjustEvent = new AdjustEvent ("8k8h4j");
        }
        else if (verificationInfo.VerificationState == ADJPVerificationState.ADJPVerificationStateNotVerified)
        {
            adjustEvent = new AdjustEvent ("qva9ct");
        }
        else
        {
            adjustEvent = new AdjustEvent ("rl2qzj");
        }

        // The revenue comes from the values stored by the most recent TrackPurchase.
        adjustEvent.setRevenue (__price, __currency);
        adjustEvent.addCallbackParameter("userId", _uid);
        adjustEvent.addCallbackParameter("userDistrict", _server);
        Debug.Log ("TrackPurchase: done," + adjustEvent.eventToken);
        Adjust.trackEvent(adjustEvent);
    }
    
    public override void TrackPurchase(string p_receipt_or_item_sku, string p_transactionId_or_item_token, string p_productId_or_developer_payload, float p_price, string p_currency)
    {
        Debug.Log ("TrackPurchase:" + isEnabled() + "," + (string.IsNullOrEmpty(p_receipt_or_item_sku) ? "sku invalid." : p_receipt_or_item_sku));
        Debug.Log ("TrackPurchase:" + (string.IsNullOrEmpty(p_transactionId_or_item_token) ? "item token invalid." : p_transactionId_or_item_token));
        Debug.Log ("TrackPurchase:" + (string.IsNullOrEmpty(p_productId_or_developer_payload) ? "product id invalid." : p_productId_or_developer_payload));
        if (isEnabled())
        {
            // These are stored before verification starts, because its result arrives later
            // through VerificationInfoDelegate.
            __price = p_price;
            __currency = p_currency;
            AdjustPurchase.VerifyPurchaseAndroid(p_receipt_or_item_sku,
                p_transactionId_or_item_token,
                p_productId_or_developer_payload,
                VerificationInfoDelegate,
                "AdjustPurchase");

            // The AppsFlyer event is sent immediately, whatever the verification outcome, but only
            // while Adjust is enabled.
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("af_currency", p_currency);
            // Written with the invariant culture: a dot decimal whatever the machine's culture.
            dict.Add("af_revenue", p_price.ToString(System.Globalization.CultureInfo.InvariantCulture));
            dict.Add("af_content_id", p_productId_or_developer_payload);
            dict.Add("af_content_type", p_receipt_or_item_sku);
            AppsFlyer.trackRichEvent("af_level_achieved", dict);
        }
    }
    
    public override void LoginFacebook(bool p_change)
    {
        // The shared login state is cleared first, so _is_doing reads true and no old result
        // remains until the callback below runs.
        _is_doing = true;
        _is_done_succ = false;
        _done_info = string.Empty;
        Debug.Log("PlatformJapan.LoginFacebook:" + p_change);
        if (true == p_change)
        {
            FB.LogOut();
        }
        FB.LogInWithReadPermissions(new List<string>(){ "public_profile", "user_friends" }, result =>
            {
                _is_doing = false;
                // Success is judged by FB.IsLoggedIn, not by the result object. _done_info gets
                // the Facebook user id and stays empty on failure or cancel.
                _is_done_succ = FB.IsLoggedIn;
                if (_is_done_succ)
                {
                    _done_info = AccessToken.CurrentAccessToken.UserId;
                    Debug.Log("Facebook login success:" + AccessToken.CurrentAccessToken.UserId);
                }
                else
                {
                    Debug.Log(string.Format("Facebook login filed:{0},{1},{2}", result.Cancelled, result.Error, result.RawResult));
                }
            });
    }
    
    public override void LoginGoogle(bool p_change)
    {
        Debug.Log ("PlatformJapan.LoginGoogle:" + p_change);
    }
}
