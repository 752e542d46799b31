/*
 * Fades up to three forms together and offers GDI helpers for fitting text and capturing or
 * copying bitmaps. formFade stores the forms, target opacity and direction in shared fields and
 * enables a WinForms timer. Each tick steps the first form's opacity 0.10 toward the target,
 * copies that value to the other forms, and stops the timer at the target. While fading out, a
 * tick that finds the cursor over any of the forms switches to a fast fade back to full opacity.
 * The static methods measure strings against a label's size, render a control through WM_PRINT,
 * and blit bitmaps between device contexts.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;

namespace NorvoRa.SerenadeControl
{
	public class ControlHelper
	{
		#region delegates

		/// <summary>
		/// Raised on fade-in ticks that find the first form at or above the target opacity.
		/// </summary>
		public OnFadeInFinishedHandler OnFadeInFinished;


		#endregion delegates

		#region Fields

		public const uint WM_PRINTCLIENT = 0x0318;
		public const uint WM_PRINT = 0x0317;

		public const int PRF_CLIENT = 0x00000004;
		public const int PRF_CHILDREN = 0x00000010;
		public const int PRF_NON_CLIENT = 0x00000002;

		/// <summary>
		/// Tells WM_PRINT to render the client area, child windows and the non-client frame
		/// together, as ControlToBitmap needs.
		/// </summary>
		public const int COMBINED_PRINTFLAGS = PRF_CLIENT|PRF_CHILDREN|PRF_NON_CLIENT;

		public const int SRCCOPY = 0x00CC0020;

		/// <summary>
		/// At the 50 ms interval, a fade from 0 to 1 takes about ten ticks, or half a second. At 10
		/// ms, it takes about a tenth of a second.
		/// </summary>
		public const double OPACITY_INC = 0.10;

		public const int FADEIN_TIMER_INTERVAL = 50;
		public const int FADEOUT_TIMER_INTERVAL = 50;
		public const int FAST_FADEIN_TIMER_INTERVAL = 10;
		public const int FAST_FADEOUT_TIMER_INTERVAL = 10;

		public enum TernaryRasterOperations : uint
		{
			/// <summary>dest = source</summary>
			SRCCOPY = 0x00CC0020,
			/// <summary>dest = source OR dest</summary>
			SRCPAINT = 0x00EE0086,
			/// <summary>dest = source AND dest</summary>
			SRCAND = 0x008800C6,
			/// <summary>dest = source XOR dest</summary>
			SRCINVERT = 0x00660046,
			/// <summary>dest = source AND (NOT dest)</summary>
			SRCERASE = 0x00440328,
			/// <summary>dest = (NOT source)</summary>
			NOTSRCCOPY = 0x00330008,
			/// <summary>dest = (NOT src) AND (NOT dest)</summary>
			NOTSRCERASE = 0x001100A6,
			/// <summary>dest = (source AND pattern)</summary>
			MERGECOPY = 0x00C000CA,
			/// <summary>dest = (NOT source) OR dest</summary>
			MERGEPAINT = 0x00BB0226,
			/// <summary>dest = pattern</summary>
			PATCOPY = 0x00F00021,
			/// <summary>dest = DPSnoo</summary>
			PATPAINT = 0x00FB0A09,
			/// <summary>dest = pattern XOR dest</summary>
			PATINVERT = 0x005A0049,
			/// <summary>dest = (NOT dest)</summary>
			DSTINVERT = 0x00550009,
			/// <summary>dest = BLACK</summary>
			BLACKNESS = 0x00000042,
			/// <summary>dest = WHITE</summary>
			WHITENESS = 0x00FF0062,
		}

		/// <summary>
		/// formFade and fadeTimer_Tick share this state. A new formFade call overwrites it, so each
		/// helper runs one fade at a time.
		/// </summary>
		public bool m_fadeIn;
		public Form m_form1, m_form2, m_form3;
		public double m_targetOpacity;
		public Timer fadeTimer = new System.Windows.Forms.Timer();

		[DllImport("gdi32.dll")]
		public static extern IntPtr DeleteDC(IntPtr hDc);
		[DllImport("gdi32.dll")]
		public static extern IntPtr DeleteObject(IntPtr hDc);
		[DllImport("gdi32.dll")]
		public static extern bool   BitBlt(IntPtr hdcDest, int xDest, int yDest, int wDest, int hDest, IntPtr hdcSource, int xSrc, int ySrc, int RasterOp);
		[DllImport("gdi32.dll")]
		public static extern IntPtr CreateCompatibleBitmap(IntPtr hdc, int nWidth, int nHeight);
		[DllImport("gdi32.dll")]
		public static extern IntPtr CreateCompatibleDC(IntPtr hdc);
		[DllImport("gdi32.dll")]
		public static extern IntPtr SelectObject(IntPtr hdc, IntPtr bmp);
		[DllImport("user32.dll")]
		public static extern IntPtr ReleaseDC(IntPtr hWnd, IntPtr hDc);
		[DllImport("user32.dll", CharSet=CharSet.Auto)]
		static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, int lParam);

		public bool m_nowListeningOnly = false;

		#endregion Fields

		#region Constructor

		public ControlHelper()
		{
			// The tick handler is wired only once, here. formFade just sets the interval and
			// enables the timer.
			fadeTimer.Tick +=new EventHandler(fadeTimer_Tick);

		}

		#endregion Constructor

		#region formFade

		/// <summary>
		/// form1 drives the fade, because the tick reads opacity only from it and returns at once
		/// while it is null. form2 and form3 are optional and copy form1's opacity.
		/// </summary>
		public void formFade(bool fadeIn, Form form1, Form form2, Form form3, double targetOpacity, bool fastFade)
		{
			this.m_fadeIn = fadeIn;

			m_form1 = form1;
			if(form2 != null)
				m_form2 = form2;
			else
				m_form2 = null;
			if(form3 != null)
				m_form3 = form3;
			else
				m_form3 = null;

			m_targetOpacity = targetOpacity;

			// fastFade shortens the interval from 50 to 10 ms. The step size stays 0.10.
			if(fadeIn)
			{
				if(fastFade)
					fadeTimer.Interval = FAST_FADEIN_TIMER_INTERVAL;
				else
					fadeTimer.Interval = FADEIN_TIMER_INTERVAL;
			}
			else
			{
				if(fastFade)
					fadeTimer.Interval = FAST_FADEOUT_TIMER_INTERVAL;
				else
					fadeTimer.Interval = FADEOUT_TIMER_INTERVAL;
			}
			fadeTimer.Enabled = true;

		}

		#endregion formFade

		#region fadeTimer

		public void fadeTimer_Tick(object sender, EventArgs e)
		{
			if(m_form1 == null)
				return;

			double newOpacity;

			if(this.m_fadeIn == false)
			{
				// form2 and form3 keep the point (0,0) when absent. The test below still skips
				// them, because it checks for null and requires X and Y above 0.
				Point ptFadePoint = this.m_form1.PointToClient(Cursor.Position);
				Point ptFadePoint2 = new Point(0,0);
				Point ptFadePoint3 = new Point(0,0);

				if(m_form2 != null)
				{
					ptFadePoint2 = m_form2.PointToClient(Cursor.Position);
				}
				if(m_form3 != null)
				{
					ptFadePoint3 = m_form3.PointToClient(Cursor.Position);
				}

				// The cursor is tested against each form's own client area.
				if((ptFadePoint.X > 0 && ptFadePoint.Y > 0 && ptFadePoint.X < m_form1.Width && ptFadePoint.Y < m_form1.Height)
					|| (m_form2 != null && ptFadePoint2.X > 0 && ptFadePoint2.Y > 0 && ptFadePoint2.X < m_form2.Width && ptFadePoint2.Y < m_form2.Height)
					|| (m_form3 != null && ptFadePoint3.X > 0 && ptFadePoint3.Y > 0 && ptFadePoint3.X < m_form3.Width && ptFadePoint3.Y < m_form3.Height))
					this.formFade(true, m_form1, m_form2, m_form3, 1.0, true);

			}
			// After a cursor hit above, m_fadeIn is already true, so the first fast fade-in step
			// runs on this same tick.
			if(this.m_fadeIn && m_form1.Opacity < m_targetOpacity)
			{
				// Fading in from 0.6 toward 0.85 gives about 0.7, then 0.8. The next step, 0.9,
				// overshoots, so it is clamped to 0.85 and the timer stops.
				newOpacity = m_form1.Opacity + OPACITY_INC;
				if(newOpacity > m_targetOpacity)
				{
					newOpacity = m_targetOpacity;
					this.fadeTimer.Enabled = false;
				}
				this.m_form1.Opacity = newOpacity;
				if(m_form2 != null)
					m_form2.Opacity = newOpacity;
				if(m_form3 != null)
					m_form3.Opacity = newOpacity;
			}
			else if(this.m_fadeIn == false && this.m_form1.Opacity > this.m_targetOpacity)
			{
				// Fading out from 1.0 toward 0.35 steps through 0.9 down to 0.4. The next step,
				// 0.3, falls below the target, so it is clamped to 0.35 on the seventh tick and
				// the timer stops.
				newOpacity = this.m_form1.Opacity - OPACITY_INC;
				if(newOpacity < this.m_targetOpacity)
				{
					newOpacity = this.m_targetOpacity;
					this.fadeTimer.Enabled = false;
				}
				this.m_form1.Opacity = newOpacity;
				if(m_form2 != null)
					m_form2.Opacity = newOpacity;
				if(m_form3 != null)
					m_form3.Opacity = newOpacity;

			}
			else
			{
				// Reached when the opacity is already at or past the target in the current
				// direction. The timer stops and the opacity is left unchanged.
				this.fadeTimer.Enabled = false;
			}

			// This check runs after the step, so the event fires on the same tick that reaches the
			// target.
			if(this.m_fadeIn && m_form1.Opacity >= m_targetOpacity)
			{
				if(OnFadeInFinished != null)
					OnFadeInFinished();
			}

		}

		#endregion fadeTimer

		#region TruncateText

		public static string TruncateText(Label label, string text, int lines, bool addQuotes)
		{
			int lineCount;
			return ControlHelper.TruncateText(label, text, lines, out lineCount, addQuotes);
		}

		/// <summary>
		/// Measures how many characters of text fit in the label's box using its Font. If not all
		/// fit, the text is cut and an ellipsis is added so the result stays within the fitting
		/// count. lineCount returns the number of lines measured.
		/// </summary>
		public static string TruncateText(Label label, string text, int lines, out int lineCount, bool addQuotes)
		{
			int charCount = text.Length;
			SizeF layoutSize = new SizeF(label.Width, label.Height);
			int charsFit;

			Graphics gfx = Graphics.FromHwnd(label.Handle);
			StringFormat strFmt = new StringFormat();
			// For a single line, NoWrap stops the text from wrapping, so charsFit counts only what
			// fits on one row.
			if(lines == 1)
				strFmt.FormatFlags = StringFormatFlags.NoWrap;
			gfx.MeasureString(text, label.Font, layoutSize, strFmt, out charsFit, out lineCount);

			gfx.Dispose();

			// For example, with 20 characters and charsFit of 12: plain mode keeps 9 characters
			// plus "..." and quote mode keeps 8 plus the 4-character closing "...\"", giving 12
			// characters both times. Math.Max stops a negative length when fewer than 3 or 4
			// characters fit.
			if(charsFit < text.Length)
			{
				if(addQuotes)
					return text.Substring(0, Math.Max(0, charsFit - 4)) + "...\"";
				else
					return text.Substring(0, Math.Max(0, charsFit - 3)) + "...";
			}

			return text;
		}

		/// <summary>
		/// Creates a temporary label only to get a window-backed Graphics. It then returns the
		/// measured text width inside a width × height box, cut to whole pixels.
		/// </summary>
		public static int StringLength(int width, int height, Font font, string text, int lines)
		{
			int charCount = text.Length;
			SizeF layoutSize = new SizeF(width, height);
			int charsFit, lineCount;
			Label label = new Label();
			label.Width = width;
			label.Height = height;
			label.Font = font;
			Graphics gfx = Graphics.FromHwnd(label.Handle);
			StringFormat strFmt = new StringFormat();
			strFmt.FormatFlags = StringFormatFlags.NoClip;
			SizeF stringSize = gfx.MeasureString(text, font, layoutSize, strFmt, out charsFit, out lineCount);

			gfx.Dispose();
			return (int)stringSize.Width;
		}

		#endregion TruncateText

		#region ControlToBitmap

		/// <summary>
		/// Renders the control into an off-screen bitmap the size of its client area. The control's
		/// own DC is used only to create a compatible memory DC and bitmap.
		/// </summary>
		public static Bitmap ControlToBitmap(System.Windows.Forms.Control copyControl)
		{
			Graphics gDest = copyControl.CreateGraphics();
			IntPtr hdcDest = gDest.GetHdc();
			IntPtr hdcMemDC = CreateCompatibleDC(hdcDest);
			IntPtr hBitmap;
			Rectangle bounds = copyControl.ClientRectangle;
			Size bounds2 = new Size(bounds.Width, bounds.Height);

			hBitmap = CreateCompatibleBitmap(hdcDest, bounds2.Width, bounds2.Height);
			IntPtr oldBmp = SelectObject(hdcMemDC, hBitmap);

			SendMessage(copyControl.Handle, WM_PRINT, hdcMemDC, COMBINED_PRINTFLAGS);

			// The original bitmap is selected back before the memory DC is deleted. This lets the
			// DC go with its own object and leaves hBitmap free to convert and delete.
			SelectObject(hdcMemDC, oldBmp);
			DeleteDC(hdcMemDC);
			gDest.ReleaseHdc(hdcDest);

			// FromHbitmap makes a GDI+ copy, so the GDI bitmap can be deleted at once and the
			// returned Bitmap stays usable.
			Bitmap newBmp = Bitmap.FromHbitmap(hBitmap);

			DeleteObject(hBitmap);

			return newBmp;
		}

		/// <summary>
		/// Copies newImage from its origin straight onto the picture box's window at destX, destY,
		/// over an area the size of the picture box. Nothing is kept, so the next repaint of the
		/// box can draw over it.
		/// </summary>
		public static void BitBltBitmap(TransparentPictureBox picBox, Bitmap newImage, int destX, int destY)
		{
			Graphics gSrc = Graphics.FromImage(newImage);
			Graphics gDest = Graphics.FromHwnd(picBox.Handle);

			IntPtr hdcSrc = gSrc.GetHdc();
			IntPtr hdcDest = gDest.GetHdc();

			BitBlt(hdcDest, destX, destY, picBox.Width, picBox.Height, hdcSrc, 0, 0, SRCCOPY);

			gSrc.ReleaseHdc(hdcSrc);
			gDest.ReleaseHdc(hdcDest);
			gSrc.Dispose();
			gDest.Dispose();

		}

		/// <summary>
		/// Draws the first image onto newImage through a memory DC that holds a GDI copy of it. The
		/// first argument must be a Bitmap, or the cast throws.
		/// </summary>
		public static void BitBltBitmap(Image bmDest, Image newImage, int destX, int destY, bool copy)
		{
			Graphics gDest = Graphics.FromImage(newImage);
			IntPtr hdcDest = gDest.GetHdc();
			IntPtr hdcDest2 = CreateCompatibleDC(hdcDest);

			IntPtr hSrcBmp = ((Bitmap)bmDest).GetHbitmap();
			IntPtr oldSrcBmp = SelectObject(hdcDest2, hSrcBmp);

			// A fixed 32×32 block is copied to the origin. When copy is false, SRCAND turns
			// destination pixels black under black source pixels and leaves them unchanged under
			// white ones.
			BitBlt(hdcDest, 0, 0, 32, 32, hdcDest2, 0, 0, copy ? SRCCOPY : (int)TernaryRasterOperations.SRCAND);

			// Cleanup runs in reverse order: deselect, delete the DC, free the GDI bitmap copy,
			// then release the HDC.
			SelectObject(hdcDest2, oldSrcBmp);
			DeleteDC(hdcDest2);
			DeleteObject(hSrcBmp);
			gDest.ReleaseHdc(hdcDest);
			gDest.Dispose();
		}

		#endregion ControlToBitmap

	}
}
