/*
 * Resolves a dotted member path on the attached WPF object, then either calls that member as a
 * method or, failing that, treats it as a property: it sets the property when a value is given and
 * always prints it.
 */
using System;
using System.Linq;
using valratia.plugin.net.bridge;
using valratia.plugin.net.bridge.UI;

namespace example
{
    // Does the host's part: loads the plug-in, then calls one member of the attached WPF object: NAME [ARG...].
    public class Program
    {
        /// <summary>
        /// WPF only lets UI objects be created on a single-threaded apartment thread, so Main must
        /// run as STA.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            V8 v8 = new V8();
            new WPF(v8);

            V8ObjectImp o = (V8ObjectImp)v8.Attached["WPF"];
            // For "A.B.c" the loop steps into A, then B, and c names the member; with no dot the
            // root object is used.
            string[] path = args[0].Split('.');
            for (int i = 0; i < path.Length - 1; i++)
            {
                o = o.Objects[path[i]];
            }
            string name = path[path.Length - 1];
            object[] rest = args.Skip(1).ToArray<object>();

            if (o.Methods.ContainsKey(name))
            {
                object result = o.Call(name, rest);
                Console.WriteLine(result == null ? "null" : result.ToString());
                return;
            }
            if (rest.Length > 0)
            {
                o.Set(name, rest[0]);
            }
            Console.WriteLine(o.Get(name));
        }
    }
}
