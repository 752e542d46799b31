using System.Drawing;
using System.Drawing.Drawing2D;
using UtilityLibrary.WinControls;

namespace NorvoRa.SerenadeControl
{
	/// <summary>
	/// The skin behind the program's borderless dialogs: a grey panel with rounded corners and a
	/// thin border. path gives the panel's outline, which the dialogs clip to. The flags and the
	/// slider pick decorations that this plain skin does not draw.
	/// </summary>
	public class FormBackground
	{
		private const int CORNER = 10;

		public static Bitmap CreateBackground(Size size, bool decoration1, bool decoration2, bool decoration3, bool decoration4, bool decoration5, VSkinnedSlider slider, bool decoration6, bool decoration7, out GraphicsPath path)
		{
			path = new GraphicsPath();
			path.AddArc(0, 0, CORNER * 2, CORNER * 2, 180, 90);
			path.AddArc(size.Width - CORNER * 2 - 1, 0, CORNER * 2, CORNER * 2, 270, 90);
			path.AddArc(size.Width - CORNER * 2 - 1, size.Height - CORNER * 2 - 1, CORNER * 2, CORNER * 2, 0, 90);
			path.AddArc(0, size.Height - CORNER * 2 - 1, CORNER * 2, CORNER * 2, 90, 90);
			path.CloseFigure();

			Bitmap background = new Bitmap(size.Width, size.Height);
			using (Graphics g = Graphics.FromImage(background))
			using (LinearGradientBrush fill = new LinearGradientBrush(new Rectangle(0, 0, size.Width, size.Height + 1), Color.FromArgb(228, 228, 228), Color.FromArgb(190, 190, 190), LinearGradientMode.Vertical))
			{
				g.SmoothingMode = SmoothingMode.AntiAlias;
				g.FillPath(fill, path);
				g.DrawPath(new Pen(Color.FromArgb(103, 103, 103)), path);
			}
			return background;
		}
	}
}
