/*
 * Checks PlatformJapan's calls into Adjust, AppsFlyer, the share and web views and Facebook. It
 * does so by reading what those SDK classes record and what Game.Log captures. Results meant for
 * Lua arrive as "Platform:Method" lines from the receivers set up by Game.StartLua. Tests that
 * change static state, such as the culture, the purchase answer or the Facebook user, restore it
 * in finally blocks so later tests start from defaults.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using com.adjust.sdk;
using com.adjust.sdk.purchase;
using Facebook.Unity;
using UnityEngine;
using Xunit;

public class PlatformTests
{
    /// <summary>
    /// xUnit builds a new class instance for each test, so every test gets its own platform with
    /// these session values.
    /// </summary>
    readonly PlatformJapan platform = new PlatformJapan { _uid = "u1", _role = "seer", _server = "s9" };

    [Fact]
    public void TrackingSendsTokensWithSessionParametersWhileAdjustIsOn()
    {
        Game.Reset();
        Adjust.trackedEvents.Clear();
        // While Adjust is disabled, tracking records nothing.
        Adjust.setEnabled(false);
        platform.TrackLogin();
        Assert.Empty(Adjust.trackedEvents);

        Adjust.setEnabled(true);
        platform.TrackRegistration();
        platform.TrackLogin();
        platform.TrackTutorial();
        platform.TrackPushToken("push1");
        platform.TrackLoadResource();
        platform.TrackADView();
        // One event per call, in call order. The first event carries the uid, role and server as
        // callback parameters, and the push token event also sets the device token.
        Assert.Equal(new[] { "gkdabl", "ci7bzj", "w76z81", "15rtlx", "9x1uci", "85ms6h" }, Adjust.trackedEvents.Select(e => e.Key.eventToken));
        Assert.Equal(new[] { "u1", "seer", "s9" }, new[] { "userId", "roleName", "userDistrict" }.Select(k => Adjust.trackedEvents[0].Value[k]));
        Assert.Equal("push1", Adjust.trackedEvents[3].Value["pushToken"]);
        Assert.Equal("push1", Adjust.deviceToken);
    }

    [Fact]
    public void PurchaseVerificationAnswerPicksTheToken()
    {
        Game.Reset();
        Adjust.setEnabled(true);
        CultureInfo culture = CultureInfo.CurrentCulture;
        // A comma-decimal culture checks that 1.5 still reaches AppsFlyer as 1.5 rather than 1,5.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            // Each verification answer maps to its own event token, while the revenue, currency
            // and district stay the same.
            foreach ((ADJPVerificationState state, string token) in new[] { (ADJPVerificationState.ADJPVerificationStateFailed, "5kzvg7"),
                (ADJPVerificationState.ADJPVerificationStateUnknown, "8k8h4j"), (ADJPVerificationState.ADJPVerificationStateNotVerified, "qva9ct"),
                (ADJPVerificationState.ADJPVerificationStatePassed, "rl2qzj") })
            {
                AdjustPurchase.answer = state;
                platform.TrackPurchase("sku1", "item1", "gem_pack", 1.5f, "JPY");
                AdjustEvent sent = Adjust.trackedEvents.Last().Key;
                Assert.Equal(token, sent.eventToken);
                Assert.Equal((1.5, "JPY"), (sent.revenue.Value, sent.currency));
                Assert.Equal("s9", sent.callbackParameters["userDistrict"]);
            }
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
            // Resets the answer so later purchase calls do not inherit the last one.
            AdjustPurchase.answer = ADJPVerificationState.ADJPVerificationStateNotVerified;
        }
        Assert.Contains("TrackPurchase:True,sku1", Game.Log);
        var flyer = AppsFlyer.trackedEvents.Last();
        Assert.Equal("af_level_achieved", flyer.Key);
        Assert.Equal("af_currency=JPY af_revenue=1.5 af_content_id=gem_pack af_content_type=sku1", string.Join(" ", flyer.Value.Select(p => p.Key + "=" + p.Value)));
    }

    [Fact]
    public void ShareSavesTheImageForTheDevice()
    {
        Game.StartLua();
        string image = Path.Combine(Game.NewFolder(), "cat.png");
        File.WriteAllBytes(image, new byte[] { 1, 2, 3 });
        // The image goes in as a file URI; Host.Run lets the copy finish before the asserts.
        platform.Share("title", new Uri(image).AbsoluteUri, "desc");
        Host.Run();
        string saved = Path.Combine(Application.persistentDataPath, "share/share.png");
        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(saved));
        Assert.Contains("AndroidJavaClass com.unitylib.ShareUtil.share(title, " + saved + ", desc)", Game.Log);
        Assert.Contains("Platform:OnShareComplete\ttrue", Game.Log);

        // A missing source reports false to Lua and writes no share file.
        platform.Share("title", new Uri(image + ".missing.jpg").AbsoluteUri, "desc");
        Host.Run();
        Assert.Contains(Game.Log, line => line.StartsWith("Platform:OnShareComplete\tfalse"));
        Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "share/share.jpg")));
    }

    [Fact]
    public void WebViewShowsALoadedPageAndClosesAFailedOne()
    {
        Game.StartLua();
        // The web root is the WWW_FOLDER that StartLua set, and a host name maps to a folder under
        // it.
        string server = Environment.GetEnvironmentVariable("WWW_FOLDER");
        Directory.CreateDirectory(Path.Combine(server, "login.example"));
        File.WriteAllText(Path.Combine(server, "login.example/notice.html"), "<p>notice</p>");
        RectTransform rect = (RectTransform)new GameObject("Frame").transform;

        UniWebView view = (UniWebView)platform.CreateWeb("http://login.example/notice.html", rect);
        Assert.Same(rect, view.ReferenceRectTransform);
        Assert.Same(view.gameObject, GameObject.Find("WebView"));
        // The page loads over several frames, so the test waits until the view shows.
        Game.FramesUntil(() => view.isShowing);
        Assert.Contains("Platform:OnWebComplete\ttrue", Game.Log);
        platform.CloseWeb();
        Assert.Null(GameObject.Find("WebView"));

        platform.CreateWeb("http://login.example/missing.html", rect);
        // A failed page removes its own view.
        Game.FramesUntil(() => GameObject.Find("WebView") == null);
        Assert.Contains("Platform:OnWebComplete\tfalse", Game.Log);

        // With no URL, asking the view to close still tells Lua it was hidden.
        view = (UniWebView)platform.CreateWeb(null, rect);
        view.AskToClose();
        Assert.Contains("Platform:OnWebHide", Game.Log);
    }

    [Fact]
    public void FacebookLoginRefusedThenSignedIn()
    {
        Game.Reset();
        platform.LoginFacebook(false);
        // A refused sign-in leaves both flags false.
        Assert.False(platform._is_doing || platform._is_done_succ);
        Assert.Contains("Facebook login filed:False,sign-in refused,{}", Game.Log);
        try
        {
            FB.signedInUserId = "fb42";
            platform.LoginFacebook(true);
        }
        finally
        {
            // Static Facebook state is reset so that other tests see no signed-in user.
            FB.signedInUserId = null;
            AccessToken.CurrentAccessToken = null;
        }
        Assert.True(platform._is_done_succ);
        Assert.Equal("fb42", platform._done_info);
        // Skip(2) drops the two lines the refused attempt wrote after Reset. The log then shows
        // FB.LogOut between the call and the success line.
        Assert.Equal(new[] { "PlatformJapan.LoginFacebook:True", "FB.LogOut", "Facebook login success:fb42" }, Game.Log.Skip(2));
        platform.LoginGoogle(true);
        Assert.Equal("PlatformJapan.LoginGoogle:True", Game.Log.Last());
    }
}
