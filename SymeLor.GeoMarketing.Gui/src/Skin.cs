using System;
using System.Windows.Forms;
using System.Reflection;
using System.Drawing;
using System.IO;
using System.Security.Permissions;
using System.Security.Policy;
using System.Runtime.Remoting;


using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// Singleton für Skin. Skin repräsentiert die Skin-Dll, die GMA unterstützt.
	/// </summary>
	[Serializable]
	public class Skin : MarshalByRefObject
	{
		private ISkin _Skin;
		private static Skin _Instance;

		/// <summary>
		/// Null when loading the skin failed; callers must check. A failed load is retried on the
		/// next access.
		/// </summary>
		public static Skin Instance
		{
			get
			{
				if (_Instance== null) 
				{
					try
					{
						_Instance = new Skin();
						_Instance.Initialize();
					}
					catch
					{
						_Instance = null;
					}
				}
				return _Instance;
			}
		}

		private Skin()
		{
		}

		private void Initialize()
		{
			string skinAssembly = GetSkinAssembly();
			if (skinAssembly == null)
			{
				_Skin = null;
				return;
			}

			//Die Skindll laden
            Assembly assembly = Assembly.LoadFrom(skinAssembly);
            

			//Eine Instanz der Klasse erzeugen, die das Interface ISkin implementiert
			Type[] types = assembly.GetTypes();
			// If several types implement ISkin, the last one that could be created wins.
			foreach(Type t in types)
			{
				if (typeof (ISkin).IsAssignableFrom(t))
				{
					object skinObject = CreateSkinInstance(assembly, t);
					if (skinObject != null) _Skin = (ISkin) skinObject;
				}
			}
		}

		private object CreateSkinInstance(Assembly assembly, Type t)
		{
			try
			{
				return assembly.CreateInstance(t.FullName);
			}
			catch
			{
			}
			return null;
		}

		private string GetSkinAssembly()
		{
			//Verzeichnis mit Trailing slash ermitteln
			string s = Application.StartupPath;
			// With "MyApp.Skin.dll" as AppConfig.SkinLibrary, that file in the start folder is
			// tried first, then the default skin file name.
			if (!s.EndsWith("\\")) s = s + "\\";

			//1. Suchpfad: im RegioGraph Verzeichnis
			string testpath1 = s + "SymeLor.GeoMarketing.Skin.dll";
			//2. Suchpfad: explizit angegebenes Verzeichnis
			string testpath2 = s + AppConfig.SkinLibrary;

			//2 priorisieren
			if (!File.Exists(testpath2)) testpath2 = testpath1;

			//Wenn testpath2 nicht existiert, dann ist keine Skindll vorhanden
			if (!File.Exists(testpath2))
			{
				return null;
			}

			//Skin wird in einer neuen AppDomain geladen (Wird benötigt für evtl. neu zu ladende Skins)
			AppDomain skinDomain = AppDomain.CreateDomain("SkinDom" + Guid.NewGuid().ToString());

            //Skin wird in einer separaten dll geladen, die wir hier nicht kennen, deshalb erzeugen wird dynamisch die Instanz von Skin
            string strName = Assembly.GetExecutingAssembly().FullName;
            Assembly exeAssembly = skinDomain.Load(strName);

			BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.CreateInstance;
            // Creates a Skin through its private constructor in the other domain; the call goes
            // across the domain because Skin is marshalled by reference.
            ObjectHandle oh = skinDomain.CreateInstance(strName, typeof (SymeLor.GeoMarketing.Gui.Skin).ToString(), false, flags, null, null, null, null, null);
			Skin skin = (Skin) oh.Unwrap();
			string skinLibrary = null;
			// Only the file path comes back; Initialize then loads the checked file into the
			// current domain.
			if (skin.AssemblyContainsSkin(testpath2))
			{
				skinLibrary = testpath2;
			}
			//Skindomain entladen
			AppDomain.Unload(skinDomain);
			return skinLibrary;
		}

		/// <summary>
		/// Any load or type-loading error counts as "no skin".
		/// </summary>
		private bool AssemblyContainsSkin(string AssemblyFile)
		{
			try
			{
                Assembly assembly = Assembly.LoadFrom(AssemblyFile);
				Type[] types = assembly.GetTypes();
				foreach(Type t in types)
				{
					if (typeof (ISkin).IsAssignableFrom(t))
					{
						return true;
					}
				}
			}
			catch
			{
				return false;
			}
			return false;
		}

		internal void ShowSplashScreen (SplashScreenOptions sso, string culture)
		{
			if (_Skin == null) return;
			_Skin.ShowSplashScreen(sso, culture);
		}

		internal void HideSplashScreen()
		{
			if (_Skin == null) return;
            _Skin.HideSplashScreen();
		}

        internal void ShowAboutDialog()
        {
            if (_Skin == null) return;
            _Skin.ShowAboutDialog();
        }

        internal void ShowApplicationStartDialog()
        {
            if (_Skin == null) return;
            _Skin.ShowApplicationStartDialog();
        }

        public Icon GetApplicationIcon()
        {
            if (_Skin == null) return null;
			return _Skin.GetApplicationIcon();
        }

        internal void InitializeHelpMenu()
        {
            if (_Skin == null) return;
            _Skin.InitializeHelpMenu();
        }

		/// <summary>
		/// These members do not check for a missing skin and throw when _Skin is null.
		/// </summary>
		internal Guid SkinGuid
		{
			get
			{
				return _Skin.SkinGuid;
			}
		}

		public string ApplicationName
		{
			get
			{
                return _Skin.ApplicationName;
			}
		}

		public string ApplicationAndVersionName
		{
			get
			{
                return _Skin.ApplicationAndVersionName;
			}
		}

        public string GetVersionName()
        {
            return _Skin.GetVersionName();
        }

        public string LongApplicationName
        {
            get
            {
                return _Skin.LongApplicationName;
            }
        }
	}
}
