/*
 * Loads an assembly from a file and creates one of its types by reflection. The type is either the
 * first one assignable to a given type or the one with an exact full name. Both overloads first
 * resolve the file through FullAssemblyFilename, which accepts the path as given or relative to
 * the application startup folder. Any failure, from a missing file to a type-load or constructor
 * error, ends in a null result rather than an exception.
 */
using System;
using System.IO;
using System.Reflection;

namespace SymeLor.GeoMarketing.Shared
{
    public class ModuleLoader
    {
        /// <summary>
        /// Only the first assignable type in GetTypes order is created, and IsAssignableFrom also
        /// matches the requested type itself. constructorArgs select the constructor that is
        /// called.
        /// </summary>
        public static object LoadModule(Type type, string assembyFilename, object[] constructorArgs)
        {
            try
            {
                string containingAssemblyFullName = FullAssemblyFilename(assembyFilename);
                if (containingAssemblyFullName == null)
                {
                    return null;
                }

                Assembly assembly = Assembly.LoadFrom(containingAssemblyFullName);
                Type[] availableClasses = assembly.GetTypes();
                foreach (Type t in availableClasses)
                {
                    if (type.IsAssignableFrom(t))
                    {
                        return assembly.CreateInstance(t.FullName,
                                true, BindingFlags.CreateInstance, null, constructorArgs, System.Globalization.CultureInfo.CurrentCulture, null);
                    }
                }
                return null;
            }
            catch
            {
                // Any exception is swallowed, so a null result does not say which step failed.
                return null;
            }
        }

        public static object LoadModule(string fullTypeName, string assembyFilename, object[] constructorArgs)
        {
            try
            {
                string containingAssemblyFullName = FullAssemblyFilename(assembyFilename);
                if (containingAssemblyFullName == null)
                {
                    return null;
                }

                Assembly assembly = Assembly.LoadFrom(containingAssemblyFullName);
                Type[] availableClasses = assembly.GetTypes();
                foreach (Type t in availableClasses)
                {
                    // String.Equals compares ordinally, so the name must match exactly, including
                    // namespace and case.
                    if (t.FullName.Equals(fullTypeName))
                    {
                        return assembly.CreateInstance(t.FullName,
                                true, BindingFlags.CreateInstance, null, constructorArgs, System.Globalization.CultureInfo.CurrentCulture, null);
                    }
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null when neither candidate exists. Example: with StartupPath C:\App and name
        /// Geo.dll, the second candidate is C:\App\Geo.dll.
        /// </summary>
        private static string FullAssemblyFilename(string assemblyFilename)
        {
            //is filename valid?
            if (File.Exists(assemblyFilename))
            {
                return assemblyFilename;
            }
            //try in application folder!
            string path = System.Windows.Forms.Application.StartupPath;
            // A backslash is appended only when StartupPath lacks one, so plain concatenation
            // yields a single separator.
            if (path.EndsWith("\\") == false)
            {
                path = path + "\\";
            }
            string testFullFilename = path + assemblyFilename;

            if ( File.Exists ( testFullFilename ))
            {
                return testFullFilename;
            }
            else
            {
                return null;
            }

        }

    }
}
