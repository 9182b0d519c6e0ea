/*
 * Starts the built program under Mono as a child process with its own config folder (and
 * optionally its own home), waits for its main window to appear on the X display, sends that
 * window the window manager's close message, and checks that the process exits with code 0. Each
 * test wraps this in a temporary folder it deletes afterwards, then checks either the saved
 * workspace's left pane width or the default folders. The nested X11 helper owns one display
 * connection, closed on dispose, and lists top-level windows before the launch so a new one can be
 * told apart.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Start
{
    /// <summary>
    /// The program as the README starts it: its main window shows on the display, and closing it
    /// (the window manager's close message, as the window's close box sends it) ends the process.
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// The path goes from the test assembly's folder three levels up and then into
        /// start/bin/Debug; it is the program's working directory and the source of wsdef.dat.
        /// </summary>
        static readonly string Folder = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(StartTests).Assembly.Location), "../../../start/bin/Debug"));

        [Fact]
        public void Start_ShowsTheMainWindow_AndClosingItEndsTheProcess()
        {
            // A fresh GUID-named folder keeps each run's config apart from other runs and from the
            // user's own.
            string home = Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            try { StartAndClose(home); }
            finally { try { Directory.Delete(home, true); } catch (IOException) { } }
        }

        [Fact]
        public void Restart_BringsTheNavigationPaneBackAtTheWidthItHad()
        {
            // the workspace a last session left (restoring it is on by default): the one the program ships
            string home = Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N"));
            // The path lies under the folder that StartAndClose passes as XDG_CONFIG_HOME.
            string workspace = Path.Combine(home, SymeLor.GeoMarketing.Shared.AppConfig.ApplicationName, "ws.dat");
            Directory.CreateDirectory(Path.GetDirectoryName(workspace));
            File.Copy(Path.Combine(Folder, "wsdef.dat"), workspace);
            // The width is read before the start so that the check after closing compares the
            // saved value with it, e.g. W="200" must still be "200".
            string before = LeftPaneWidth(workspace);
            try
            {
                StartAndClose(home);
                Assert.Equal(before, LeftPaneWidth(workspace));
            }
            finally { try { Directory.Delete(home, true); } catch (IOException) { } }
        }

        static string LeftPaneWidth(string workspace)
        {
            // ISO-8859-1 maps every byte to one character, so reading cannot fail on bytes that
            // are not valid text; the group captures the digits of W in the LeftPane entry docked
            // left.
            Match m = Regex.Match(File.ReadAllText(workspace, Encoding.GetEncoding("iso-8859-1")), "Key=\"LeftPane\" Location=\"DockedLeft\" W=\"(\\d+)\"");
            Assert.True(m.Success);
            return m.Groups[1].Value;
        }

        // J29/J35/J8 on a new machine: saving a layout to a file proposes <home>/<app>/Project/<layout>.layout, the export steps
        // <home>/<app>/Export & Print/, the import's settings and file dialogs <home>/<app>/Import & Convert/; the start makes
        // these folders, as the installer does.
        [Fact]
        public void Start_InANewHome_MakesTheDefaultProjectExportAndImportFolders()
        {
            string home = Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            try
            {
                // Passing the same folder as HOME puts the personal folders in the temporary
                // folder, where the assertion looks for them.
                StartAndClose(home, home);
                Assert.All(new[] { "Project", "Export & Print", "Import & Convert" }, folder => Assert.True(Directory.Exists(Path.Combine(home, SymeLor.GeoMarketing.Shared.AppConfig.ApplicationName, folder))));
            }
            finally { try { Directory.Delete(home, true); } catch (IOException) { } }
        }

        static void StartAndClose(string home, string personal = null)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "SymeLor.GeoMarketing.exe") { WorkingDirectory = Folder, UseShellExecute = false };
            // MONO_IOMAP=all makes Mono ignore case and separator differences in file paths.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = home;
            if (personal != null)
                info.EnvironmentVariables["HOME"] = personal;
            using (X11 x = new X11())
            {
                // The snapshot comes before the start so that windows already on the display are
                // never taken for the program's.
                List<IntPtr> before = x.TopLevelWindows();
                Process process = Process.Start(info);
                try
                {
                    IntPtr window = IntPtr.Zero;
                    // Polls every 500 ms up to 240 times (about two minutes) and stops once a
                    // window is found or the process has ended; if it ended, window stays zero and
                    // the next assert fails.
                    for (int i = 0; i < 240 && window == IntPtr.Zero && !process.HasExited; i++)
                    {
                        Thread.Sleep(500);
                        window = x.FindNewMainWindow(before);
                    }
                    Assert.NotEqual(IntPtr.Zero, window);
                    x.Close(window);
                    Assert.True(process.WaitForExit(60000));
                    Assert.Equal(0, process.ExitCode);
                }
                finally
                {
                    // Killing in finally keeps a failed assertion from leaving the program running
                    // on the display.
                    if (!process.HasExited) process.Kill();
                    process.Dispose();
                }
            }
        }

        /// <summary>The few Xlib calls that find a new window and send it the close message.</summary>
        sealed class X11 : IDisposable
        {
            const string Lib = "libX11.so.6";
            [DllImport(Lib)] static extern IntPtr XOpenDisplay(IntPtr name);
            [DllImport(Lib)] static extern int XCloseDisplay(IntPtr display);
            [DllImport(Lib)] static extern IntPtr XDefaultRootWindow(IntPtr display);
            [DllImport(Lib)] static extern int XQueryTree(IntPtr display, IntPtr w, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);
            [DllImport(Lib)] static extern int XFree(IntPtr data);
            [DllImport(Lib)] static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
            [DllImport(Lib)] static extern int XGetWindowAttributes(IntPtr display, IntPtr w, byte[] attributes);
            [DllImport(Lib)] static extern int XSendEvent(IntPtr display, IntPtr w, bool propagate, IntPtr mask, long[] e);
            [DllImport(Lib)] static extern int XFlush(IntPtr display);

            /// <summary>
            /// Null as the name opens the display named by the DISPLAY environment variable.
            /// </summary>
            readonly IntPtr _display = XOpenDisplay(IntPtr.Zero);

            /// <summary>The top-level windows on the display now.</summary>
            public List<IntPtr> TopLevelWindows()
            {
                IntPtr root, parent, children;
                int count;
                XQueryTree(_display, XDefaultRootWindow(_display), out root, out parent, out children, out count);
                List<IntPtr> windows = new List<IntPtr>(Read(children, count));
                // XQueryTree allocates the children array, so it is freed here once copied into
                // the list.
                if (children != IntPtr.Zero) XFree(children);
                return windows;
            }

            /// <summary>The largest shown top-level window that was not there before (the splash is smaller).</summary>
            public IntPtr FindNewMainWindow(List<IntPtr> before)
            {
                IntPtr best = IntPtr.Zero;
                // Starting at 640 × 480 means only a window larger than that can be chosen.
                long bestArea = 640 * 480;
                foreach (IntPtr w in TopLevelWindows())
                {
                    // The offsets follow the 64-bit Xlib layout of XWindowAttributes: width at 8,
                    // height at 12, map_state at 92; 256 bytes is more than the structure needs.
                    byte[] attributes = new byte[256];
                    XGetWindowAttributes(_display, w, attributes);
                    long area = (long)BitConverter.ToInt32(attributes, 8) * BitConverter.ToInt32(attributes, 12);
                    bool viewable = BitConverter.ToInt32(attributes, 92) == 2; // map_state IsViewable
                    if (!before.Contains(w) && viewable && area > bestArea) { best = w; bestArea = area; }
                }
                return best;
            }

            static IEnumerable<IntPtr> Read(IntPtr array, int count)
            {
                for (int i = 0; i < count; i++) yield return Marshal.ReadIntPtr(array, i * IntPtr.Size);
            }

            /// <summary>WM_PROTOCOLS / WM_DELETE_WINDOW, as a window manager sends it for the close box.</summary>
            public void Close(IntPtr w)
            {
                // Twenty-four longs match the 192-byte XEvent; in the client message layout, index
                // 4 holds the window, 5 the message type, 6 the format and 7 the first data long.
                long[] e = new long[24];
                e[0] = 33; // ClientMessage
                e[4] = (long)w;
                e[5] = (long)XInternAtom(_display, "WM_PROTOCOLS", false);
                e[6] = 32; // format
                e[7] = (long)XInternAtom(_display, "WM_DELETE_WINDOW", false);
                // With an empty mask and no propagation, the X server delivers the event to the
                // client that created the window.
                XSendEvent(_display, w, false, IntPtr.Zero, e);
                // Xlib buffers requests, so flushing sends the message before the caller starts
                // waiting for the exit.
                XFlush(_display);
            }

            public void Dispose() { XCloseDisplay(_display); }
        }
    }
}
