using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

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

        public Gui(Func<Form> create)
        {
            Form form = null;
            var shown = new ManualResetEvent(false);
            var ui = new Thread(() =>
            {
                Application.ThreadException += (s, e) => Console.Error.WriteLine("UI: " + e.Exception);
                form = create();
                form.Shown += (s, e) => shown.Set();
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

        // A context menu shown as its button shows it (it runs its own loop until closed), an
        // item of it chosen, and the menu closed by a click beside it
        public void ChooseFromMenu(Action show, Func<MenuItem> item)
        {
            Form.BeginInvoke(show);
            Thread.Sleep(500);
            Invoke(() => item().PerformClick());
            Pointer(new Point(0, 0));
            Button(true);
            Button(false);
            Thread.Sleep(300);
        }

        public void Close()
        {
            Invoke(() => Form.Close());
        }
    }
}
