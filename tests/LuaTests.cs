/*
 * Drives C# from Lua through XLua. It covers hotfixes that replace GameLaunch methods until they
 * are set back to nil, and a HoverButton built and pressed from Lua. It also covers GameLaunch's
 * static reporter calls and the clean-up its OnDestroy does.
 */
using UnityEngine;
using UnityEngine.UI;
using XLua;
using Xunit;

public class LuaTests
{
    [Fact]
    public void HotfixReplacesAMethodUntilCleared()
    {
        Game.StartLua();
        // Stored before the hotfix, so the later 0 shows that the hotfixed SetAppID did not store
        // 7.
        GameLaunch.SetAppID(0);
        GameObject bg = new GameObject("Bg");
        GameLaunch launch = new GameObject("Boot").AddComponent<GameLaunch>();
        launch.BgTran = bg.transform;
        XLuaManager.Instance.SafeDoString(@"
            xlua.hotfix(CS.GameLaunch, 'IsDebugMode', function() return true end)
            xlua.hotfix(CS.GameLaunch, 'SetAppID', function(id) print('SetAppID in Lua', id) end)
            xlua.hotfix(CS.GameLaunch, 'OnDestroy', function(self) print('OnDestroy in Lua', type(self)) end)");
        Assert.True(GameLaunch.IsDebugMode());
        GameLaunch.SetAppID(7);
        Object.Destroy(launch.gameObject);
        Assert.Contains("SetAppID in Lua\t7", Game.Log);
        Assert.Contains("OnDestroy in Lua\tuserdata", Game.Log);
        Assert.Equal(0, GameLaunch.GetAppID());
        // The Lua OnDestroy ran instead of the C# one, so the background survives; the last test
        // in this class shows the C# one destroying it.
        Assert.True(bg != null);

        XLuaManager.Instance.SafeDoString(@"
            xlua.hotfix(CS.GameLaunch, 'IsDebugMode', nil)
            xlua.hotfix(CS.GameLaunch, 'SetAppID', nil)
            xlua.hotfix(CS.GameLaunch, 'OnDestroy', nil)");
        // Passing nil restores each original method.
        Assert.False(GameLaunch.IsDebugMode());
        GameLaunch.SetAppID(7);
        Assert.Equal(7, GameLaunch.GetAppID());
    }

    [Fact]
    public void HoverButtonFromLua()
    {
        LuaEnv lua = new LuaEnv();
        HoverButton button = (HoverButton)lua.DoString("b = CS.UnityEngine.UI.HoverButton() return b")[0];
        string hovers = "";
        button.OnHover.AddListener(hover => hovers += hover + " ");
        lua.DoString("b:OnPointerDown(nil) b:OnPointerUp(nil) b:OnPointerExit(nil) b:OnPointerDown(nil) b:OnPointerExit(nil)");
        // Only changes of state are reported. The Exit right after Up adds nothing, while the Exit
        // after the second Down reports False.
        Assert.Equal("True False True False ", hovers);
        Assert.Same(button.OnHover, lua.DoString("return b.OnHover")[0]);

        // A constructor argument the binding does not take makes pcall return false with the
        // binding's message. A string passed as self fails with a wrapped C# exception.
        object[] made = lua.DoString("return pcall(CS.UnityEngine.UI.HoverButton, 1)");
        Assert.False((bool)made[0]);
        Assert.Contains("invalid arguments to UnityEngine.UI.HoverButton constructor!", (string)made[1]);
        object[] wrong = lua.DoString("return pcall(b.OnPointerDown, 'not a button', nil)");
        Assert.False((bool)wrong[0]);
        Assert.StartsWith("c# exception:", (string)wrong[1]);
    }

    [Fact]
    public void ReporterCallsReachAnActiveReporterOnly()
    {
        Game.Reset();
        Reporter reporter = new GameObject("Reporter").AddComponent<Reporter>();
        GameLaunch.ShowReporter();
        GameLaunch.SetFpsShow(true);
        GameLaunch.EnableReporter(true);
        Assert.True(reporter.show && reporter.fpsShow && reporter.reportEnable);
        reporter.gameObject.SetActive(false);
        GameLaunch.SetFpsShow(false);
        GameLaunch.EnableReporter(false);
        // Calls are dropped while the reporter object is inactive, so the flags stay true.
        Assert.True(reporter.fpsShow && reporter.reportEnable);
    }

    [Fact]
    public void OnDestroyReleasesTheSplashAndTheBackground()
    {
        Game.Reset();
        GameLaunch launch = new GameObject("Boot").AddComponent<GameLaunch>();
        Texture2D splash = launch.SplashTexture = new Texture2D();
        GameObject bg = new GameObject("Bg");
        launch.BgTran = bg.transform;
        Object.Destroy(launch.gameObject);
        Assert.True(splash == null);
        Assert.True(bg == null);
    }
}
