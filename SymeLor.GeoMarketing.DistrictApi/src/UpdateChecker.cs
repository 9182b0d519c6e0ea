/*
 * Finds newer releases by reading a plain-text list from AppConfig.UpdateUrl and keeping the
 * highest version in two tracks: updates keep the running major version, and upgrades change it.
 * The constructor seeds both tracks with the entry assembly's own version and a display name from
 * the string table. Until DoCheck finds something newer, UpdatePossible and UpgradePossible stay
 * false and both URIs stay null. The properties reflect a server list only after DoCheck has run.
 */
using System;
using System.Net;
using System.IO;
using System.Reflection;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.DistrictApi
{
	internal class UpdateChecker
	{
		private Version _currentVersion;
		private Version _internalUpdateVersion;
		private string _externalUpdateVersion;
		private Uri _updateUri;
		private Version _internalUpgradeVersion;
		private string _externalUpgradeVersion;
		private Uri _upgradeUri;

		public UpdateChecker()
		{
			_currentVersion = System.Reflection.Assembly.GetEntryAssembly ().GetName ().Version;
			_internalUpdateVersion = (Version)_currentVersion.Clone ();
			_internalUpgradeVersion = (Version)_currentVersion.Clone ();
			_externalUpdateVersion = _externalUpgradeVersion = DistrictManager.StringTable.Get ("VersionName");
			_updateUri = _upgradeUri = null;
		}

		public void DoCheck()
		{
			// Errors while opening or reading the list are outside the per-line try, so they reach
			// the caller and keep whatever results were already stored.
			using (WebClient wc = new WebClient())
			using (Stream str = wc.OpenRead (AppConfig.UpdateUrl))
			using (StreamReader reader = new StreamReader (str))
			{
				string line = reader.ReadLine ();
				while (line != null)
				{
					try
					{
						// Splitting into at most three pieces keeps the rest of the line, spaces
						// included, as the display name, so for "2.1.0 <address> Release 2.1" the
						// name is "Release 2.1"; lines with fewer pieces are ignored.
						string[] parts = line.Split (new char[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
						if (parts.Length == 3)
						{
							Version serverVersion = new Version (parts[0]);
							if (serverVersion.CompareTo (_currentVersion) > 0)
							{
								// Version compares Major first, so a newer version with a
								// different major always has a higher major: for current 1.4.0,
								// 2.0.0 goes to the upgrade track and 1.5.0 to the update track.
								if (serverVersion.Major != _currentVersion.Major)
								{
									if (serverVersion.CompareTo (_internalUpgradeVersion) > 0)
									{
										// The address is parsed first, so a bad one leaves
										// the older candidate whole.
										Uri upgradeUri = new Uri (parts[1]);
										_internalUpgradeVersion = serverVersion;
										_upgradeUri = upgradeUri;
										_externalUpgradeVersion = parts[2];
									}
								}
								else if (serverVersion.CompareTo (_internalUpdateVersion) > 0)
								{
									Uri updateUri = new Uri (parts[1]);
									_internalUpdateVersion = serverVersion;
									_updateUri = updateUri;
									_externalUpdateVersion = parts[2];
								}
							}
						}
					}
					catch
					{
					}

					line = reader.ReadLine ();
				}
			}
		}

		public Version CurrentVersion
		{
			get
			{
				return _currentVersion;
			}
		}

		public bool UpdatePossible
		{
			get
			{
				// This is true only after DoCheck stores a higher version, because the constructor
				// starts the field as a copy of the current version.
				return _internalUpdateVersion.CompareTo (_currentVersion) > 0;
			}
		}

		public Version InternalUpdateVersion
		{
			get
			{
				return _internalUpdateVersion;
			}
		}

		public string ExternalUpdateVersion
		{
			get
			{
				return _externalUpdateVersion;
			}
		}

		public Uri UpdateUri
		{
			get
			{
				return _updateUri;
			}
		}

		public bool UpgradePossible
		{
			get
			{
				return _internalUpgradeVersion.CompareTo (_currentVersion) > 0;
			}
		}

		public Version InternalUpgradeVersion
		{
			get
			{
				return _internalUpgradeVersion;
			}
		}

		public string ExternalUpgradeVersion
		{
			get
			{
				return _externalUpgradeVersion;
			}
		}

		public Uri UpgradeUri
		{
			get
			{
				return _upgradeUri;
			}
		}
	}
}
