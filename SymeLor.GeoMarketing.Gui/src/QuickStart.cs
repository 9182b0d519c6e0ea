/*
 * Loads a quick-start module at runtime and calls its methods by name through reflection, so this
 * code needs no compile-time reference to that module's types. Load must run first, because every
 * other method calls through the object it stores.
 */
using System;
using System.Reflection;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.RegioControls;

namespace SymeLor.GeoMarketing.Gui
{
	class QuickStart
	{
    /// <summary>
    /// Holds the object returned by ModuleLoader and stays null until Load runs.
    /// </summary>
    private static object _quickStartApi = null;

		public static void CreateDefaultMap()
		{
      _quickStartApi.GetType().InvokeMember("CreateDefaultMap", 
                                            BindingFlags.InvokeMethod, 
                                            null, 
                                            _quickStartApi, 
                                            (Object[])null);
    }

    public static void ExecTask(string method)
    {
      // The name must match a parameterless method on the loaded object's type, or InvokeMember
      // throws.
      _quickStartApi.GetType().InvokeMember(method, 
                                            BindingFlags.InvokeMethod, 
                                            null, 
                                            _quickStartApi, 
                                            (Object[])null);
    }

    public static void Load()
    {
     // Passes the type name, the assembly from configuration and a one-element argument array
     // holding the application object.
     _quickStartApi = ModuleLoader.LoadModule("SymeLor.GeoMarketing.QuickStart.QuickStartApi",
                                              AppConfig.QuickStartAssembly,
                                              new object[] { GuiManager.RegioApplication });
    }

    public static bool CloseReports()
    {
      QS_CloseReportsParams p = new QS_CloseReportsParams(false);
      _quickStartApi.GetType().InvokeMember("CloseReports", 
                                            BindingFlags.InvokeMethod, 
                                            null, 
                                            _quickStartApi, 
                                            new object[] {p});
      
      // The callee gets p and may set Cancel, so this returns true unless Cancel was set.
      return !p.Cancel;
    }
	}
}
