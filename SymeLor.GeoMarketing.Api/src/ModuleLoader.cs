/*
 * Loads an assembly file from the application's startup folder and creates an instance of the
 * first type in it that can be assigned to the requested type. LoadModule resolves the path
 * through FullAssemblyFilename, then scans the assembly's types; a missing file, no match, or any
 * exception yields null.
 */
using System;
using System.Reflection;
using System.IO;
using System.Windows.Forms;
using System.Globalization;

namespace SymeLor.GeoMarketing.Api
{
    internal class ModuleLoader
    {
        public static object LoadModule(Type type, string assembyFilename, object[] constructorArgs)
        {
            try
            {
                string moduleFilename = FullAssemblyFilename(assembyFilename);
                if (moduleFilename == null) return null;
                Assembly assembly = Assembly.LoadFrom(moduleFilename);
                Type[] tt = assembly.GetTypes();
                foreach (Type t in tt)
                {
                    // The first match in GetTypes order wins, so only one of several
                    // implementations is created.
                    if (type.IsAssignableFrom(t))
                    {
                        // The constructor is chosen to fit constructorArgs.
                        return assembly.CreateInstance(t.FullName, true, BindingFlags.CreateInstance, null, constructorArgs, CultureInfo.CurrentCulture, null);
                    }
                }
                return null;
            }
            catch
            {
                // Load, type-loading and constructor failures all end here as null.
                return null;
            }
        }

        private static string FullAssemblyFilename(string assemblyFilename)
        {
            string adminstrativPath = Application.StartupPath;
            // Adds the separator so the file name is not glued onto the folder name.
            if (!adminstrativPath.EndsWith("\\")) adminstrativPath += "\\";

            string filename = adminstrativPath + assemblyFilename;
            if (!File.Exists(filename)) return null;

            return filename;
        }
    }
}
