/*
 * Drives three of the program's own controls with real mouse input. Each test builds its control
 * inside a small form through Gui, hooks the control's event, clicks or drags one part of it,
 * waits with Win32Tests.Until for the event's value and then closes the form.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using NorvoRa.SerenadeControl;
using Xunit;

namespace Serenade.Tests
{
    public class ControlsTests
    {
        /// <summary>
        /// The form is 20 pixels wider and taller than the control, which sits at 10,10, leaving a
        /// 10-pixel margin on every side.
        /// </summary>
        static Form Holding(Control control)
        {
            var form = new Form { ClientSize = new Size(control.Width + 20, control.Height + 20), StartPosition = FormStartPosition.Manual, Location = new Point(50, 50) };
            control.Location = new Point(10, 10);
            form.Controls.Add(control);
            return form;
        }

        [Fact]
        public void AClickOnTheThirdStarRatesThree()
        {
            StarRating stars = null;
            var gui = new Gui(() => Holding(stars = new StarRating()));
            int changed = -1;
            stars.OnRatingChanged += rating => changed = rating;
            // The third star is the child control at 61,2; the search runs on the form's thread
            // through gui.Invoke.
            Control third = gui.Invoke(() => stars.Controls.Cast<Control>().Single(c => c.Location == new Point(61, 2)));

            gui.Click(third, new Point(7, 7));

            // changed starts at -1, so only a rating event carrying 3 ends the wait.
            Assert.True(Win32Tests.Until(() => changed == 3));
            Assert.Equal(3, stars.Rating);
            gui.Close();
        }

        [Fact]
        public void DraggingTheFlavorizerChangesTheFlavour()
        {
            CenterBall ball = null;
            var gui = new Gui(() => Holding(ball = new CenterBall(1, 1)));
            gui.Invoke(() => ball.SetupControlsForUse());
            int flavour = -1;
            ball.OnFlavorizerClick += value => flavour = value;

            // Dragging from 12,20 to 100,12 inside csFlavorizer is expected to leave its Value at
            // 3.
            gui.Drag(ball.csFlavorizer, new Point(12, 20), new Point(100, 12));

            Assert.True(Win32Tests.Until(() => flavour == 3));
            Assert.Equal(3, ball.csFlavorizer.Value);
            gui.Close();
        }

        [Fact]
        public void AClickOnAWingCoverReportsItsIndex()
        {
            WingControl wing = null;
            var gui = new Gui(() =>
            {
                wing = new WingControl(3, 1, 1);
                wing.LeftWing = false;
                return Holding(wing);
            });
            int clicked = -1;
            wing.OnAlbumCoverClick += index => clicked = index;

            gui.Click(wing.picAlbums[1], new Point(40, 40));

            Assert.True(Win32Tests.Until(() => clicked == 1));
            gui.Close();
        }
    }
}
