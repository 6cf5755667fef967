/*
 * Keeps a process-wide name-to-Assembly dictionary that the static constructor creates and
 * switches on or off for the life of the process. The switch is off when a fixed marker file
 * exists at startup. AddAssembly and GetAssemblyCached respect the switch. GetAssembly ignores it:
 * it loads the assembly from the startup folder on a miss and stores the result. Adds and loads
 * share one lock object, so concurrent callers of these two methods cannot insert the same name
 * twice.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace DORSANEX.AbcWin
{
    public static class CachedAssemblies
    {
        static CachedAssemblies()
        {
            // Whether this marker file exists decides, once, whether AddAssembly and
            // GetAssemblyCached do anything.
            string cachFile = "E:\\Jalnovo\\NoCache.txt";
            if (System.IO.File.Exists(cachFile))
                Enabled = false;
            else
                Enabled = true;
            CachedAssemblyList = new Dictionary<string, System.Reflection.Assembly>();
        }

        static object Fact = new object();
        public static void AddAssembly(string name, System.Reflection.Assembly assembly)
        {
            // When caching is off, the call is a no-op, so later GetAssemblyCached calls still
            // return null.
            if (!Enabled) return;
            lock (Fact)
            {
                // An existing entry is kept and a second assembly under the same name is dropped.
                if (!CachedAssemblyList.ContainsKey(name))
                {
                    CachedAssemblyList.Add(name, assembly);
                }
            }
        }

        public static Dictionary<string, System.Reflection.Assembly> CachedAssemblyList;

        /// <summary>
        /// Static field initializers run before the static constructor body, so this false is
        /// always overwritten there.
        /// </summary>
        static bool Enabled = false;

        public static System.Reflection.Assembly GetAssemblyCached(string name)
        {
            // Returns null both when caching is off and when the name is unknown, so callers
            // cannot tell those cases apart.
            if (!Enabled) return null;
            else if (CachedAssemblyList.ContainsKey(name))
                return CachedAssemblyList[name];
            else
                return null;
        }

        public static System.Reflection.Assembly GetAssembly(string name)
        {
            lock (Fact)
            {
                if (CachedAssemblyList.ContainsKey(name))
                    return CachedAssemblyList[name];
                else
                {
                    // The name is joined to the startup folder with a backslash, so it is expected
                    // to be a file name, e.g. "X.dll". If LoadFile throws, nothing is added.
                    System.Reflection.Assembly asm = System.Reflection.Assembly.LoadFile(Application.StartupPath + "\\" + name);
                    CachedAssemblyList.Add(name, asm);
                    return asm;
                }
            }
        }

    }
}
