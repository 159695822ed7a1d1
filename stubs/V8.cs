// Stands in for the V8 JavaScript host's engine bridge, which loads this plug-in and is not part of this project.
// It keeps what the plug-in attaches and lets the host's side (example/, tests/) call it on the caller's thread.
using System;
using System.Collections.Generic;

namespace valratia.plugin.net.bridge
{
    public enum V8LogMessage
    {
        Info
    }

    public class V8
    {
        public Dictionary<string, object> Attached = new Dictionary<string, object>();
        private bool m_asyncSetter = false;

        public void Log(V8LogMessage type, string message)
        {
            Console.WriteLine(type.ToString() + ": " + message);
        }

        public void Attach(string name, object value)
        {
            Attached[name] = value;
        }

        public bool AsyncSetter()
        {
            return m_asyncSetter;
        }

        public void AsyncSetter(bool value)
        {
            m_asyncSetter = value;
        }
    }

    public class V8ObjectImp
    {
        public Dictionary<string, Delegate> Methods = new Dictionary<string, Delegate>();
        public Dictionary<string, V8ObjectImp> Objects = new Dictionary<string, V8ObjectImp>();
        private Dictionary<string, Func<object>> m_getters = new Dictionary<string, Func<object>>();
        private Dictionary<string, Action<object>> m_setters = new Dictionary<string, Action<object>>();
        private List<string> m_directMethods = new List<string>();
        protected V8 m_v8;

        public V8ObjectImp(V8 v8)
        {
            m_v8 = v8;
        }

        public void Method(string name, Func<object> method)
        {
            Methods[name] = method;
        }

        public void Method(string name, Func<object, object> method)
        {
            Methods[name] = method;
        }

        public void Method(string name, Func<object, object, object> method)
        {
            Methods[name] = method;
        }

        public void Property(string name, Func<object> getter, Action<object> setter)
        {
            m_getters[name] = getter;
            m_setters[name] = setter;
        }

        public void Attach(string name, V8ObjectImp o)
        {
            Objects[name] = o;
        }

        public void SetDirectMethod(string name)
        {
            m_directMethods.Add(name);
        }

        public V8ObjectImp Base()
        {
            return this;
        }

        public object Call(string name, params object[] args)
        {
            return Methods[name].DynamicInvoke(args);
        }

        public object Get(string name)
        {
            return m_getters[name]();
        }

        public void Set(string name, object value)
        {
            m_setters[name](value);
        }
    }
}
