/*
 * Boots the game from a Unity scene: the Start coroutine sets frame rate, server settings and
 * logging, syncs the app version and package name from streaming assets, initialises the asset
 * bundle manager, loads the Lua bundle and starts XLua hotfixes. It then sizes the launch canvas,
 * builds the notice tip and audio manager objects, starts the update check and adds the purchase
 * carrier under Boot. Each nested routine is yielded in turn, so every step waits for the one
 * before it. Static getters and setters share values such as camera size, server addresses, app
 * and bundle IDs and a cached web version string. Apart from the Routine iterators, each method
 * first checks a static DelegateBridge field and, when XLua has set it, runs the Lua replacement
 * instead of the C# body.
 */
using SDK;
using System.Collections;
using System.Collections.Generic;
using AssetBundles;
using UnityEngine;
using UnityEngine.UI;
using XLua;

[XLua.HotfixAttribute(XLua.HotfixFlag.Stateless)]
[XLua.LuaCallCSharpAttribute(XLua.GenFlag.No)]
public class GameLaunch : MonoBehaviour
{
	/// <summary>
	/// Set by XLua when a Lua hotfix replaces the constructor; while it is null the constructor
	/// does nothing else.
	/// </summary>
	private static DelegateBridge _c__Hotfix0_ctor;
	public GameLaunch()
	{
		DelegateBridge bridge = _c__Hotfix0_ctor;
		if (null != bridge)
		{
			bridge.__Gen_Delegate_Imp18(this);
		}
	}

	private const string RES_SERVER_ADDRESS = "https://cdn.example/Android{0}/Japan/";
	private const string WEB_SERVER_ADDRESS = "http://login.example";
	private const bool DEBUG_MODE = false;
	private const string LAUNCH_PREFAB_PATH = "UI/Prefabs/Common/UILaunch.prefab";
	private const string NOTICE_TIP_PREFAB_PATH = "UI/Prefabs/Common/UINoticeTip.prefab";
	private const string AUDIO_MANAGER_PREFAB_PATH = "UI/Prefabs/Common/AudioManager.prefab";

	public Texture2D SplashTexture;
	public Transform BgTran;
	private static DelegateBridge __Hotfix0_Start;
	[System.Diagnostics.DebuggerHidden]
	private IEnumerator Start()
	{
		DelegateBridge bridge = __Hotfix0_Start;
		if (bridge != null)
		{
			return bridge.__Gen_Delegate_Imp39(this);
		}

		// An iterator body cannot return another enumerator, so this plain method returns either
		// the Lua replacement's IEnumerator or the C# coroutine kept in StartRoutine; the same
		// split is used by every coroutine below.
		return StartRoutine();
	}

	private IEnumerator StartRoutine()
	{
		Debug.Log(gameObject.name + " | " + gameObject.GetInstanceID());
		Application.targetFrameRate = 30;
		// The resource address is stored with its {0} placeholder still in it.
		Setting.SERVER_RESOURCE_ADDR = RES_SERVER_ADDRESS;
		Setting.WEB_SERVER_URL = WEB_SERVER_ADDRESS;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		MonoSingleton<LoggerHelper>.Instance.Startup();

		// Yielding a nested IEnumerator makes Unity run it to completion before the next line. The
		// version check may clear persistent data and the package name sets the manifest bundle
		// name, and both finish before AssetBundleManager.Initialize starts.
		yield return InitAppVersion();

		yield return InitPackageName();

		yield return MonoSingleton<AssetBundleManager>.Instance.Initialize();

		MonoSingleton<XLuaManager>.Instance.Startup();
		string luaAssetbundleName = MonoSingleton<XLuaManager>.Instance.AssetbundleName;
		// The Lua bundle is marked resident before its first load. Its loader is disposed once the
		// yield returns, and XLuaManager.OnInit and StartHotfix run only after the bundle is in.
		MonoSingleton<AssetBundleManager>.Instance.SetAssetBundleResident(luaAssetbundleName, true);
		BaseAssetBundleAsyncLoader luaLoader = MonoSingleton<AssetBundleManager>.Instance.LoadAssetBundleAsync(luaAssetbundleName);
		yield return luaLoader;
		luaLoader.Dispose();

		MonoSingleton<XLuaManager>.Instance.OnInit();
		MonoSingleton<XLuaManager>.Instance.StartHotfix(false);

		InitCameraSize();
		InitLaunchPrefab();
		// Waits one frame between creating the updater and loading the notice tip prefab.
		yield return null;

		yield return InitNoticeTipPrefab();

		yield return InitAudioPrefab();

		// updater is only assigned by the C# body of InitLaunchPrefab, so if that method is
		// replaced by a hotfix it can still be null here.
		if (updater != null)
		{
			updater.StartCheckUpdate();
		}
		InitialSDKCarrier();
	}

	private GameObject launchPrefab;
	private GameObject noticeTipPrefab;
	private GameObject audioManagerPrefab;
	private AssetbundleUpdater updater;
	private static DelegateBridge __Hotfix0_InitAppVersion;
	[System.Diagnostics.DebuggerHidden]
	private IEnumerator InitAppVersion()
	{
		DelegateBridge bridge = __Hotfix0_InitAppVersion;
		if (bridge != null)
		{
			return bridge.__Gen_Delegate_Imp39(this);
		}

		return InitAppVersionRoutine();
	}

	private IEnumerator InitAppVersionRoutine()
	{
		ResourceWebRequester request = MonoSingleton<AssetBundleManager>.Instance.RequestAssetFileAsync("app_version.bytes", true);
		yield return request;

		// The copy shipped in streaming assets is the authoritative version: it goes to the
		// channel manager and is written to persistent storage below.
		string streamingAppVersion = request.text;
		Singleton<GameChannel.ChannelManager>.instance.appVersion = streamingAppVersion;
		request.Dispose();

		string appVersionPath = AssetBundleUtility.GetPersistentDataPath("app_version.bytes");
		string persistentAppVersion = GameUtility.SafeReadAllText(appVersionPath);
		// An empty or missing persistent file, as on a first run, skips the check. Otherwise, when
		// BuildUtils.CheckIsNewVersion reports the streaming version as newer than the stored one,
		// the whole persistent data directory is deleted.
		if (!string.IsNullOrEmpty(persistentAppVersion) && BuildUtils.CheckIsNewVersion(persistentAppVersion, streamingAppVersion))
		{
			string persistentPath = AssetBundleUtility.GetPersistentDataPath(null);
			GameUtility.SafeDeleteDir(persistentPath);
		}
		// Written last so the stored version matches the streaming copy whether or not the
		// directory was cleared.
		GameUtility.SafeWriteAllText(appVersionPath, streamingAppVersion);
	}

	private static DelegateBridge __Hotfix0_InitPackageName;
	[System.Diagnostics.DebuggerHidden]
	private IEnumerator InitPackageName()
	{
		DelegateBridge bridge = __Hotfix0_InitPackageName;
		if (bridge != null)
		{
			return bridge.__Gen_Delegate_Imp39(this);
		}

		return InitPackageNameRoutine();
	}

	private IEnumerator InitPackageNameRoutine()
	{
		ResourceWebRequester request = MonoSingleton<AssetBundleManager>.Instance.RequestAssetFileAsync("package_name.bytes", true);
		yield return request;

		string packageName = request.text;
		request.Dispose();
		// Set before AssetBundleManager.Initialize is yielded in StartRoutine.
		AssetBundleManager.ManifestBundleName = packageName;
		Singleton<GameChannel.ChannelManager>.instance.Init(packageName);
	}

	private static DelegateBridge __Hotfix0_InitCameraSize;
	private void InitCameraSize()
	{
		DelegateBridge bridge = __Hotfix0_InitCameraSize;
		if (bridge != null)
		{
			bridge.__Gen_Delegate_Imp18(this);
			return;
		}
		GameObject parent = GameObject.Find("UIRoot/LaunchLayer");
		CanvasScalerExtend canvasScaler = parent.GetComponent<CanvasScalerExtend>();
		// Fits the 2048x1152 reference inside the screen by growing one axis. For 1024x768 the
		// ratio 1.333 is below 1.778, so the size is (2048, 2048/1.333 = 1536); for 2340x1080 the
		// ratio 2.167 is above it, so the size is (1152*2.167 = 2496, 1152). The result is also
		// kept in the static CameraSize for GetCameraSize.
		var RESOLUTION = new Vector2(2048,1152);
		float curRatio = (float)Screen.width/Screen.height;
		
		if(curRatio < RESOLUTION.x/RESOLUTION.y)
			CameraSize.Set(RESOLUTION.x, RESOLUTION.x/curRatio);
		else
			CameraSize.Set(RESOLUTION.y*curRatio, RESOLUTION.y);

		canvasScaler.referenceResolution = CameraSize;
	}

	private static DelegateBridge __Hotfix0_InstantiateGameObject;
	private GameObject InstantiateGameObject(GameObject prefab)
	{
		DelegateBridge bridge = __Hotfix0_InstantiateGameObject;
		if (bridge != null)
		{
			return bridge.__Gen_Delegate_Imp82(this, prefab);
		}

		GameObject go = Instantiate<GameObject>(prefab);
		GameObject parent = GameObject.Find("UIRoot/LaunchLayer");
		// SetParent(Transform) keeps the world transform, so scale and position are reset
		// afterwards. Zeroing both offsets puts the rect's edges on its anchors.
		go.transform.SetParent(parent.transform);
		RectTransform rectTransform = go.GetComponent<RectTransform>();
		rectTransform.offsetMax = Vector2.zero;
		rectTransform.offsetMin = Vector2.zero;
		rectTransform.localScale = Vector3.one;
		rectTransform.localPosition = Vector3.zero;
		return go;
	}

	private static DelegateBridge __Hotfix0_InitNoticeTipPrefab;
	[System.Diagnostics.DebuggerHidden]
	private IEnumerator InitNoticeTipPrefab()
	{
		DelegateBridge bridge = __Hotfix0_InitNoticeTipPrefab;
		if (bridge != null)
		{
			return bridge.__Gen_Delegate_Imp39(this);
		}

		return InitNoticeTipPrefabRoutine();
	}

	private IEnumerator InitNoticeTipPrefabRoutine()
	{
		BaseAssetAsyncLoader loader = MonoSingleton<AssetBundleManager>.Instance.LoadAssetAsync(NOTICE_TIP_PREFAB_PATH, typeof(GameObject));
		yield return loader;

		if (loader == null)
		{
			Logger.LogError("notice load error:" + NOTICE_TIP_PREFAB_PATH);
			yield break;
		}

		// The loader is disposed before the null check, so it is released whether or not the asset
		// is a GameObject.
		noticeTipPrefab = loader.asset as GameObject;
		loader.Dispose();
		if (noticeTipPrefab == null)
		{
			Logger.LogError("LoadAssetAsync noticeTipPrefab err : " + NOTICE_TIP_PREFAB_PATH);
			yield break;
		}

		GameObject go = InstantiateGameObject(noticeTipPrefab);
		// The instance under LaunchLayer becomes the UINoticeTip singleton's UI object.
		MonoSingleton<UINoticeTip>.Instance.UIGameObject = go;
	}

	private static DelegateBridge __Hotfix0_InitLaunchPrefab;
	private void InitLaunchPrefab()
	{
		DelegateBridge bridge = __Hotfix0_InitLaunchPrefab;
		if (bridge != null)
		{
			bridge.__Gen_Delegate_Imp18(this);
			return;
		}
        // Uses the existing UILaunch object in the scene rather than a loaded prefab. It is
        // activated and given an AssetbundleUpdater, which StartRoutine starts once the notice and
        // audio prefabs are ready.
        GameObject parent = GameObject.Find("UIRoot/LaunchLayer/UILaunch");
        parent.SetActive(true);
		updater = parent.AddComponent<AssetbundleUpdater>();
	}

	private static DelegateBridge __Hotfix0_InitAudioPrefab;
	[System.Diagnostics.DebuggerHidden]
	private IEnumerator InitAudioPrefab()
	{
		DelegateBridge bridge = __Hotfix0_InitAudioPrefab;
		if (bridge != null)
		{
			return bridge.__Gen_Delegate_Imp39(this);
		}

		return InitAudioPrefabRoutine();
	}

	private IEnumerator InitAudioPrefabRoutine()
	{
		BaseAssetAsyncLoader loader = MonoSingleton<AssetBundleManager>.Instance.LoadAssetAsync(AUDIO_MANAGER_PREFAB_PATH, typeof(GameObject));
		yield return loader;

		if (loader == null)
		{
			Logger.LogError("audio load error:" + AUDIO_MANAGER_PREFAB_PATH);
			yield break;
		}

		// Same load, dispose and null-check sequence as the notice tip.
		audioManagerPrefab = loader.asset as GameObject;
		loader.Dispose();
		if (audioManagerPrefab == null)
		{
			Logger.LogError("LoadAssetAsync audioManagerPrefab err : " + AUDIO_MANAGER_PREFAB_PATH);
			yield break;
		}

		// Created under LaunchLayer by InstantiateGameObject, which resets its transform, then
		// renamed and moved under Boot with its world transform kept. The AudioManager component
		// is added only after the move.
		GameObject go = InstantiateGameObject(audioManagerPrefab);
		go.name = "AudioManager";
		GameObject boot = GameObject.Find("Boot");
		go.transform.SetParent(boot.transform);
		go.AddComponent<AudioManager>();
	}

	private static DelegateBridge __Hotfix0_InitialCameraFit;
	private void InitialCameraFit()
	{
		DelegateBridge bridge = __Hotfix0_InitialCameraFit;
		if (bridge != null)
		{
			bridge.__Gen_Delegate_Imp18(this);
			return;
		}
		GameObject boot = GameObject.Find("Boot");
		// Adds a SceneCameraAdapter on a new CameraAdapter object under Boot.
		// InitialResolutionAdapter builds an object with the same name but adds a
		// ResolutionAdapter instead.
		GameObject cameraAdapterGameObject = new GameObject("CameraAdapter");
		cameraAdapterGameObject.transform.parent = boot.transform;
		cameraAdapterGameObject.AddComponent<SceneCameraAdapter>();
	}

	private static DelegateBridge __Hotfix0_InitialResolutionAdapter;
	private void InitialResolutionAdapter()
	{
		DelegateBridge bridge = __Hotfix0_InitialResolutionAdapter;
		if (bridge != null)
		{
			bridge.__Gen_Delegate_Imp18(this);
			return;
		}
        GameObject boot = GameObject.Find("Boot");
        GameObject cameraAdapterGameObject = new GameObject("CameraAdapter");
        cameraAdapterGameObject.transform.parent = boot.transform;
        cameraAdapterGameObject.AddComponent<ResolutionAdapter>();
	}

	private static DelegateBridge __Hotfix0_InitialSDKCarrier;
	private void InitialSDKCarrier()
	{
		DelegateBridge bridge = __Hotfix0_InitialSDKCarrier;
		if (bridge != null)
		{
			bridge.__Gen_Delegate_Imp18(this);
			return;
		}
		GameObject boot = GameObject.Find("Boot");
		// Runs as the last step of StartRoutine and attaches PurchaseManager to a new SDKCarrier
		// object under Boot.
		GameObject SDKCarrierGameObject = new GameObject("SDKCarrier");
		SDKCarrierGameObject.transform.parent = boot.transform;
		SDKCarrierGameObject.AddComponent<PurchaseManager>(); 
	}

	/// <summary>
	/// Starts empty and changes only through SetCacheWebVersionValue; the getter returns whatever
	/// was last set.
	/// </summary>
	private static string CacheWebValue = string.Empty;
	private static DelegateBridge __Hotfix0_GetCacheWebVersionValue;
	public static string GetCacheWebVersionValue()
	{
		DelegateBridge bridge = __Hotfix0_GetCacheWebVersionValue;
		if (bridge != null)
		{
			return bridge.__Gen_Delegate_Imp38();
		}

		return CacheWebValue;
	}

	private static DelegateBridge __Hotfix0_SetCacheWebVersionValue;
	public static void SetCacheWebVersionValue(string p_value)
	{
		DelegateBridge bridge = __Hotfix0_SetCacheWebVersionValue;
		if (bridge != null)
		{
			bridge.__Gen_Delegate_Imp18(p_value);
			return;
		}

		CacheWebValue = p_value;
	}

	/// <summary>
	/// BundleID and AppID both stay 0 until their setters are called.
	/// </summary>
	private static int BundleID = 0;
	private static DelegateBridge __Hotfix0_GetAppID;
	public static int GetAppID()
	{
		DelegateBridge bridge = __Hotfix0_GetAppID;
		if (bridge != null)
		{
			return bridge.__Gen_Delegate_Imp73();
		}

		return AppID;
	}

	private static DelegateBridge __Hotfix0_SetAppID;
	public static void SetAppID(int p_value)
	{
		DelegateBridge bridge = __Hotfix0_SetAppID;
		if (bridge != null)
		{
			bridge.__Gen_Delegate_Imp1(p_value);
			return;
		}

		AppID = p_value;
	}

	private static int AppID = 0;
	private static DelegateBridge __Hotfix0_GetBundleID;
	public static int GetBundleID()
	{
		DelegateBridge bridge = __Hotfix0_GetBundleID;
		if (bridge != null)
		{
			return bridge.__Gen_Delegate_Imp73();
		}

		return BundleID;
	}

	private static DelegateBridge __Hotfix0_SetBundleID;
	public static void SetBundleID(int p_value)
	{
		DelegateBridge bridge = __Hotfix0_SetBundleID;
		if (bridge != null)
		{
			bridge.__Gen_Delegate_Imp1(p_value);
			return;
		}

		BundleID = p_value;
	}

	private static DelegateBridge __Hotfix0_GetResURL;
	public static string GetResURL()
	{
		DelegateBridge bridge = __Hotfix0_GetResURL;
		if (bridge != null)
		{
			return bridge.__Gen_Delegate_Imp38();
		}

		// Returns whatever StartRoutine stored in Setting; before Start runs it is whatever
		// Setting held.
		return Setting.SERVER_RESOURCE_ADDR;
	}

	private static DelegateBridge __Hotfix0_GetWebURL;
	public static string GetWebURL()
	{
		DelegateBridge bridge = __Hotfix0_GetWebURL;
		if (bridge != null)
		{
			return bridge.__Gen_Delegate_Imp38();
		}

		return Setting.WEB_SERVER_URL;
	}

	private static DelegateBridge __Hotfix0_IsTest;
	public static bool IsTest()
	{
		DelegateBridge bridge = __Hotfix0_IsTest;
		if (bridge != null)
		{
			return bridge.__Gen_Delegate_Imp83();
		}

		return Setting.IS_TEST;
	}

	private static DelegateBridge __Hotfix0_IsExamine;
	public static bool IsExamine()
	{
		DelegateBridge bridge = __Hotfix0_IsExamine;
		if (bridge != null)
		{
			return bridge.__Gen_Delegate_Imp83();
		}

		return Setting.IS_EXAMINE;
	}

	private static DelegateBridge __Hotfix0_IsDebugMode;
	public static bool IsDebugMode()
	{
		DelegateBridge bridge = __Hotfix0_IsDebugMode;
		if (bridge != null)
		{
			return bridge.__Gen_Delegate_Imp83();
		}

		// DEBUG_MODE is a false constant, so only a hotfix can make this return true.
		return DEBUG_MODE;
	}

	/// <summary>
	/// Written only by InitCameraSize; until then GetCameraSize returns (0, 0).
	/// </summary>
	private static Vector2 CameraSize;
	private static DelegateBridge __Hotfix0_GetCameraSize;
	public static Vector2 GetCameraSize()
	{
		DelegateBridge bridge = __Hotfix0_GetCameraSize;
		if (bridge != null)
		{
			return bridge.__Gen_Delegate_Imp84();
		}

		return CameraSize;
	}

	private static DelegateBridge __Hotfix0_ShowReporter;
	public static void ShowReporter()
	{
		DelegateBridge bridge = __Hotfix0_ShowReporter;
		if (bridge != null)
		{
			bridge.__Gen_Delegate_Imp0();
			return;
		}
		// The three Reporter helpers look the object up by name each time and do nothing when no
		// object called Reporter exists.
		var reporterObj = GameObject.Find("Reporter");
		if(reporterObj != null)
		{
			Reporter reporter = reporterObj.GetComponent<Reporter>();
			reporter.doShow();
		}
	}

	private static DelegateBridge __Hotfix0_SetFpsShow;
	public static void SetFpsShow(bool p_bool)
	{
		DelegateBridge bridge = __Hotfix0_SetFpsShow;
		if (bridge != null)
		{
			bridge.__Gen_Delegate_Imp4(p_bool);
			return;
		}
        var reporterObj = GameObject.Find("Reporter");
        if (reporterObj != null)
        {
            Reporter reporter = reporterObj.GetComponent<Reporter>();
            reporter.SetFpsShow(p_bool);
        }
    }

	private static DelegateBridge __Hotfix0_EnableReporter;
	public static void EnableReporter(bool _isEnable)
	{
		DelegateBridge bridge = __Hotfix0_EnableReporter;
		if (bridge != null)
		{
			bridge.__Gen_Delegate_Imp4(_isEnable);
			return;
		}
        var reporterObj = GameObject.Find("Reporter");
        if (reporterObj != null)
        {
            Reporter reporter = reporterObj.GetComponent<Reporter>();
            reporter.SetReportEnable(_isEnable);
        }
    }

	private static DelegateBridge __Hotfix0_OnDestroy;
	private void OnDestroy()
	{
		DelegateBridge bridge = __Hotfix0_OnDestroy;
		if (bridge != null)
		{
			bridge.__Gen_Delegate_Imp18(this);
			return;
		}
        // Unloads the splash texture and destroys the background object when this launcher is
        // destroyed. Each field is cleared after release, and the null checks skip anything that
        // was never assigned.
        if (SplashTexture != null)
        {
            Resources.UnloadAsset(SplashTexture);
            SplashTexture = null;
        }

        if (BgTran != null)
        {
            Destroy(BgTran.gameObject);
            BgTran = null;
        }
    }
}
