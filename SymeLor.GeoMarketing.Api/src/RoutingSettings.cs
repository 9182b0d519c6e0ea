using System;
using System.Globalization;
using System.Xml;

using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api
{
	/// <summary>
	/// Settings for routed calculations (snapping to the road network and the direction of the
	/// routes), kept in memory and persisted to XML in the per-user routing file.
	/// </summary>
	public class RoutingSettings : ICloneable
	{
		#region private variables
		private bool _AddSnapDistance = true;
		private IsochronDirection _IsochronDirection = IsochronDirection.FromCenter;
		private float _MaxSnapDistance = 10f;
		private float _MaxStreetSnapDistance = 1f;
		#endregion

		#region properties
		/// <summary>
		/// Whether the straight line distance from a point to the road network is added to the
		/// routed distance.
		/// </summary>
		public bool AddSnapDistance
		{
			get { return _AddSnapDistance; }
			set { _AddSnapDistance = value; }
		}

		/// <summary>
		/// Direction of the routes: from the centre, to the centre, or ignoring one-way streets.
		/// </summary>
		public IsochronDirection IsochronDirection
		{
			get { return _IsochronDirection; }
			set { _IsochronDirection = value; }
		}

		/// <summary>
		/// Maximum distance in km for snapping a point to the road network, as the backend reads
		/// it. Must not be negative.
		/// </summary>
		public float MaxSnapDistance
		{
			get { return _MaxSnapDistance; }
			set { _MaxSnapDistance = value; }
		}

		/// <summary>
		/// Maximum distance in km for snapping a point to a road edge. Must not be negative.
		/// </summary>
		public float MaxStreetSnapDistance
		{
			get { return _MaxStreetSnapDistance; }
			set { _MaxStreetSnapDistance = value; }
		}
		#endregion

		#region Load and Save
		/// <summary>
		/// Fills this instance from the per-user routing file. Returns false only when the file
		/// exists but could not be read; it is then renamed with an ".err" suffix and the values
		/// read so far stay.
		/// </summary>
		internal bool Load()
		{
			System.IO.FileInfo currentFI = new System.IO.FileInfo(UserSettings.RoutingSettingsFile);
			if (!currentFI.Exists)
				return true;
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(UserSettings.RoutingSettingsFile);
				foreach (XmlNode node in doc.DocumentElement.ChildNodes)
				{
					XmlElement element = node as XmlElement;
					if (element == null || element.Name != "add")
						continue;
					string value = element.GetAttribute("value");
					switch (element.GetAttribute("key"))
					{
						case "AddSnapDistance":
							_AddSnapDistance = bool.Parse(value);
							break;
						case "IsochronDirection":
							_IsochronDirection = (IsochronDirection)Enum.Parse(typeof(IsochronDirection), value);
							break;
						case "MaxSnapDistance":
							_MaxSnapDistance = float.Parse(value, CultureInfo.InvariantCulture);
							break;
						case "MaxStreetSnapDistance":
							_MaxStreetSnapDistance = float.Parse(value, CultureInfo.InvariantCulture);
							break;
					}
				}
				return true;
			}
			catch
			{
				try
				{
					currentFI.MoveTo(UserSettings.RoutingSettingsFile + ".err");
				}
				catch
				{}
				return false;
			}
		}

		/// <summary>
		/// Writes the per-user routing file.
		/// </summary>
		internal void Save()
		{
			XmlWriterSettings ws = new XmlWriterSettings();
			ws.Indent = true;
			using (XmlWriter xmlwr = XmlWriter.Create(UserSettings.RoutingSettingsFile, ws))
			{
				xmlwr.WriteStartElement("routingSettings");
				WriteValue(xmlwr, "AddSnapDistance", _AddSnapDistance.ToString());
				WriteValue(xmlwr, "IsochronDirection", _IsochronDirection.ToString());
				WriteValue(xmlwr, "MaxSnapDistance", _MaxSnapDistance.ToString(CultureInfo.InvariantCulture));
				WriteValue(xmlwr, "MaxStreetSnapDistance", _MaxStreetSnapDistance.ToString(CultureInfo.InvariantCulture));
				xmlwr.WriteEndElement();
			}
		}

		private static void WriteValue(XmlWriter xmlwr, string key, string value)
		{
			xmlwr.WriteStartElement("add");
			xmlwr.WriteAttributeString("key", key);
			xmlwr.WriteAttributeString("value", value);
			xmlwr.WriteEndElement();
		}
		#endregion

		#region ICloneable Members
		public object Clone()
		{
			return MemberwiseClone();
		}
		#endregion
	}
}
