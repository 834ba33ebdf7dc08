/*
 * Exposes UnityEngine.UI.HoverButton to Lua scripts through xLua. __Register installs three
 * instance methods, a read-only OnHover getter and a constructor for one Lua state. Each of these
 * is a static callback. It looks up the translator for the state, reads the target object from
 * stack slot 1, and moves arguments and results across the Lua stack. No state is kept between
 * calls apart from the translator pool. A C# exception in any callback is turned into a Lua error
 * rather than passing into native code.
 */
namespace XLua.CSObjectWrap
{
    using System;
    using XLua;
    using LuaAPI = XLua.LuaDLL.Lua;
    using LuaCSFunction = XLua.LuaDLL.lua_CSFunction;

    public class UnityEngineUIHoverButtonWrap
    {
        public static void __Register(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            Type type = typeof(UnityEngine.UI.HoverButton);
            // The counts 3 and 1 passed here match the three method registrations and the one
            // getter registration that follow, which use the tables this call leaves at -3 and -2.
            // EndObjectRegister must come after all of them.
            Utils.BeginObjectRegister(type, L, translator, 0, 3, 1, 0, -1);
            Utils.RegisterFunc(L, -3, "OnPointerDown", _m_OnPointerDown);
            Utils.RegisterFunc(L, -3, "OnPointerUp", _m_OnPointerUp);
            Utils.RegisterFunc(L, -3, "OnPointerExit", _m_OnPointerExit);
            Utils.RegisterFunc(L, -2, "OnHover", _g_get_OnHover);
            Utils.EndObjectRegister(type, L, translator, null, null, null, null, null);
            // Class registration wires __CreateInstance as the function Lua calls to construct a
            // HoverButton.
            Utils.BeginClassRegister(type, L, __CreateInstance, 1, 0, 0);
            Utils.EndClassRegister(type, L, translator);
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int __CreateInstance(IntPtr L)
        {
            try
            {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                int count = LuaAPI.lua_gettop(L);
                // A count of 1 means only the class table is on the stack, so Lua made the call
                // with no constructor arguments. Any other count falls through to the
                // invalid-arguments error.
                if (count == 1)
                {
                    UnityEngine.UI.HoverButton x = new UnityEngine.UI.HoverButton();
                    translator.Push(L, x);
                    return 1;
                }
            }
            catch (Exception e)
            {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            return LuaAPI.luaL_error(L, "invalid arguments to UnityEngine.UI.HoverButton constructor!");
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int _m_OnPointerDown(IntPtr L)
        {
            try
            {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                // Slot 1 holds the receiver from a colon call and slot 2 the event data, converted
                // to PointerEventData. The method returns 0 because nothing is pushed back to Lua.
                UnityEngine.UI.HoverButton gen_to_be_invoked = (UnityEngine.UI.HoverButton)translator.FastGetCSObj(L, 1);
                UnityEngine.EventSystems.PointerEventData arg0 = (UnityEngine.EventSystems.PointerEventData)translator.GetObject(L, 2, typeof(UnityEngine.EventSystems.PointerEventData));
                gen_to_be_invoked.OnPointerDown(arg0);
                return 0;
            }
            catch (Exception e)
            {
                // The exception's full string, stack trace included, becomes the Lua error
                // message.
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int _m_OnPointerUp(IntPtr L)
        {
            try
            {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                UnityEngine.UI.HoverButton gen_to_be_invoked = (UnityEngine.UI.HoverButton)translator.FastGetCSObj(L, 1);
                UnityEngine.EventSystems.PointerEventData arg0 = (UnityEngine.EventSystems.PointerEventData)translator.GetObject(L, 2, typeof(UnityEngine.EventSystems.PointerEventData));
                gen_to_be_invoked.OnPointerUp(arg0);
                return 0;
            }
            catch (Exception e)
            {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int _m_OnPointerExit(IntPtr L)
        {
            try
            {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                // Same argument layout as OnPointerDown; only the forwarded handler differs.
                UnityEngine.UI.HoverButton gen_to_be_invoked = (UnityEngine.UI.HoverButton)translator.FastGetCSObj(L, 1);
                UnityEngine.EventSystems.PointerEventData arg0 = (UnityEngine.EventSystems.PointerEventData)translator.GetObject(L, 2, typeof(UnityEngine.EventSystems.PointerEventData));
                gen_to_be_invoked.OnPointerExit(arg0);
                return 0;
            }
            catch (Exception e)
            {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int _g_get_OnHover(IntPtr L)
        {
            try
            {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                UnityEngine.UI.HoverButton _gen_to_be_invoked = (UnityEngine.UI.HoverButton)translator.FastGetCSObj(L, 1);
                // Pushes the current OnHover value. The result count of 1 is returned after the
                // try block, so only the success path reports a value.
                translator.Push(L, _gen_to_be_invoked.OnHover);
            }
            catch (Exception e)
            {
                return LuaAPI.luaL_error(L, "c# exception:" + e);
            }
            return 1;
        }
    }
}
