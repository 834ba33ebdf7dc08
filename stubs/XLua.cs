// Stand-in for xLua: a small layer over KeraLua (real Lua 5.4) holding only what this project calls.
// A C# function never raises a Lua error natively: it returns an error tag and the message, and the
// Lua closure that wraps it raises the error from Lua.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using KeraLua;
using UnityEngine;

namespace XLua
{
    public enum GenFlag { No = 0 }
    public enum HotfixFlag { Stateless = 0 }

    public class LuaCallCSharpAttribute : Attribute { public LuaCallCSharpAttribute(GenFlag flag = GenFlag.No) { } }
    public class HotfixAttribute : Attribute { public HotfixAttribute(HotfixFlag flag = HotfixFlag.Stateless) { } }
    public class MonoPInvokeCallbackAttribute : Attribute { public MonoPInvokeCallbackAttribute(Type type) { } }

    public class LuaException : Exception { public LuaException(string message) : base(message) { } }

    public class LuaEnv
    {
        public delegate byte[] CustomLoader(ref string filepath);

        const string Bootstrap = @"
local cs, E = ...
local reg = debug.getregistry()
local function wrap(f) return function(...) local r = table.pack(f(...)) if r[1] == E then error(r[2], 2) end return table.unpack(r, 1, r.n) end end
reg.xlua_wrap = wrap
reg.xlua_index = function(methods, getters) return function(o, k) local f = methods[k] if f ~= nil then return f end f = getters[k] if f ~= nil then return f(o) end end end
local import, find, log = wrap(cs.import), wrap(cs.find), cs.log
xlua = {hotfix = wrap(cs.hotfix)}
local function namespace(path)
  return setmetatable({}, {__index = function(t, k)
    local p = path and path .. '.' .. k or k
    local v = import(p)
    if v == nil then v = namespace(p) end
    rawset(t, k, v)
    return v
  end})
end
CS = namespace(nil)
table.insert(package.searchers, 2, function(name) local s = find(name) if s then return assert(load(s, '@' .. name)) end end)
print = function(...) local t = table.pack(...) for i = 1, t.n do t[i] = tostring(t[i]) end log(table.concat(t, '\t')) end
";
        internal static readonly IntPtr ErrorTag = new IntPtr(0x7e7e);
        static readonly LuaFunction import = Import, hotfix = Hotfix, find = Find, log = Log;
        internal readonly KeraLua.Lua lua = new KeraLua.Lua();
        internal readonly ObjectTranslator translator;
        readonly List<CustomLoader> loaders = new List<CustomLoader>();

        public LuaEnv()
        {
            lua.Encoding = System.Text.Encoding.UTF8;
            translator = new ObjectTranslator(this);
            ObjectTranslatorPool.Instance.Add(lua.Handle, translator);
            lua.NewTable();
            lua.SetField((int)LuaRegistry.Index, "xlua_objs");
            lua.LoadString(Bootstrap, "xlua");
            lua.NewTable();
            foreach (var f in new[] { ("import", import), ("hotfix", hotfix), ("find", find), ("log", log) })
            {
                lua.PushCFunction(f.Item2);
                lua.SetField(-2, f.Item1);
            }
            lua.PushLightUserData(ErrorTag);
            Call(2, 0);
        }

        public void AddLoader(CustomLoader loader) { loaders.Add(loader); }

        public object[] DoString(string chunk, string chunkName = "chunk")
        {
            int top = lua.GetTop();
            if (lua.LoadString(chunk, chunkName) != LuaStatus.OK) Throw();
            Call(0, -1);
            object[] results = Enumerable.Range(top + 1, lua.GetTop() - top).Select(i => translator.GetObject(lua.Handle, i, typeof(object))).ToArray();
            lua.SetTop(top);
            return results;
        }

        internal void Call(int args, int results)
        {
            if (lua.PCall(args, results, 0) != LuaStatus.OK) Throw();
        }

        void Throw()
        {
            string message = lua.ToString(-1, false);
            lua.Pop(1);
            throw new LuaException(message);
        }

        static int Import(IntPtr L)
        {
            try
            {
                KeraLua.Lua l = KeraLua.Lua.FromIntPtr(L);
                string name = l.ToString(1, false);
                Type wrap = typeof(LuaEnv).Assembly.GetType("XLua.CSObjectWrap." + name.Replace(".", "") + "Wrap");
                if (wrap == null)
                {
                    // A type without a generated wrapper reaches Lua as its System.Type object
                    // here, or nil when no loaded assembly has it. xLua instead builds a class
                    // table for such a type by reflection.
                    Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
                    ObjectTranslatorPool.Instance.Find(L).Push(L, type);
                    return 1;
                }
                if (l.GetField((int)LuaRegistry.Index, "xlua_class:" + name) == LuaType.Nil)
                {
                    l.Pop(1);
                    wrap.GetMethod("__Register").Invoke(null, new object[] { L });
                    l.GetField((int)LuaRegistry.Index, "xlua_class:" + name);
                }
                return 1;
            }
            catch (Exception e)
            {
                return LuaDLL.Lua.luaL_error(L, "c# exception:" + e);
            }
        }

        /// <summary>xlua.hotfix(CS.Type, 'Method', fn): fn now runs in the method's place; nil gives the C# body back.</summary>
        static int Hotfix(IntPtr L)
        {
            try
            {
                KeraLua.Lua l = KeraLua.Lua.FromIntPtr(L);
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                Type type = (Type)translator.FastGetCSObj(L, 1);
                string method = l.ToString(2, false);
                FieldInfo field = type.GetField(method == "ctor" ? "_c__Hotfix0_ctor" : "__Hotfix0_" + method, BindingFlags.Static | BindingFlags.NonPublic);
                if (field == null) return LuaDLL.Lua.luaL_error(L, "can not find method " + method + " in " + type);
                l.SetTop(3);
                field.SetValue(null, l.IsNil(3) ? null : new DelegateBridge(translator.env, l.Ref(LuaRegistry.Index)));
                return 0;
            }
            catch (Exception e)
            {
                return LuaDLL.Lua.luaL_error(L, "c# exception:" + e);
            }
        }

        static int Find(IntPtr L)
        {
            KeraLua.Lua l = KeraLua.Lua.FromIntPtr(L);
            try
            {
                string path = l.ToString(1, false);
                foreach (CustomLoader loader in ObjectTranslatorPool.Instance.Find(L).env.loaders)
                {
                    byte[] code = loader(ref path);
                    if (code != null) { l.PushBuffer(code); return 1; }
                }
                return 0;
            }
            catch (Exception e)
            {
                return LuaDLL.Lua.luaL_error(L, "c# exception:" + e);
            }
        }

        static int Log(IntPtr L)
        {
            Debug.Log(KeraLua.Lua.FromIntPtr(L).ToString(1, false));
            return 0;
        }
    }

    public class ObjectTranslatorPool
    {
        public static readonly ObjectTranslatorPool Instance = new ObjectTranslatorPool();
        readonly Dictionary<IntPtr, ObjectTranslator> translators = new Dictionary<IntPtr, ObjectTranslator>();
        internal void Add(IntPtr L, ObjectTranslator translator) { translators[L] = translator; }
        public ObjectTranslator Find(IntPtr L) { return translators[KeraLua.Lua.FromIntPtr(L).MainThread.Handle]; }
    }

    /// <summary>A C# object reaches Lua as a userdata holding its handle, one userdata an object, with
    /// the metatable that its type's wrapper registered.</summary>
    public class ObjectTranslator
    {
        internal readonly LuaEnv env;
        readonly List<object> objects = new List<object>();
        readonly Dictionary<object, int> handles = new Dictionary<object, int>(ReferenceEqualityComparer.Instance);

        internal ObjectTranslator(LuaEnv env) { this.env = env; }

        public void Push(IntPtr L, object o)
        {
            KeraLua.Lua l = KeraLua.Lua.FromIntPtr(L);
            if (o == null) { l.PushNil(); return; }
            if (o is bool) { l.PushBoolean((bool)o); return; }
            if (o is string) { l.PushString((string)o); return; }
            // Only int and long become Lua integers, and only float and double become Lua numbers.
            // Other numeric types such as uint or short fall through to userdata, unlike xLua,
            // which pushes them as numbers.
            if (o is int || o is long) { l.PushInteger(Convert.ToInt64(o)); return; }
            if (o is float || o is double) { l.PushNumber(Convert.ToDouble(o)); return; }
            int handle;
            // Handles only grow here: every pushed object stays in the objects list, and its
            // userdata stays in the registry's xlua_objs table. xLua frees a handle through the
            // userdata's __gc when Lua collects it.
            if (!handles.TryGetValue(o, out handle))
            {
                handle = objects.Count;
                objects.Add(o);
                handles[o] = handle;
            }
            l.GetField((int)LuaRegistry.Index, "xlua_objs");
            if (l.RawGetInteger(-1, handle) == LuaType.Nil)
            {
                l.Pop(1);
                Marshal.WriteInt32(l.NewUserData(4), handle);
                for (Type t = o.GetType(); t != null; t = t.BaseType)
                {
                    if (l.GetField((int)LuaRegistry.Index, t.FullName) == LuaType.Table) { l.SetMetaTable(-2); break; }
                    l.Pop(1);
                }
                l.PushCopy(-1);
                l.RawSetInteger(-3, handle);
            }
            l.Remove(-2);
        }

        public object FastGetCSObj(IntPtr L, int index)
        {
            KeraLua.Lua l = KeraLua.Lua.FromIntPtr(L);
            return l.Type(index) == LuaType.UserData ? objects[Marshal.ReadInt32(l.ToUserData(index))] : null;
        }

        public object GetObject(IntPtr L, int index, Type type)
        {
            KeraLua.Lua l = KeraLua.Lua.FromIntPtr(L);
            switch (l.Type(index))
            {
                case LuaType.UserData: return FastGetCSObj(L, index);
                case LuaType.Boolean: return l.ToBoolean(index);
                case LuaType.String: return l.ToString(index, false);
                case LuaType.Number: return Convert.ChangeType(l.IsInteger(index) ? l.ToInteger(index) : l.ToNumber(index), type == typeof(object) ? typeof(double) : type);
                // Tables and functions give null here, unlike xLua, which turns them into LuaTable
                // or LuaFunction objects.
                default: return null;
            }
        }
    }

    public static class Utils
    {
        static readonly List<LuaFunction> keep = new List<LuaFunction>();

        /// <summary>Leaves the metatable, then the method, getter and setter tables (-4 to -1).</summary>
        public static void BeginObjectRegister(Type type, IntPtr L, ObjectTranslator translator, int meta_count, int method_count, int getter_count, int setter_count, int type_id = -1)
        {
            KeraLua.Lua l = KeraLua.Lua.FromIntPtr(L);
            l.NewMetaTable(type.FullName);
            l.NewTable();
            l.NewTable();
            l.NewTable();
        }

        public static void RegisterFunc(IntPtr L, int idx, string name, LuaDLL.lua_CSFunction func)
        {
            KeraLua.Lua l = KeraLua.Lua.FromIntPtr(L);
            idx = l.AbsIndex(idx);
            PushWrapped(l, func);
            l.SetField(idx, name);
        }

        static void PushWrapped(KeraLua.Lua l, LuaDLL.lua_CSFunction func)
        {
            LuaFunction f = new LuaFunction(func);
            keep.Add(f);
            l.GetField((int)LuaRegistry.Index, "xlua_wrap");
            l.PushCFunction(f);
            l.PCall(1, 1, 0);
        }

        public static void EndObjectRegister(Type type, IntPtr L, ObjectTranslator translator, LuaDLL.lua_CSFunction csIndexer, LuaDLL.lua_CSFunction csNewIndexer, Type base_type, LuaDLL.lua_CSFunction arrayIndexer, LuaDLL.lua_CSFunction arrayNewIndexer)
        {
            KeraLua.Lua l = KeraLua.Lua.FromIntPtr(L);
            l.GetField((int)LuaRegistry.Index, "xlua_index");
            l.PushCopy(-4);
            l.PushCopy(-4);
            l.PCall(2, 1, 0);
            // Only __index is set here; the setters, the indexers and base_type are dropped. So a
            // Lua field assignment on the object raises an error, and members that only a base
            // type's wrapper registered are not found, unlike xLua.
            l.SetField(-5, "__index");
            l.Pop(4);
        }

        /// <summary>Leaves the class table and its metatable, whose __call runs the creator.</summary>
        public static void BeginClassRegister(Type type, IntPtr L, LuaDLL.lua_CSFunction creator, int class_field_count, int static_getter_count, int static_setter_count)
        {
            KeraLua.Lua l = KeraLua.Lua.FromIntPtr(L);
            l.NewTable();
            l.NewTable();
            PushWrapped(l, creator);
            l.SetField(-2, "__call");
        }

        public static void EndClassRegister(Type type, IntPtr L, ObjectTranslator translator)
        {
            KeraLua.Lua l = KeraLua.Lua.FromIntPtr(L);
            l.SetMetaTable(-2);
            l.SetField((int)LuaRegistry.Index, "xlua_class:" + type.FullName);
        }
    }

    /// <summary>A Lua function in a hotfixed method's place: arguments pushed, called protected,
    /// the result converted; a Lua error becomes a LuaException.</summary>
    public class DelegateBridge
    {
        readonly LuaEnv env;
        readonly int reference;

        internal DelegateBridge(LuaEnv env, int reference) { this.env = env; this.reference = reference; }

        object Call(Type result, params object[] args)
        {
            KeraLua.Lua l = env.lua;
            int top = l.GetTop();
            l.RawGetInteger((int)LuaRegistry.Index, reference);
            foreach (object arg in args) env.translator.Push(l.Handle, arg);
            env.Call(args.Length, 1);
            object value = result == typeof(bool) ? l.ToBoolean(-1) : env.translator.GetObject(l.Handle, -1, result ?? typeof(object));
            l.SetTop(top);
            return value;
        }

        public void __Gen_Delegate_Imp0() { Call(null); }
        public void __Gen_Delegate_Imp1(int p0) { Call(null, p0); }
        public void __Gen_Delegate_Imp4(bool p0) { Call(null, p0); }
        public void __Gen_Delegate_Imp18(object p0) { Call(null, p0); }
        public string __Gen_Delegate_Imp38() { return (string)Call(typeof(string)); }
        public IEnumerator __Gen_Delegate_Imp39(object p0) { return (IEnumerator)Call(typeof(IEnumerator), p0); }
        public int __Gen_Delegate_Imp73() { return (int)Call(typeof(int)); }
        public GameObject __Gen_Delegate_Imp82(object p0, GameObject p1) { return (GameObject)Call(typeof(GameObject), p0, p1); }
        public bool __Gen_Delegate_Imp83() { return (bool)Call(typeof(bool)); }
        public Vector2 __Gen_Delegate_Imp84() { return (Vector2)Call(typeof(Vector2)); }
    }
}

namespace XLua.LuaDLL
{
    public delegate int lua_CSFunction(IntPtr L);

    public static class Lua
    {
        public static int lua_gettop(IntPtr L) { return KeraLua.Lua.FromIntPtr(L).GetTop(); }

        /// <summary>Returns the error tag and the message; the wrapping Lua closure raises the error.</summary>
        public static int luaL_error(IntPtr L, string message)
        {
            KeraLua.Lua l = KeraLua.Lua.FromIntPtr(L);
            l.PushLightUserData(LuaEnv.ErrorTag);
            l.PushString(message);
            return 2;
        }
    }
}
