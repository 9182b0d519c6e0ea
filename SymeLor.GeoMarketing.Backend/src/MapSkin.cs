/*
 * MapSkin keeps per-layer drawing styles (brushes, pens, symbols and label fonts), each tied to a
 * layer-key template and a scale range, and it loads them from and writes them to an "rgskin" XML
 * document. Each style kind is stored as a list of key/range-list pairs that the Add extension
 * builds by grouping entries under an exact key. Lookups go through BestMatch, which picks the
 * longest key that ends the requested layer key and has a range covering the scale. ReplaceWith
 * swaps the styles between two SkinChanged events.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using SymeLor.GeoMarketing.Shared;
using System.Globalization;

namespace SymeLor.GeoMarketing.Backend
{
	public class MapSkin : IEventSource
	{
		/// <summary>
		/// One format valid over a scale range; a bound of 0 means that side is open, so 0 itself
		/// can never act as a real bound.
		/// </summary>
		public struct ThemedFormat<T>
		{
			public float From;
			public float To;
			public T Format;

			/// <summary>
			/// Both bounds are inclusive. From=0, To=5000 matches 100 and 5000 but not 5001;
			/// From=1000, To=0 matches 1000000 but not 999.
			/// </summary>
			public bool Matches(float value)
			{
				if (From != 0.0) { 
					if (From > value) return false;
				}
				if (To != 0.0)
				{
					if (To < value)
						return false;
				}
				return true;
			}
		}

		string _id;
		string _name;
		string _description;
		/// <summary>
		/// Each entry pairs a layer-key template with its ranges in insertion order; keys stay
		/// unique because the Add extension reuses an existing entry.
		/// </summary>
		List<KeyValuePair<string, List<ThemedFormat<SymeLor.GeoMarketing.Shared.BrushDescription>>>> _brushes = new List<KeyValuePair<string, List<ThemedFormat<BrushDescription>>>>();
		List<KeyValuePair<string, List<ThemedFormat<SymeLor.GeoMarketing.Shared.PenDescription>>>> _pens = new List<KeyValuePair<string, List<ThemedFormat<PenDescription>>>>();
		List<KeyValuePair<string, List<ThemedFormat<SymeLor.GeoMarketing.Shared.SymbolDescription>>>> _symbols = new List<KeyValuePair<string, List<ThemedFormat<SymbolDescription>>>>();
		List<KeyValuePair<string, List<ThemedFormat<LabelRendererData>>>> _labelData = new List<KeyValuePair<string, List<ThemedFormat<LabelRendererData>>>>();

		/// <summary>
		/// Single-element path holding this skin, exposed through ChangePath for the event hub.
		/// </summary>
		object[] _changePath;

		public MapSkin(string id, string name, string description)
		{
			_id = id;
			_name = name;
			_description = description;
			this._changePath = new object[] { this };
		}

		/// <summary>
		/// Without an "rgskin" root only the id is set, to "", and no styles are loaded. A missing
		/// from or to attribute becomes 0, an open bound, and one scaleRange can add one brush,
		/// pen, symbol and label set.
		/// </summary>
		public MapSkin(XmlDocument data)
			: this(null, null, null)
		{
			XmlElement rootElement = (XmlElement)data.SelectSingleNode("rgskin");
			if (rootElement == null) { _id = ""; return; }

			_id = XmlTools.GetStringAttribute(rootElement, "id", "");

			string cultureString = GetCultureString();
			// Name and description come from culture-suffixed attributes, e.g. "name_de" under a
			// German UI culture.
			_name = XmlTools.GetStringAttribute(rootElement, "name_" + cultureString, null);
			_description = XmlTools.GetStringAttribute(rootElement, "description_" + cultureString, null);

			foreach (XmlElement layer in rootElement.SelectNodes("layer"))
			{
				string layerKey = layer.GetAttribute("key");
				foreach (XmlElement scaleRange in layer.SelectNodes("scaleRange"))
				{
					float from = XmlTools.ParseFloatAttribute(scaleRange, "from", 0);
					float to = XmlTools.ParseFloatAttribute(scaleRange, "to", 0);

					XmlElement brushElement = (XmlElement)scaleRange.SelectSingleNode("brush");
					if (brushElement != null)
					{
						Add(layerKey, from, to, XmlTools.ParseBrushElement(brushElement));
					}
					XmlElement penElement = (XmlElement)scaleRange.SelectSingleNode("pen");
					if (penElement != null)
					{
						Add(layerKey, from, to, XmlTools.ParsePenElement(penElement));
					}
					XmlElement symbolElement = (XmlElement)scaleRange.SelectSingleNode("symbol");
					if (symbolElement != null)
					{
						Add(layerKey, from, to, XmlTools.ParseSymbolElement(symbolElement), null);
					}
					XmlElement labelElement = (XmlElement)scaleRange.SelectSingleNode("labelData");
					if (labelElement != null)
					{
						// Only the font list of the parsed label data is stored.
						LabelRendererData lrd = ParseLabelElement(labelElement);
						Add(layerKey, from, to, lrd.Fonts);
					}
				}
			}
		}

		/// <summary>
		/// Writes the id and the current culture's name attribute, then brushes, pens, symbols and
		/// labels in that order; BuildXml reuses layer and scaleRange elements, so one scaleRange
		/// can end up holding several style elements.
		/// </summary>
		public XmlDocument CreateXml()
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<rgskin/>");
			XmlElement rootElement = (XmlElement)doc.SelectSingleNode("rgskin");
			rootElement.SetAttribute("id", _id);
			rootElement.SetAttribute("name_" + GetCultureString(), _name);

			BuildXml(rootElement, _brushes, delegate(BrushDescription bd)
					 {
						 return XmlTools.CreateBrushElement(doc, "brush", bd);
					 }
					);
			BuildXml(rootElement, _pens, delegate(PenDescription pd)
					 {
						 return XmlTools.CreatePenElement(doc, "pen", pd);
					 }
					);
			BuildXml(rootElement, _symbols, delegate(SymbolDescription sd)
					 {
						 return XmlTools.CreateSymbolElement(doc, "symbol", ref sd, null);
					 }
					);
			BuildXml(rootElement, _labelData, delegate(LabelRendererData lrd)
					 {
						 return CreateLabelXml(doc, lrd);
					 }
					);
			return doc;
		}

		/// <summary>
		/// Returns the first two letters of the UI culture name, so "en-US" gives "en"; names
		/// shorter than two characters are returned whole.
		/// </summary>
		private static string GetCultureString()
		{
			string cultureName = CultureInfo.CurrentUICulture.Name;
			return cultureName.Length >= 2 ? cultureName.Substring(0, 2) : cultureName;
		}

		private XmlElement CreateLabelXml(XmlDocument doc, LabelRendererData lrd)
		{
			XmlElement labelElement = doc.CreateElement("labelData");
			foreach (FontDescription font in lrd.Fonts)
			{
				labelElement.AppendChild(XmlTools.CreateFontElement(doc, "font", font));
			}
			return labelElement;
		}

		private LabelRendererData ParseLabelElement(XmlElement labelElement)
		{
			LabelRendererData lrd = new LabelRendererData();
			List<FontDescription> fonts = new List<FontDescription>();

			foreach (XmlElement fontElement in labelElement.SelectNodes("font"))
			{
				fonts.Add(XmlTools.ParseFontElement(fontElement));
			}
			lrd.Fonts = fonts.ToArray();
			return lrd;
		}

		/// <summary>
		/// For each key, finds or creates the layer element, then finds or creates a scaleRange by
		/// the formatted from/to strings and appends the converted format to it. Matching is on
		/// those strings, so two ranges that format alike share one element.
		/// </summary>
		private void BuildXml<T>(XmlElement mainElement, List<KeyValuePair<string, List<ThemedFormat<T>>>> collection, Func<T, XmlElement> xmlConversion)
		{
			foreach (KeyValuePair<string, List<ThemedFormat<T>>> kv in collection)
			{
				XmlElement layerElement = (XmlElement)mainElement.SelectSingleNode("layer[@key='" + kv.Key + "']");
				if (layerElement == null)
				{
					layerElement = mainElement.OwnerDocument.CreateElement("layer");
					layerElement.SetAttribute("key", kv.Key);
					mainElement.AppendChild(layerElement);
				}

				foreach (ThemedFormat<T> item in kv.Value)
				{
					string from = XmlTools.Format(item.From);
					string to = XmlTools.Format(item.To);

					// Looked up by both attributes so that a pen added after a brush for the same
					// layer and range lands in the brush's element.
					XmlElement scaleRangeElement = (XmlElement)layerElement.SelectSingleNode("scaleRange[@from='"+from+"'][@to='"+to+"']");
					if (scaleRangeElement == null)
					{
						scaleRangeElement = layerElement.OwnerDocument.CreateElement("scaleRange");
						scaleRangeElement.SetAttribute("from", from);
						scaleRangeElement.SetAttribute("to", to);
						layerElement.AppendChild(scaleRangeElement);
					}
					scaleRangeElement.AppendChild(xmlConversion(item.Format));
				}
			}
		}

		public string ID { get { return _id; } }
		public string Name { get { return _name; } }
		public string Description { get { return _description; } }

		public void Add(string keyTemplate, float fromScale, float toScale, BrushDescription brush)
		{
			_brushes.Add(keyTemplate, fromScale, toScale, brush);
		}

		public void Add(string keyTemplate, float fromScale, float toScale, PenDescription pen)
		{
			_pens.Add(keyTemplate, fromScale, toScale, pen);
		}

		/// <summary>
		/// Loads the raw image from the project when it is absent, and computes the pixel bounds of
		/// the original image only when they are not yet marked valid, disposing the image
		/// afterwards. The description is a struct, so these changes affect only the stored copy
		/// and not the caller's value.
		/// </summary>
		public void Add(string keyTemplate, float fromScale, float toScale, SymbolDescription symbol, Project project)
		{
			if (symbol.RawImage == null)
			{
				project.LoadSymbol(ref symbol);
			}
			if (!symbol.OriginalBoundsValid)
			{
				using (Image img = symbol.OriginalImage)
				{
					symbol.OriginalBoundsValid = true;
					GraphicsUnit unit = GraphicsUnit.Pixel;
					symbol.OriginalBounds = img.GetBounds(ref unit);
				}
			}
			symbol.SymbolKey = null; // remove old marker
			_symbols.Add(keyTemplate, fromScale, toScale, symbol);
		}

		public void Add(string keyTemplate, float fromScale, float toScale, FontDescription[] fonts)
		{
			LabelRendererData lrd = new LabelRendererData() { Fonts = fonts };
			_labelData.Add(keyTemplate, fromScale, toScale, lrd);
		}

		/// <summary>
		/// BestMatch yields at most one item, so this returns it or null when no key and range
		/// match; the other getters work the same way.
		/// </summary>
		public BrushDescription? GetBrush(string layerKey, float scale)
		{
			foreach (var item in _brushes.BestMatch(layerKey, scale))
			{
				return item;
			}
			return null;
		}

		public PenDescription? GetPen(string layerKey, float scale)
		{
			foreach (var item in _pens.BestMatch(layerKey, scale))
			{
				return item;
			}
			return null;
		}

		public SymbolDescription? GetSymbol(string layerKey, float scale)
		{
			foreach (var item in _symbols.BestMatch(layerKey, scale))
			{
				return item;
			}
			return null;
		}

		public FontDescription[] GetFonts(string layerKey, float scale)
		{
			foreach (var item in _labelData.BestMatch(layerKey, scale))
			{
				return item.Fonts;
			}
			return null;
		}

		/// <summary>
		/// The false event fires before the swap and the true event after it. Id and name stay as
		/// they were, and the style lists are taken by reference, so later Add calls on either skin
		/// show up in both.
		/// </summary>
		public void ReplaceWith(MapSkin newSkin)
		{
			EventHub.FireEvent(null, this, EventHub.EventType.SkinChanged, false);

			this._description = newSkin._description;
			this._brushes = newSkin._brushes;
			this._pens = newSkin._pens;
			this._symbols = newSkin._symbols;
			this._labelData = newSkin._labelData;

			EventHub.FireEvent(null, this, EventHub.EventType.SkinChanged, true);
		}

		#region IEventSource Members

		public object[] ChangePath
		{
			get { return _changePath; }
		}

		/// <summary>
		/// No event type is saved for replay.
		/// </summary>
		public bool SaveForReplay(EventHub.EventType type)
		{
            return false;
		}

		#endregion

		struct LabelRendererData
		{
			public FontDescription[] Fonts;
		}
	}

	static class ThemeExtensions
	{
		/// <summary>
		/// The key must be a suffix of layerKey and longer than the best so far, so ties keep the
		/// earlier key and an empty key is never chosen; within a key the first matching range
		/// wins. Example: with "roads" (0 to 0) and "main_roads" (1000 to 5000), layer
		/// "city.main_roads" at scale 500 gets the "roads" format, since no "main_roads" range
		/// covers 500, while at 2000 it gets "main_roads".
		/// </summary>
		internal static IEnumerable<T> BestMatch<T>(this List<KeyValuePair<string, List<MapSkin.ThemedFormat<T>>>> collection, string layerKey, float scale)
		{
			int best = 0;
			T bestFormat = default(T);
			foreach (var kv in collection)
			{
				if (layerKey.EndsWith(kv.Key) && kv.Key.Length > best)
				{
					foreach (var item in kv.Value)
					{
						if (item.Matches(scale))
						{
							best = kv.Key.Length;
							bestFormat = item.Format;
							break;
						}
					}
				}
			}
			// Yields only when some key matched, letting callers tell "no match" apart from a
			// default format.
			if (best > 0) yield return bestFormat;
		}

		/// <summary>
		/// Finds the key by exact string equality with a linear scan and appends a new key at the
		/// end when absent; ranges are appended without any duplicate or overlap check, so an
		/// earlier overlapping range shadows a later one in BestMatch.
		/// </summary>
		internal static void Add<T>(this List<KeyValuePair<string, List<MapSkin.ThemedFormat<T>>>> collection,
			string layerKeyTemplate, float fromScale, float toScale, T format)
		{
			List<MapSkin.ThemedFormat<T>> list = null;
			for (int i = 0; i < collection.Count; i++)
			{
				var kv = collection[i];
				if (kv.Key.Equals(layerKeyTemplate))
				{
					list = collection[i].Value;
					break;
				}
			}
			if (list == null)
			{
				list = new List<MapSkin.ThemedFormat<T>>();
				collection.Add(new KeyValuePair<string, List<MapSkin.ThemedFormat<T>>>(layerKeyTemplate, list));
			}
			list.Add(new MapSkin.ThemedFormat<T> { From = fromScale, To = toScale, Format = format });
		}
	}
}
