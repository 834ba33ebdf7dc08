/*
 * Launches the Boot scene end to end and checks what it leaves behind: the version file in the
 * persistent folder, the channel and SDK state, the UI and Boot objects, and the log lines. The
 * resource tests build a server folder with Server and pass it to Game.Launch, which exposes it
 * through WWW_FOLDER. A second Launch on the same persistent folder shows what the first one
 * downloaded.
 */
using System.IO;
using AssetBundles;
using GameChannel;
using SDK;
using UnityEngine;
using Xunit;

public class LaunchTests
{
    [Fact]
    public void LaunchBuildsTheBootScene()
    {
        string persistent = Game.Launch();
        Assert.Equal("1.0.0", File.ReadAllText(Path.Combine(persistent, "app_version.bytes")));
        Assert.IsType<TestChannel>(Singleton<ChannelManager>.instance.channel);
        Assert.True(Singleton<ChannelManager>.instance.isSDKInit);
        GameObject layer = GameObject.Find("UIRoot/LaunchLayer");
        // 2496×1152 keeps the same 13:6 shape as the 2340×1080 screen set by Game.Reset.
        Assert.Equal(new Vector2(2496, 1152), layer.GetComponent<CanvasScalerExtend>().referenceResolution);
        Assert.NotNull(GameObject.Find("UIRoot/LaunchLayer/UILaunch").GetComponent<AssetbundleUpdater>());
        Assert.Same(layer.transform, UINoticeTip.Instance.UIGameObject.transform.parent);
        Assert.NotNull(GameObject.Find("Boot/AudioManager").GetComponent<AudioManager>());
        Assert.NotNull(GameObject.Find("Boot/SDKCarrier").GetComponent<PurchaseManager>());
        Assert.Contains("HotfixMain: no patch", Game.Log);
    }

    [Fact]
    public void OnlyANewerShippedAppVersionWipesThePersistentFolder()
    {
        // With no cached version the folder is kept, an older 0.9.0 wipes it, and an equal 1.0.0
        // keeps it. The marker file shows whether the wipe ran.
        foreach ((string cached, bool kept) in new[] { (null, true), ("0.9.0", false), ("1.0.0", true) })
        {
            string persistent = Game.NewFolder();
            File.WriteAllText(Path.Combine(persistent, "marker"), "");
            if (cached != null) File.WriteAllText(Path.Combine(persistent, "app_version.bytes"), cached);
            Game.Launch(persistent);
            Assert.Equal(kept, File.Exists(Path.Combine(persistent, "marker")));
        }
    }

    [Fact]
    public void VersionsCompareNumberByNumber()
    {
        // Parts compare as numbers, so 10 beats 9, and 1.0 against 1.0.0 is not taken as newer.
        Assert.True(BuildUtils.CheckIsNewVersion("1.9.0", "1.10.0"));
        Assert.False(BuildUtils.CheckIsNewVersion("1.10.0", "1.9.0"));
        Assert.False(BuildUtils.CheckIsNewVersion("1.0", "1.0.0"));
    }

    [Fact]
    public void APrefabThatNoBundleHoldsIsLoggedAndTheLaunchGoesOn()
    {
        string persistent = Game.NewFolder();
        // A ui bundle holding only the AudioManager prefab, so the notice prefab cannot be found.
        File.WriteAllBytes(Path.Combine(persistent, "ui"), Game.Zip("UI/Prefabs/Common/AudioManager.prefab", ""));
        Game.Launch(persistent);
        Assert.Contains("notice load error:UI/Prefabs/Common/UINoticeTip.prefab", Game.Log);
        Assert.NotNull(GameObject.Find("Boot/AudioManager"));
        Assert.NotNull(GameObject.Find("Boot/SDKCarrier"));
    }

    static string Server(string version)
    {
        // Lays out a version file, a manifest naming the lua and ui bundles, a lua bundle whose
        // HotfixMain prints a marker line, and a copy of the shipped ui bundle.
        string root = Game.NewFolder(), address = Path.Combine(root, "cdn.example/Android1.0.0/Japan");
        Directory.CreateDirectory(address);
        File.WriteAllText(Path.Combine(address, "res_version.bytes"), version);
        File.WriteAllBytes(Path.Combine(address, "Test"), Game.Zip("AssetBundleManifest", "lua\nui"));
        File.WriteAllBytes(Path.Combine(address, "lua"), Game.Zip("HotfixMain.lua", "print('hotfix from the server')"));
        File.Copy(Path.Combine(Application.streamingAssetsPath, "ui"), Path.Combine(address, "ui"));
        return root;
    }

    [Fact]
    public void NewerResourcesAreDownloadedAndLoadedByTheNextLaunch()
    {
        string server = Server("1.0.1");
        string persistent = Game.Launch(null, server);
        Assert.Equal("1.0.1", File.ReadAllText(Path.Combine(persistent, "res_version.bytes")));
        // The download lands during this launch, but its hotfix runs only on the next one.
        Assert.DoesNotContain("hotfix from the server", Game.Log);

        Game.Launch(persistent, server);
        Assert.Contains("hotfix from the server", Game.Log);
        Assert.Contains("AssetbundleUpdater: resources up to date, 1.0.1", Game.Log);
    }

    [Fact]
    public void SameResourceVersionDownloadsNothing()
    {
        string persistent = Game.Launch(null, Server("1.0.0"));
        Assert.Contains("AssetbundleUpdater: resources up to date, 1.0.0", Game.Log);
        // With the same version, no lua bundle is written to the persistent folder.
        Assert.False(File.Exists(Path.Combine(persistent, "lua")));
    }

    [Fact]
    public void AnUnreachableServerIsLoggedAndTheLaunchEnds()
    {
        // The default server folder is empty, so the version request fails with 404.
        Game.Launch();
        Assert.Contains(Game.Log, line => line.StartsWith("AssetbundleUpdater: server version error: 404"));
        Assert.NotNull(GameObject.Find("Boot/SDKCarrier"));
    }
}
