// Stand-in for the Infragistics.Documents report library (not served by any registry), written
// from the program's calls. This file: the shared plumbing that hands the work on to PDFsharp
// (font resolver over the fonts of the machine, a measuring context, colour and image helpers).
using System;
using System.Collections.Generic;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace Infragistics.Documents
{
	/// <summary>Resolves any family name to a TrueType file of this machine (DejaVu where the name is not installed).</summary>
	internal sealed class SystemFontResolver : IFontResolver
	{
		private readonly Dictionary<string, string[]> _families = new Dictionary<string, string[]>(); // family -> [regular, bold, italic, bolditalic]

		internal SystemFontResolver()
		{
			List<string> dirs = new List<string> { "/usr/share/fonts", "/usr/local/share/fonts",
				Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".fonts") };
			string winFonts = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
			if (!string.IsNullOrEmpty(winFonts)) dirs.Add(winFonts);
			foreach (string dir in dirs)
			{
				if (!Directory.Exists(dir)) continue;
				foreach (string file in Directory.GetFiles(dir, "*.ttf", SearchOption.AllDirectories))
					Add(file);
			}
		}

		private static string Key(string name) { return name.ToLowerInvariant().Replace(" ", "").Replace("_", ""); }

		private void Add(string file)
		{
			string name = Path.GetFileNameWithoutExtension(file);
			string family = name, style = "";
			int dash = name.LastIndexOf('-');
			if (dash > 0) { family = name.Substring(0, dash); style = name.Substring(dash + 1).ToLowerInvariant(); }
			bool bold = style.Contains("bold"), italic = style.Contains("italic") || style.Contains("oblique");
			if (style != "" && !bold && !italic && style != "regular" && style != "roman" && style != "book") return; // light, condensed, ...
			string[] faces;
			if (!_families.TryGetValue(Key(family), out faces)) _families[Key(family)] = faces = new string[4];
			int index = (bold ? 1 : 0) + (italic ? 2 : 0);
			if (faces[index] == null) faces[index] = file;
		}

		private string[] Find(string familyName)
		{
			string[] faces;
			string key = Key(familyName ?? "");
			if (_families.TryGetValue(key, out faces) && faces[0] != null) return faces;
			string fallback = key.Contains("mono") || key.Contains("courier") || key.Contains("consol") ? "dejavusansmono"
				: key.Contains("serif") && !key.Contains("sans") || key.Contains("times") || key.Contains("georgia") || key.Contains("garamond") ? "dejavuserif" : "dejavusans";
			if (_families.TryGetValue(fallback, out faces) && faces[0] != null) return faces;
			foreach (string[] any in _families.Values) if (any[0] != null) return any;
			throw new InvalidOperationException("No TrueType font found on this machine (install e.g. fonts-dejavu-core).");
		}

		public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
		{
			string[] faces = Find(familyName);
			int want = (bold ? 1 : 0) + (italic ? 2 : 0);
			if (faces[want] != null) return new FontResolverInfo(faces[want]);
			if (italic && bold && faces[1] != null) return new FontResolverInfo(faces[1], false, true);
			if (italic && faces[0] != null && !bold) return new FontResolverInfo(faces[0], false, true);
			return new FontResolverInfo(faces[0], bold, italic);
		}

		public byte[] GetFont(string faceName) { return File.ReadAllBytes(faceName); }
	}

	internal static class PdfSupport
	{
		private static readonly object _lock = new object();
		private static XGraphics _measure;

		internal static void EnsureFonts()
		{
			lock (_lock)
			{
				if (GlobalFontSettings.FontResolver == null)
					GlobalFontSettings.FontResolver = new SystemFontResolver();
			}
		}

		internal static XFont CreateFont(string family, double size, bool bold, bool italic, bool underline, bool strike)
		{
			EnsureFonts();
			XFontStyleEx style = (bold ? XFontStyleEx.Bold : 0) | (italic ? XFontStyleEx.Italic : 0)
				| (underline ? XFontStyleEx.Underline : 0) | (strike ? XFontStyleEx.Strikeout : 0);
			return new XFont(string.IsNullOrEmpty(family) ? "Arial" : family, size <= 0 ? 1 : size, style, new XPdfFontOptions(PdfFontEncoding.WinAnsi));
		}

		internal static double MeasureWidth(string text, XFont font)
		{
			if (string.IsNullOrEmpty(text)) return 0;
			lock (_lock)
			{
				if (_measure == null)
					_measure = XGraphics.CreateMeasureContext(new XSize(10000, 10000), XGraphicsUnit.Point, XPageDirection.Downwards);
				return _measure.MeasureString(text, font).Width;
			}
		}

		/// <summary>Splits text on line breaks and wraps each paragraph at word boundaries to the given width.</summary>
		internal static List<string> Wrap(string text, XFont font, double width)
		{
			List<string> lines = new List<string>();
			foreach (string paragraph in (text ?? "").Replace("\r\n", "\n").Split('\n'))
			{
				string[] words = paragraph.Split(' ');
				string line = null;
				foreach (string word in words)
				{
					string candidate = line == null ? word : line + " " + word;
					if (line != null && width > 0 && MeasureWidth(candidate, font) > width)
					{
						lines.Add(line);
						line = word;
					}
					else
						line = candidate;
				}
				lines.Add(line ?? "");
			}
			return lines;
		}

		internal static XColor ToXColor(System.Drawing.Color c) { return XColor.FromArgb(c.A, c.R, c.G, c.B); }

		/// <summary>Copies a System.Drawing image as PNG bytes, so the caller may dispose its image.</summary>
		internal static byte[] ToPng(System.Drawing.Image image)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
				return ms.ToArray();
			}
		}

		internal static XImage ToXImage(byte[] png) { return XImage.FromStream(new MemoryStream(png)); }
	}
}
