// Stand-in for the Infragistics WinForms library (namespace Infragistics.Win.AppStyling: the
// application-wide style library), written from the program's calls. The stand-in's controls draw
// with the plain Windows Forms look, so a loaded library is only held until it is reset.
using System.IO;

namespace Infragistics.Win.AppStyling
{
    /// <summary>Holds the application's style library.</summary>
    public static class StyleManager
    {
        static byte[] _library;

        /// <summary>Reads a style library from the stream and makes it the current one; closes the stream when asked to.</summary>
        public static void Load(Stream stream, bool closeStream)
        {
            try
            {
                MemoryStream copy = new MemoryStream();
                stream.CopyTo(copy);
                _library = copy.ToArray();
            }
            finally
            {
                if (closeStream) stream.Close();
            }
        }

        /// <summary>Drops the current style library, so the default look applies.</summary>
        public static void Reset()
        {
            _library = null;
        }
    }
}
