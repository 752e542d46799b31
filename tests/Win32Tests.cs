/*
 * Exercises the client's native pieces: the player interface, a picture-button control and the web
 * client's handling of an unreachable service. Until polls a condition for tests that wait on
 * another process or thread. QuitITunes closes any running player through Xlib the way a window
 * manager would, so a test can start with no player running.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using NorvoRa.ObvoTix;
using NorvoRa.RenlaVo;
using Xunit;

namespace Serenade.Tests
{
    public class Win32Tests
    {
        /// <summary>
        /// Polls every 50 ms until the deadline, which is about 200 tries at the 10000 ms default.
        /// The final check after the loop is outside the try, so an IOException there reaches the
        /// test.
        /// </summary>
        internal static bool Until(Func<bool> condition, int milliseconds = 10000)
        {
            for (DateTime end = DateTime.Now.AddMilliseconds(milliseconds); DateTime.Now < end; Thread.Sleep(50))
            {
                try
                {
                    if (condition())
                        return true;
                }
                catch (System.IO.IOException)
                {
                    // a file that the web service stand-in is still writing
                }
            }
            return condition();
        }

        [StructLayout(LayoutKind.Sequential)]
        struct XClientMessageEvent
        {
            public int type;
            public IntPtr serial;
            public int send_event;
            public IntPtr display, window, message_type;
            public int format;
            public IntPtr l0, l1, l2, l3, l4, pad0, pad1, pad2, pad3, pad4, pad5, pad6, pad7, pad8, pad9, pad10, pad11;
        }

        [DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11.so.6")] static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
        [DllImport("libX11.so.6")] static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, IntPtr mask, ref XClientMessageEvent e);
        [DllImport("libX11.so.6")] static extern int XFlush(IntPtr display);
        [DllImport("libX11.so.6")] static extern int XCloseDisplay(IntPtr display);

        // As a user quits iTunes: each "iTunes" window is asked to close
        internal static void QuitITunes()
        {
            IntPtr display = XOpenDisplay(IntPtr.Zero);
            uint window;
            // Resends every 100 ms while a window titled "iTunes" is still found, and gives up
            // after 100 tries, about ten seconds.
            for (int tries = 0; tries < 100 && (window = iTunesInterface.FindWindowA(null, "iTunes")) != 0; tries++, Thread.Sleep(100))
            {
                // Type 33 is ClientMessage, and format 32 makes the data longs. WM_PROTOCOLS
                // carrying WM_DELETE_WINDOW is the standard close request.
                var close = new XClientMessageEvent { type = 33, display = display, window = (IntPtr)window, format = 32,
                    message_type = XInternAtom(display, "WM_PROTOCOLS", false), l0 = XInternAtom(display, "WM_DELETE_WINDOW", false) };
                // An empty event mask delivers the event to the client that created the window.
                XSendEvent(display, (IntPtr)window, false, IntPtr.Zero, ref close);
                XFlush(display);
            }
            XCloseDisplay(display);
        }

        [Fact]
        public void FindsTheITunesWindowWhileITunesRuns()
        {
            var box = new Sandbox();
            box.WriteLibrary(new[] { "Band|Song One" });
            QuitITunes();
            var player = new iTunesInterface();
            // The player must be down before StartUpPlayer, or the check below could pass on an
            // instance left from earlier.
            Assert.True(Until(() => !player.IsMediaPlayerRunning()));

            Assert.True(player.StartUpPlayer(null));
            Assert.True(player.IsMediaPlayerRunning());
        }

        [Fact]
        public void APressOnAPictureButtonFollowsThePointer()
        {
            NorvoRa.SerenadeControl.TransparentPictureBox button = null;
            var gui = new Gui(() =>
            {
                button = new NorvoRa.SerenadeControl.TransparentPictureBox(true) { Size = new System.Drawing.Size(60, 40), Location = new System.Drawing.Point(10, 10) };
                var form = new Form { StartPosition = FormStartPosition.Manual, Location = new System.Drawing.Point(50, 50) };
                form.Controls.Add(button);
                return form;
            });
            bool clicked = false;
            var moved = new System.Drawing.Point();
            button.OnMouseClick += () => clicked = true;
            button.OnMouseEvent += delta => moved = new System.Drawing.Point(moved.X + delta.X, moved.Y + delta.Y);

            // Deltas add up, so the total is the drag offset however many steps are sent: (40−10,
            // 30−10) = (30, 20).
            gui.Drag(button, new System.Drawing.Point(10, 10), new System.Drawing.Point(40, 30));

            Assert.True(Until(() => clicked));
            Assert.Equal(new System.Drawing.Point(30, 20), moved);
            gui.Close();
        }

        [Fact]
        public void ANetworkErrorEndsInTheClientsOwnPath()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // The port is released at once, so nothing listens there and connections are refused.
            int closedPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var siren = new RenlaVo("Cynolor DJ", "localhost:" + closedPort, null, null);
            string message = null;
            siren.OnMessageBoxOK = (m, icon) => message = m;
            // A failed request yields null rather than an exception.
            Assert.Null(siren.GetPublishedPlaylist(1));
            // the user is told, whether the machine is offline or the service can't be reached
            Assert.NotNull(message);
        }
    }
}
