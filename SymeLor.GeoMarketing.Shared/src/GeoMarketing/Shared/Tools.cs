using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// Helpers shared by all parts: project member keys, column codes, number and string
    /// conversions, colours, file names, keyboard and mouse state. The geometric helpers of the
    /// layout are in Tools.Layout.cs.
    /// </summary>
    public static partial class Tools
    {
        #region project member keys

        // A member key is the prefix of its resource type followed by its number, e.g. "LY17" for
        // layer 17. A folder key also names the type of the members it holds: "F1:17" is folder
        // 17 for layers. The root folder of a type has number 0.
        private const string FolderKeyPrefix = "F";
        private const char FolderKeySeparator = ':';

        /// <summary>
        /// The letters that start the keys of a resource type; Unknown has none.
        /// </summary>
        public static string GetKeyPrefix(ProjectResourceType rt)
        {
            switch (rt)
            {
                case ProjectResourceType.Layout: return "W";
                case ProjectResourceType.TempLayout: return "T";
                case ProjectResourceType.Layer: return "LY";
                case ProjectResourceType.ColumnLinkReminder: return "K";
                case ProjectResourceType.Resource: return "R";
                case ProjectResourceType.SlideShow: return "S";
                case ProjectResourceType.Folder: return FolderKeyPrefix;
                case ProjectResourceType.Metadata: return "M";
                case ProjectResourceType.Geocoder: return "G";
                case ProjectResourceType.RoutingIndex: return "I";
                case ProjectResourceType.GoToIndex: return "N";
                case ProjectResourceType.RouteCouplingIndex: return "C";
                case ProjectResourceType.Relation: return "E";
                case ProjectResourceType.IPGeocoder: return "P";
                default: return "";
            }
        }

        public static string CreateResourceKey(ProjectResourceType rt, int key)
        {
            return GetKeyPrefix(rt) + key.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The number of a member or folder key; -1 when the key holds none.
        /// </summary>
        public static int GetIntKey(string key)
        {
            if (string.IsNullOrEmpty(key))
                return -1;
            int start = key.IndexOf(FolderKeySeparator) + 1;
            if (start == 0)
                start = PrefixLength(key);
            int result;
            if (int.TryParse(key.Substring(start), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out result))
                return result;
            return -1;
        }

        /// <summary>
        /// The resource type of a member key by its prefix; a folder key gives Folder.
        /// </summary>
        public static ProjectResourceType GetResourceTypeOfKey(string key)
        {
            if (string.IsNullOrEmpty(key))
                return ProjectResourceType.Unknown;
            string prefix = key.Substring(0, PrefixLength(key));
            if (prefix.Length == 0)
                return ProjectResourceType.Unknown;
            foreach (ProjectResourceType rt in Enum.GetValues(typeof(ProjectResourceType)))
            {
                if (GetKeyPrefix(rt) == prefix)
                    return rt;
            }
            return ProjectResourceType.Unknown;
        }

        public static string CreateFolderKey(ProjectResourceType memberType, int folderKey)
        {
            return FolderKeyPrefix + ((int)memberType).ToString(CultureInfo.InvariantCulture) + FolderKeySeparator + folderKey.ToString(CultureInfo.InvariantCulture);
        }

        public static string CreateRootFolderKey(ProjectResourceType memberType)
        {
            return CreateFolderKey(memberType, 0);
        }

        /// <summary>
        /// The type of the members a folder key holds; Unknown for a key that is no folder key.
        /// </summary>
        public static ProjectResourceType GetResourceTypeOfFolderKey(string folderKey)
        {
            if (string.IsNullOrEmpty(folderKey) || !folderKey.StartsWith(FolderKeyPrefix, StringComparison.Ordinal))
                return ProjectResourceType.Unknown;
            int end = folderKey.IndexOf(FolderKeySeparator);
            int type;
            if (end < 0 || !int.TryParse(folderKey.Substring(FolderKeyPrefix.Length, end - FolderKeyPrefix.Length), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out type))
                return ProjectResourceType.Unknown;
            return (ProjectResourceType)type;
        }

        private static int PrefixLength(string key)
        {
            int i = 0;
            while (i < key.Length && char.IsLetter(key[i]))
                i++;
            return i;
        }

        private static readonly Random _random = new Random();

        /// <summary>
        /// A random number from 1 to int.MaxValue - 1, so it is never a root folder number.
        /// </summary>
        public static int NextRandomInt()
        {
            return NextRandomInt(1, int.MaxValue);
        }

        /// <summary>
        /// A random number from minValue up to, not including, maxValue.
        /// </summary>
        public static int NextRandomInt(int minValue, int maxValue)
        {
            lock (_random)
            {
                return _random.Next(minValue, maxValue);
            }
        }

        #endregion

        #region column codes

        /// <summary>
        /// The code of a column in formulas, by its index as spreadsheets name columns: 0 is "A",
        /// 25 is "Z", 26 is "AA".
        /// </summary>
        public static string ColumnIndexToCode(int index)
        {
            StringBuilder code = new StringBuilder();
            for (int n = index + 1; n > 0; n = (n - 1) / 26)
                code.Insert(0, (char)('A' + (n - 1) % 26));
            return code.ToString();
        }

        /// <summary>
        /// The column index of an upper case column code; -1 when it is none.
        /// </summary>
        public static int ColumnCodeToIndex(string code)
        {
            if (string.IsNullOrEmpty(code))
                return -1;
            long n = 0;
            foreach (char c in code)
            {
                if (c < 'A' || c > 'Z')
                    return -1;
                n = n * 26 + (c - 'A' + 1);
                if (n > int.MaxValue)
                    return -1;
            }
            return (int)(n - 1);
        }

        #endregion

        #region numbers and strings

        /// <summary>
        /// The value with the given number of decimals, in the current culture, without group
        /// separators, so StringToDouble reads it back.
        /// </summary>
        public static string NumberToString(double value, int decimals)
        {
            return value.ToString("F" + decimals.ToString(CultureInfo.InvariantCulture), CultureInfo.CurrentCulture);
        }

        public static bool StringToDouble(string value, out double result)
        {
            return double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out result);
        }

        public static bool StringToInteger(string value, out int result)
        {
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.CurrentCulture, out result);
        }

        /// <summary>
        /// True when a and b differ by no more than epsilon.
        /// </summary>
        public static bool NumbersEqual(double a, double b, double epsilon)
        {
            return Math.Abs(a - b) <= epsilon;
        }

        /// <summary>
        /// The double as a decimal; values beyond the decimal range give its limits, NaN gives 0.
        /// </summary>
        public static decimal SafeDecimalCast(double value)
        {
            if (double.IsNaN(value))
                return 0m;
            if (value >= (double)decimal.MaxValue)
                return decimal.MaxValue;
            if (value <= (double)decimal.MinValue)
                return decimal.MinValue;
            return (decimal)value;
        }

        /// <summary>
        /// count bytes from index as ASCII text; the text ends at the first zero byte.
        /// </summary>
        public static string ConvertAsciiBytesToString(byte[] bytes, int index, int count)
        {
            string s = Encoding.ASCII.GetString(bytes, index, count);
            int end = s.IndexOf('\0');
            return end < 0 ? s : s.Substring(0, end);
        }

        public static byte[] ConvertStringToAsciiBytes(string s)
        {
            return Encoding.ASCII.GetBytes(s);
        }

        public static string EncodeBase64(byte[] data)
        {
            return Convert.ToBase64String(data);
        }

        public static byte[] DecodeBase64(string data)
        {
            return Convert.FromBase64String(data);
        }

        /// <summary>
        /// The 16 byte MD5 hash of the data, by which equal images and resources are found.
        /// </summary>
        public static byte[] CalcHashcode(byte[] data)
        {
            using (MD5 md5 = MD5.Create())
            {
                return md5.ComputeHash(data);
            }
        }

        public static bool EqualArrays(byte[] a, byte[] b)
        {
            if (a == b)
                return true;
            if (a == null || b == null || a.Length != b.Length)
                return false;
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Low and high word of a message parameter, e.g. the new width and height in WM_SIZE.
        /// </summary>
        public static int LoWord(int value)
        {
            return value & 0xFFFF;
        }

        public static int HiWord(int value)
        {
            return (value >> 16) & 0xFFFF;
        }

        /// <summary>
        /// A ContentAlignment as the byte stored in project records: the number of its bit (0 for
        /// TopLeft up to 10 for BottomRight).
        /// </summary>
        public static byte ToByteCode(ContentAlignment alignment)
        {
            byte code = 0;
            for (int value = (int)alignment; value > 1; value >>= 1)
                code++;
            return code;
        }

        public static ContentAlignment FromByteCode(byte code)
        {
            return (ContentAlignment)(1 << code);
        }

        /// <summary>
        /// The size of a pointer in bits: 32 or 64.
        /// </summary>
        public static int Bitness
        {
            get { return IntPtr.Size * 8; }
        }

        #endregion

        #region colours

        /// <summary>
        /// Hue (0 to 360), lightness and saturation (0 to 100) of a colour.
        /// </summary>
        public static void RGBToHLS(Color color, out int hue, out int lightness, out int saturation)
        {
            hue = (int)Math.Round(color.GetHue());
            lightness = (int)Math.Round(color.GetBrightness() * 100);
            saturation = (int)Math.Round(color.GetSaturation() * 100);
        }

        /// <summary>
        /// The colour of hue (0 to 360), lightness and saturation (0 to 100) with the alpha given.
        /// </summary>
        public static Color HLSToRGB(int hue, int lightness, int saturation, int alpha)
        {
            double h = ((hue % 360) + 360) % 360 / 360.0;
            double l = Math.Max(0, Math.Min(100, lightness)) / 100.0;
            double s = Math.Max(0, Math.Min(100, saturation)) / 100.0;
            if (s == 0)
            {
                int grey = (int)Math.Round(l * 255);
                return Color.FromArgb(alpha, grey, grey, grey);
            }
            double q = l < 0.5 ? l * (1 + s) : l + s - l * s;
            double p = 2 * l - q;
            return Color.FromArgb(alpha,
                (int)Math.Round(HueToRgb(p, q, h + 1.0 / 3) * 255),
                (int)Math.Round(HueToRgb(p, q, h) * 255),
                (int)Math.Round(HueToRgb(p, q, h - 1.0 / 3) * 255));
        }

        private static double HueToRgb(double p, double q, double t)
        {
            if (t < 0) t += 1;
            if (t > 1) t -= 1;
            if (t < 1.0 / 6) return p + (q - p) * 6 * t;
            if (t < 0.5) return q;
            if (t < 2.0 / 3) return p + (q - p) * (2.0 / 3 - t) * 6;
            return p;
        }

        /// <summary>
        /// count colours from start over middle to end. Rgb runs each channel linearly; Hls and
        /// LinearHSVLight run hue, lightness and saturation linearly. Alpha always runs linearly.
        /// </summary>
        public static Color[] CalculateColorGradient(Color start, Color middle, Color end, int count, ColorGradientCalcMode mode)
        {
            Color[] colors = new Color[Math.Max(0, count)];
            for (int i = 0; i < colors.Length; i++)
            {
                double t = colors.Length == 1 ? 0 : 2.0 * i / (colors.Length - 1);
                Color from = t <= 1 ? start : middle;
                Color to = t <= 1 ? middle : end;
                double f = t <= 1 ? t : t - 1;
                int alpha = (int)Math.Round(from.A + (to.A - from.A) * f);
                if (mode == ColorGradientCalcMode.Rgb)
                {
                    colors[i] = Color.FromArgb(alpha,
                        (int)Math.Round(from.R + (to.R - from.R) * f),
                        (int)Math.Round(from.G + (to.G - from.G) * f),
                        (int)Math.Round(from.B + (to.B - from.B) * f));
                }
                else
                {
                    int h1, l1, s1, h2, l2, s2;
                    RGBToHLS(from, out h1, out l1, out s1);
                    RGBToHLS(to, out h2, out l2, out s2);
                    colors[i] = HLSToRGB((int)Math.Round(h1 + (h2 - h1) * f), (int)Math.Round(l1 + (l2 - l1) * f), (int)Math.Round(s1 + (s2 - s1) * f), alpha);
                }
            }
            return colors;
        }

        public static readonly Color MapOverviewBackColor = Color.White;
        public static readonly Color MapOverviewContentColor = Color.FromArgb(210, 210, 210);
        public static readonly Color MapOverviewLinePointsColor = Color.Gray;

        #endregion

        #region images

        /// <summary>
        /// The world map the projection previews are sampled from (a blank placeholder).
        /// </summary>
        public static Bitmap GetWorldMap()
        {
            return new Bitmap(360, 180);
        }

        /// <summary>
        /// The world map with country borders for the projection previews (a blank placeholder).
        /// </summary>
        public static Bitmap GetBorderWorldMap()
        {
            return new Bitmap(360, 180);
        }

        /// <summary>
        /// The texture of an internal texture brush (a blank placeholder).
        /// </summary>
        public static Image GetResourceTexture(int textureID)
        {
            return new Bitmap(8, 8);
        }

        /// <summary>
        /// PNG data of the icon drawn for a chart whose data is missing (a blank placeholder).
        /// </summary>
        public static byte[] GetMissingChartIcon()
        {
            return BlankPng(32, 32);
        }

        /// <summary>
        /// PNG data of the icon drawn for a table whose data is missing (a blank placeholder).
        /// </summary>
        public static byte[] GetMissingTableIcon()
        {
            return BlankPng(32, 32);
        }

        /// <summary>
        /// PNG data of the icon shown while a layer is still being drawn (a blank placeholder).
        /// </summary>
        public static byte[] GetPaintingIcon()
        {
            return BlankPng(16, 16);
        }

        private static byte[] BlankPng(int width, int height)
        {
            using (Bitmap bmp = new Bitmap(width, height))
            using (MemoryStream ms = new MemoryStream())
            {
                bmp.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        #endregion

        #region files

        /// <summary>
        /// The file name of a path, e.g. for a window title.
        /// </summary>
        public static string ExtractFileName(string fullPath)
        {
            return Path.GetFileName(fullPath);
        }

        /// <summary>
        /// The folder of a path with its closing separator (callers join folder + name) and its file name;
        /// an empty path gives an empty folder and name.
        /// </summary>
        public static void ExtractFileName(string fullPath, out string directory, out string fileName)
        {
            directory = string.IsNullOrEmpty(fullPath) ? fullPath : FinalizePath(Path.GetDirectoryName(fullPath));
            fileName = Path.GetFileName(fullPath);
        }

        /// <summary>
        /// The path with one directory separator at its end; an empty path stays empty.
        /// </summary>
        public static string FinalizePath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return path;
            if (path[path.Length - 1] == Path.DirectorySeparatorChar || path[path.Length - 1] == Path.AltDirectorySeparatorChar)
                return path;
            return path + Path.DirectorySeparatorChar;
        }

        public static string RemoveLastBackslashFromPath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return path;
            return path.TrimEnd('\\', '/');
        }

        /// <summary>
        /// False for an empty path and for a path (its caller's full file path) with a character
        /// that a path, or its file name, may not hold.
        /// </summary>
        public static bool IsFilenameValid(string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || fileName.Trim().Length == 0)
                return false;
            return fileName.IndexOfAny(Path.GetInvalidPathChars()) < 0 && Path.GetFileName(fileName).IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        /// <summary>
        /// Asks before an existing file is overwritten, then creates the file empty. False when
        /// the user says no or the file cannot be created (the error is shown).
        /// </summary>
        public static bool TryCreateFile(string fileName, string confirmOverwriteText, string confirmCaption, string cannotCreateText, string errorCaption)
        {
            if (File.Exists(fileName) && MessageBox.Show(confirmOverwriteText, confirmCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                return false;
            try
            {
                using (File.Create(fileName))
                {
                }
                return true;
            }
            catch (Exception)
            {
                MessageBox.Show(cannotCreateText, errorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        public static string[] GetDroppedFiles(IDataObject data)
        {
            string folder;
            return GetDroppedFiles(data, out folder);
        }

        /// <summary>
        /// The files dropped; a dropped folder stands for the files in it. When a single folder
        /// was dropped, folderName is its name (for a project folder of the same name), else null.
        /// </summary>
        public static string[] GetDroppedFiles(IDataObject data, out string folderName)
        {
            folderName = null;
            string[] dropped = data == null ? null : data.GetData(DataFormats.FileDrop) as string[];
            if (dropped == null)
                return new string[0];
            List<string> files = new List<string>();
            foreach (string path in dropped)
            {
                if (Directory.Exists(path))
                    files.AddRange(Directory.GetFiles(path));
                else
                    files.Add(path);
            }
            if (dropped.Length == 1 && Directory.Exists(dropped[0]))
                folderName = Path.GetFileName(dropped[0].TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
            return files.ToArray();
        }

        #endregion

        #region keyboard, mouse and controls

        /// <summary>
        /// The virtual key code of X.
        /// </summary>
        public const short KEY_VIRT_X = 0x58;

        public static bool IsKeyDown(short virtualKey)
        {
            return Win.GetAsyncKeyState(virtualKey) < 0;
        }

        public static bool IsShiftKeyDown()
        {
            return (Control.ModifierKeys & Keys.Shift) != 0;
        }

        public static bool IsControlKeyDown()
        {
            return (Control.ModifierKeys & Keys.Control) != 0;
        }

        public static bool IsLeftMouseButtonDown()
        {
            return (Control.MouseButtons & MouseButtons.Left) != 0;
        }

        /// <summary>
        /// Processes the pending window messages but drops those of the kind given, e.g. key
        /// and mouse up messages typed ahead while the GUI was busy.
        /// </summary>
        public static void DoFilteredEvents(MessageFilterType filterType)
        {
            DroppingMessageFilter filter = new DroppingMessageFilter(filterType);
            Application.AddMessageFilter(filter);
            try
            {
                Application.DoEvents();
            }
            finally
            {
                Application.RemoveMessageFilter(filter);
            }
        }

        private class DroppingMessageFilter : IMessageFilter
        {
            private const int WM_CLOSE = 0x0010;
            private readonly MessageFilterType _filterType;

            public DroppingMessageFilter(MessageFilterType filterType)
            {
                _filterType = filterType;
            }

            public bool PreFilterMessage(ref Message m)
            {
                bool key = m.Msg >= Win.WM_KEYDOWN && m.Msg <= 0x0109;
                bool mouse = m.Msg >= Win.WM_MOUSEFIRST && m.Msg <= Win.WM_MOUSEWHEEL;
                bool mouseUp = m.Msg == Win.WM_LBUTTONUP || m.Msg == 0x0205 || m.Msg == Win.WM_MBUTTONUP;
                return ((_filterType & MessageFilterType.KeyMessages) != 0 && key)
                    || ((_filterType & MessageFilterType.MouseMessages) != 0 && mouse)
                    || ((_filterType & MessageFilterType.CloseWindow) != 0 && m.Msg == WM_CLOSE)
                    || ((_filterType & MessageFilterType.KeyMouseUp) != 0 && (key || mouseUp));
            }
        }

        /// <summary>
        /// The control that has the focus in the active form, or the deepest active control
        /// there; null when no form of the program is active.
        /// </summary>
        public static Control GetFocusedControl()
        {
            Form form = Form.ActiveForm;
            if (form != null && form.ActiveMdiChild != null)
                form = form.ActiveMdiChild;
            Control control = form;
            while (control is ContainerControl && ((ContainerControl)control).ActiveControl != null && !control.Focused)
                control = ((ContainerControl)control).ActiveControl;
            return control;
        }

        /// <summary>
        /// The number of rows a list view shows in full below its header.
        /// </summary>
        public static int GetVisibleItemCount(ListView listView)
        {
            if (listView.Items.Count == 0)
                return 0;
            int itemHeight = listView.GetItemRect(0).Height;
            if (itemHeight <= 0)
                return 0;
            int top = listView.TopItem != null ? listView.TopItem.Bounds.Top : 0;
            return Math.Max(0, (listView.ClientSize.Height - top) / itemHeight);
        }

        /// <summary>
        /// The scroll bars a list view in details view shows: vertical when its rows do not fit,
        /// horizontal when its columns do not.
        /// </summary>
        public static ScrollBars GetVisibleScrollbars(ListView listView)
        {
            bool vertical = listView.Items.Count > 0 && GetVisibleItemCount(listView) < listView.Items.Count;
            int width = 0;
            foreach (ColumnHeader column in listView.Columns)
                width += column.Width;
            bool horizontal = width > listView.ClientSize.Width;
            if (vertical && horizontal) return ScrollBars.Both;
            if (vertical) return ScrollBars.Vertical;
            if (horizontal) return ScrollBars.Horizontal;
            return ScrollBars.None;
        }

        #endregion
    }
}
