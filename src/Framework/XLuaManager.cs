using System;
using AssetBundles;
using UnityEngine;
using XLua;

/// <summary>
/// Owns the Lua environment. Scripts are read from the Lua asset bundle: module a.b is the asset
/// a/b.lua in it. The hotfix entry script, HotfixMain, installs the Lua patches.
/// </summary>
public class XLuaManager : MonoSingleton<XLuaManager>
{
    public const string HotfixMainScriptName = "HotfixMain";
    private LuaEnv luaEnv;

    public string AssetbundleName
    {
        get { return "lua"; }
    }

    public void Startup()
    {
        luaEnv = new LuaEnv();
        Debug.Log("XLuaManager: Lua started");
    }

    public void OnInit()
    {
        luaEnv.AddLoader(CustomLoader);
    }

    public void StartHotfix(bool restart)
    {
        if (restart)
        {
            SafeDoString("package.loaded['" + HotfixMainScriptName + "'] = nil");
        }
        SafeDoString("require '" + HotfixMainScriptName + "'");
    }

    public void SafeDoString(string scriptContent)
    {
        try
        {
            luaEnv.DoString(scriptContent);
        }
        catch (Exception e)
        {
            Logger.LogError("xLua exception: " + e.Message + "\n" + scriptContent);
        }
    }

    private byte[] CustomLoader(ref string filepath)
    {
        AssetBundle bundle = MonoSingleton<AssetBundleManager>.Instance.GetAssetBundleCache(AssetbundleName);
        TextAsset script = bundle == null ? null : bundle.LoadAsset<TextAsset>(filepath.Replace('.', '/') + ".lua");
        return script == null ? null : script.bytes;
    }
}
