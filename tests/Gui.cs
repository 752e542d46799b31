using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Serenade.Tests
{
    // A form run on a UI thread of its own, and a pointer moved and pressed on the X display
    // (the XTEST extension of Xvfb), as a user would
    internal class Gui
    {
        [DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11.so.6")] static extern int XFlush(IntPtr display);
        [DllImport("libXtst.so.6")] static extern int XTestFakeMotionEvent(IntPtr display, int screen, int x, int y, IntPtr delay);
        [DllImport("libXtst.so.6")] static extern int XTestFakeButtonEvent(IntPtr display, uint button, bool pressed, IntPtr delay);

        static IntPtr display;
        public readonly Form Form;
        readonly Thread ui;

        // untilShown false: the form's own Shown work may hold dialogs, so go on once it loaded
        public Gui(Func<Form> create, bool untilShown = true)
        {
            Form form = null;
            var shown = new ManualResetEvent(false);
            ui = new Thread(() =>
            {
                Application.ThreadException += (s, e) => Console.Error.WriteLine("UI: " + e.Exception);
                form = create();
                if (untilShown)
                    form.Shown += (s, e) => shown.Set();
                else
                    form.Load += (s, e) => shown.Set();
                Application.Run(form);
            }) { IsBackground = true };
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            if (!shown.WaitOne(30000))
                throw new TimeoutException("the form did not show");
            Form = form;
            Thread.Sleep(300);
        }

        public T Invoke<T>(Func<T> call)
        {
            return (T)Form.Invoke(call);
        }

        public void Invoke(Action call)
        {
            Form.Invoke(call);
        }

        public Point OnScreen(Control control, Point point)
        {
            return Invoke(() => control.PointToScreen(point));
        }

        static void Pointer(Point screen)
        {
            if (display == IntPtr.Zero)
                display = XOpenDisplay(IntPtr.Zero);
            XTestFakeMotionEvent(display, -1, screen.X, screen.Y, IntPtr.Zero);
            XFlush(display);
            Thread.Sleep(100);
        }

        static void Button(bool pressed, uint button = 1)
        {
            XTestFakeButtonEvent(display, button, pressed, IntPtr.Zero);
            XFlush(display);
            Thread.Sleep(100);
        }

        public void Click(Control control, Point point, uint button = 1)
        {
            Pointer(OnScreen(control, point));
            Button(true, button);
            Button(false, button);
        }

        public void Drag(Control control, Point from, Point to)
        {
            Pointer(OnScreen(control, from));
            Button(true);
            for (int step = 1; step <= 5; step++)
                Pointer(OnScreen(control, new Point(from.X + (to.X - from.X) * step / 5, from.Y + (to.Y - from.Y) * step / 5)));
            Button(false);
        }

        // A context menu shown as its button shows it (it runs its own loop until closed), then
        // closed by a click beside it, and its item chosen
        public void ChooseFromMenu(Action show, Func<MenuItem> item)
        {
            Form.BeginInvoke(show);
            Thread.Sleep(500);
            MenuItem chosen = Invoke(item);
            Pointer(new Point(0, 0));
            Button(true);
            Button(false);
            Thread.Sleep(300);
            Form.BeginInvoke((Action)(() => chosen.PerformClick()));
            Thread.Sleep(300);
        }

        // A form of the program once it is open, dialogs and message boxes included
        public static T Open<T>(Func<T, bool> which = null) where T : Form
        {
            T found = null;
            Assert.True(Win32Tests.Until(() => (found = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && (which == null || which(f)))) != null));
            return found;
        }

        // A control or value that the form keeps to itself
        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
        }

        // A message box answered with one of its buttons
        public static void Answer(string button)
        {
            Form box = Open<Form>(f => f.GetType().Name == "MessageBoxForm");
            box.Invoke((Action)(() => box.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick()));
        }

        public void Close()
        {
            Invoke(() => Form.Close());
        }

        // The form's loop has ended, as its thread has
        public bool Ended()
        {
            return ui.Join(30000);
        }
    }
}
