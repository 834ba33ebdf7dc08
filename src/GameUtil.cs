/*
 * Static helpers exposed to Lua. One puts a texture on the material of the first child renderer
 * under a GameObject. Another turns VideoPlayer error, loop-point, prepare and start events into
 * Lua UIManager broadcasts that carry the video URL. EscapeLuaString makes each URL fit inside the
 * double-quoted Lua string literal built for that broadcast.
 */
using UnityEngine;
using UnityEngine.Video;
using Spine.Unity;
using Spine;
using System;
using Vectrosity;

using XLua;

[LuaCallCSharp(GenFlag.No)]
public class GameUtil
{
    public static void SetTextureForGameObject(GameObject p_go, Texture p_texture, string p_prop_name)
    {
        if (p_go == null || p_texture == null || p_prop_name == null)
        {
            Debug.Log("invalid args when SetTextureForGameObject.");
            return;
        }
        Renderer t_renderer = null;
        // Only direct children are searched, not p_go itself or deeper descendants, and the first
        // child with a Renderer wins.
        for (int i = 0; i < p_go.transform.childCount; i++)
        {
            var t_node = p_go.transform.GetChild(i);
            t_renderer = t_node.GetComponent<Renderer>();
            if (t_renderer != null)
            {
                break;
            }
        }
        if (t_renderer != null)
        {
            // Renderer.material gives this renderer its own material instance, so the texture is
            // not set on the shared material.
            if (t_renderer.material.HasProperty(p_prop_name))
            {
                t_renderer.material.SetTexture(p_prop_name, p_texture);
            }  
            else
            {
                Debug.Log("prop " + p_prop_name + " undefined when SetTextureForGameObject.");
            }
        }
        else
        {
            Debug.Log("render undefined when SetTextureForGameObject.");
        }
    }
    
    public static void AddVideoListener(VideoPlayer vp)
    {
        if (vp != null)
        {
            // Each call adds four new handlers, so calling it twice on one player broadcasts every
            // event twice.
            vp.errorReceived += delegate (VideoPlayer source, string message) {
                MonoSingleton<XLuaManager>.Instance.SafeDoString("UIManager:GetInstance():Broadcast(\"VIDEO_ERROR\", \"" + EscapeLuaString(source.url) + "\")");
            };
            vp.loopPointReached += delegate (VideoPlayer source) {
                MonoSingleton<XLuaManager>.Instance.SafeDoString("UIManager:GetInstance():Broadcast(\"VIDEO_REACHED\", \"" + EscapeLuaString(source.url) + "\")");
            };
            vp.prepareCompleted += delegate (VideoPlayer source) {
                MonoSingleton<XLuaManager>.Instance.SafeDoString("UIManager:GetInstance():Broadcast(\"VIDEO_PREPARE\", \"" + EscapeLuaString(source.url) + "\")");
            };
            vp.started += delegate (VideoPlayer source) {
                MonoSingleton<XLuaManager>.Instance.SafeDoString("UIManager:GetInstance():Broadcast(\"VIDEO_STARTED\", \"" + EscapeLuaString(source.url) + "\")");
            };
        }
    }

    internal static string EscapeLuaString(string p_value)
    {
        if (string.IsNullOrEmpty(p_value))
        {
            return string.Empty;
        }
        // Backslashes are doubled first so the backslashes added by later replacements are not
        // doubled again, e.g. a"b becomes a\"b.
        return p_value.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r");
    }
}
