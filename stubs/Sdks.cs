// Plain stand-ins for outside SDKs that this machine cannot have: Adjust and AppsFlyer (tracking),
// Facebook (sign-in), UniWebView (in-game web view), Reporter (log viewer); Spine and Vectrosity are
// imported with no type used. Only the members the project calls.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Spine { }
namespace Spine.Unity { }
namespace Vectrosity { }

namespace com.adjust.sdk
{
    /// <summary>Records each tracked event with the session callback parameters in force at that moment.
    /// The real SDK is started by its scene object; here the host or a test enables it.</summary>
    public class Adjust : MonoBehaviour
    {
        private static bool enabled;
        private static readonly Dictionary<string, string> sessionCallbackParameters = new Dictionary<string, string>();
        public static readonly List<KeyValuePair<AdjustEvent, Dictionary<string, string>>> trackedEvents = new List<KeyValuePair<AdjustEvent, Dictionary<string, string>>>();
        public static string deviceToken;

        public static bool isEnabled() { return enabled; }
        public static void setEnabled(bool value) { enabled = value; }
        public static void addSessionCallbackParameter(string key, string value) { sessionCallbackParameters[key] = value; }
        public static void setDeviceToken(string token) { deviceToken = token; }

        public static void trackEvent(AdjustEvent adjustEvent)
        {
            Dictionary<string, string> session = new Dictionary<string, string>(sessionCallbackParameters);
            trackedEvents.Add(new KeyValuePair<AdjustEvent, Dictionary<string, string>>(adjustEvent, session));
            Debug.Log("Adjust.trackEvent " + adjustEvent.eventToken + " session " + string.Join(",", session));
        }
    }

    public class AdjustEvent
    {
        public readonly string eventToken;
        public double? revenue;
        public string currency;
        public readonly Dictionary<string, string> callbackParameters = new Dictionary<string, string>();

        public AdjustEvent(string eventToken) { this.eventToken = eventToken; }
        public void setRevenue(double amount, string currency) { revenue = amount; this.currency = currency; }
        public void addCallbackParameter(string key, string value) { callbackParameters[key] = value; }
    }
}

namespace com.adjust.sdk.purchase
{
    public enum ADJPVerificationState { ADJPVerificationStatePassed, ADJPVerificationStateFailed, ADJPVerificationStateUnknown, ADJPVerificationStateNotVerified }

    public class ADJPVerificationInfo
    {
        public ADJPVerificationState VerificationState;
    }

    /// <summary>Answers "not verified" unless a test sets another answer.</summary>
    public class AdjustPurchase : MonoBehaviour
    {
        public static ADJPVerificationState answer = ADJPVerificationState.ADJPVerificationStateNotVerified;

        public static void VerifyPurchaseAndroid(string itemSku, string itemToken, string developerPayload, Action<ADJPVerificationInfo> verificationInfoCallback, string sceneObjectName)
        {
            verificationInfoCallback(new ADJPVerificationInfo { VerificationState = answer });
        }
    }
}

/// <summary>Records and logs each rich event.</summary>
public class AppsFlyer : MonoBehaviour
{
    public static readonly List<KeyValuePair<string, Dictionary<string, string>>> trackedEvents = new List<KeyValuePair<string, Dictionary<string, string>>>();

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        trackedEvents.Add(new KeyValuePair<string, Dictionary<string, string>>(eventName, eventValues));
        Debug.Log("AppsFlyer.trackRichEvent " + eventName + " " + string.Join(",", eventValues));
    }
}

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result);

    public class LoginResult
    {
        public bool Cancelled;
        public string Error;
        public string RawResult;
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken;
        public string UserId;
    }

    /// <summary>The sign-in refuses unless a test signs an account in (signedInUserId).</summary>
    public static class FB
    {
        public static string signedInUserId;

        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<LoginResult> callback)
        {
            if (signedInUserId == null)
            {
                callback(new LoginResult { Error = "sign-in refused", RawResult = "{}" });
                return;
            }
            AccessToken.CurrentAccessToken = new AccessToken { UserId = signedInUserId };
            callback(new LoginResult { RawResult = "{\"user_id\":\"" + signedInUserId + "\"}" });
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
            Debug.Log("FB.LogOut");
        }
    }
}

public enum UniWebViewTransitionEdge { None, Top, Left, Bottom, Right }

/// <summary>Loads its URL through WWW on a later frame, then raises OnPageFinished with the status
/// (200, or the 404 of a missing file) or OnPageErrorReceived; shows nothing.</summary>
public class UniWebView : MonoBehaviour
{
    public delegate void PageFinishedDelegate(UniWebView webView, int statusCode, string url);
    public delegate void PageErrorReceivedDelegate(UniWebView webView, int errorCode, string errorMessage);
    public delegate bool ShouldCloseDelegate(UniWebView webView);
    public event PageFinishedDelegate OnPageFinished;
    public event PageErrorReceivedDelegate OnPageErrorReceived;
    public event ShouldCloseDelegate OnShouldClose;
    public RectTransform ReferenceRectTransform;
    public bool isShowing;
    private string url;
    private WWW www;

    public void Load(string url, bool skipEncoding = false) { this.url = url; }

    private void Update()
    {
        if (www == null)
        {
            if (url != null) www = new WWW(url);
            return;
        }
        if (!www.isDone) return;
        string error = www.error;
        string loaded = url;
        url = null;
        www = null;
        int status;
        if (error == null) { if (OnPageFinished != null) OnPageFinished(this, 200, loaded); }
        else if (int.TryParse(error.Split(' ')[0], out status)) { if (OnPageFinished != null) OnPageFinished(this, status, loaded); }
        else if (OnPageErrorReceived != null) OnPageErrorReceived(this, -1, error);
    }

    public bool Show(bool fade = false, UniWebViewTransitionEdge edge = UniWebViewTransitionEdge.None, float duration = 0.4f, Action completionHandler = null) { isShowing = true; return true; }
    public bool Hide(bool fade = false, UniWebViewTransitionEdge edge = UniWebViewTransitionEdge.None, float duration = 0.4f, Action completionHandler = null) { isShowing = false; return true; }

    /// <summary>The user asks to close the view (the back button): it closes when OnShouldClose allows.</summary>
    public void AskToClose()
    {
        if (OnShouldClose == null || OnShouldClose(this)) Destroy(this);
    }
}

/// <summary>The in-game log viewer; keeps what it is told.</summary>
public class Reporter : MonoBehaviour
{
    public bool show, fpsShow, reportEnable;

    public void doShow() { show = true; }
    public void SetFpsShow(bool value) { fpsShow = value; }
    public void SetReportEnable(bool value) { reportEnable = value; }
}
