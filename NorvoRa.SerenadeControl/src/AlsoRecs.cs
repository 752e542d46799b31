using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Threading;
using NorvoRa.SerenadeLibrary;

namespace NorvoRa.SerenadeControl
{
    /// <summary>
    /// control displaying recommended tracks with flipping album covers
    /// </summary>
	public class AlsoRecs : System.Windows.Forms.UserControl
	{
		#region Private Members

        private TrackCollection m_tracks = null;
		private System.ComponentModel.Container components = null;
        /// <summary>
        /// The four boxes are fixed slots: box i shows m_tracks[i] and reports i when clicked. The
        /// paint code draws exactly these four.
        /// </summary>
        private TransparentPictureBox[] m_pictureBox = new TransparentPictureBox[] { new TransparentPictureBox(), new TransparentPictureBox(), new TransparentPictureBox(), new TransparentPictureBox() };
        private System.Drawing.Bitmap m_placeHolder;
        
        protected System.Threading.AutoResetEvent m_flipEvent = null;
        protected Queue m_flipQueue = null;
        public System.Threading.Thread m_flipThread = null;

        private Label m_albumLabel = new Label();

		#endregion

        #region Events

        /// <summary>
        /// event for clicking a transparent image box
        /// </summary>
        public event transAlbumCoverEventHandler OnMouseClick;

        #endregion

        #region Constructor(s) and Destructor

        /// <summary>
        /// constructor for AlsoRecs class
        /// </summary>
        /// <param name="widthRatio">current ratio of client area compared to system font size</param>
		public AlsoRecs(float widthRatio)
		{
			InitializeComponent();
			
            Width = 400;
			Height = 121;
            m_widthRatio = widthRatio;

            const string BASE_RESOURCE_DIR = "SerenadeControl.Resources.";
            string serverFileObj = BASE_RESOURCE_DIR + "place_holder.png";
            // The resource name is the base prefix plus the file name. If no resource has that
            // name, the stream is null, the Bitmap constructor throws, and the control cannot be
            // created.
            System.IO.Stream sr = GetType().Assembly.GetManifestResourceStream(serverFileObj);
            m_placeHolder = new Bitmap(sr);
            // The placeholder is rescaled to 50 x 50 so that it matches the box size set below.
            m_placeHolder = new Bitmap(m_placeHolder, new Size(50, 50));

            for (int i = 0; i < 4; i++)
            {
                m_pictureBox[i].Size = new Size(50, 50);
                m_pictureBox[i].Cursor = Cursors.Hand;
                m_pictureBox[i].BitmapPlaceHolder = m_placeHolder;
            }
            // Each box raises OnMouseClick with its own slot index, 0 to 3. That index is the
            // position of the track in RecTracks.
            m_pictureBox[0].OnMouseClick += new transPicBoxEventHandler(AphexTwin);
            m_pictureBox[1].OnMouseClick += new transPicBoxEventHandler(SkeetonButtons);
            m_pictureBox[2].OnMouseClick += new transPicBoxEventHandler(StellarMassIonDrive);
            m_pictureBox[3].OnMouseClick += new transPicBoxEventHandler(HorrorPops);

            // The boxes sit in two columns at x 4 and 203 and two rows at y 16 and 70.
            // OnPaintBackground draws each slot's text 51 px to the right, at x 55 and 254, and
            // assumes these positions.
            m_pictureBox[0].Location = new Point(4, 16);
            m_pictureBox[1].Location = new Point(4, 70);
            m_pictureBox[2].Location = new Point(203, 16);
            m_pictureBox[3].Location = new Point(203, 70);
            Controls.Add(m_pictureBox[0]);
            Controls.Add(m_pictureBox[1]);
            Controls.Add(m_pictureBox[2]);
            Controls.Add(m_pictureBox[3]);

            // The font shrinks as widthRatio grows; a ratio of 1.25 gives 7.5 / 1.25 = 6 pt. This
            // label is never added to Controls. Its font and its 139 x 23 size are the measure for
            // TruncateText and the text rectangles.
            m_albumLabel.Font = new Font("Arial", 7.5f / widthRatio);
            m_albumLabel.Width = 139;
            m_albumLabel.Height = 23;
            
            // create a queue for passing requests to the flip thread
            m_flipQueue = new Queue();

            // This thread is used to flip album covers asynchronously
            m_flipEvent = new System.Threading.AutoResetEvent(false);
            // The worker starts here and runs HandleFlipCovers until Dispose aborts it, so every
            // AlsoRecs owns one background thread for its whole life.
            m_flipThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.HandleFlipCovers));
            m_flipThread.Name = "HandleFlipCovers";
            m_flipThread.Priority = System.Threading.ThreadPriority.Highest;
            m_flipThread.Start();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
            if (m_flipThread != null)
            {
                // Abort is the only way out of the endless loop in HandleFlipCovers. The runtime
                // raises ThreadAbortException again after its catch block, so the thread ends.
                // This runs whether or not disposing is true.
                m_flipThread.Abort();
            }
			base.Dispose( disposing );
		}

        /// <summary>
        /// handler for when AlsoRecs picture box 1 is selected with the mouse
        /// </summary>
        private void AphexTwin()
        {
            // A click with no subscriber is dropped.
            if (OnMouseClick != null)
                OnMouseClick(0);
        }

        /// <summary>
        /// handler for when AlsoRecs picture box 2 is selected with the mouse
        /// </summary>
        private void SkeetonButtons()
        {
            if (OnMouseClick != null)
                OnMouseClick(1);
        }

        /// <summary>
        /// handler for when AlsoRecs picture box 3 is selected with the mouse
        /// </summary>
        private void StellarMassIonDrive()
        {
            if (OnMouseClick != null)
                OnMouseClick(2);
        }

        /// <summary>
        /// handler for when AlsoRecs picture box 4 is selected with the mouse
        /// </summary>
        private void HorrorPops()
        {
            if (OnMouseClick != null)
                OnMouseClick(3);
        }

		#endregion

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		#region UI Properties

        public TrackCollection RecTracks
        {
            get { return m_tracks; }
            set
            {
                // The value must not be null, because Count is read at once. Only the first
                // track's type picks the mode. An ERROR first track queues a flip without new
                // covers. Any other list, empty included, queues a flip with new covers. An empty
                // list ends with all four slots set to EMPTY.
                m_tracks = value;

                // check if we have an available recommendations
                if ((m_tracks.Count > 0) && (m_tracks[0].TrackType == TrackCollection.TrackType.ERROR))
                {
                    StartFlipping(false);
                }
                else if ((m_tracks.Count > 0) && (m_tracks[0].TrackType != TrackCollection.TrackType.ERROR))
                {
                    StartFlipping(true);
                }
                else if (m_tracks.Count == 0)
                {
                    StartFlipping(true);
                }
                else
                {
                    StopFlipping();
                }
            }
        }
        
		#endregion

		#region UI Control Variables and Methods

        public float m_widthRatio;

		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
            Pen pen = new Pen((Brush)new SolidBrush(Color.FromArgb(70, 255, 255, 255)), 1.0f);

            StringFormat stringFormat = new StringFormat(StringFormat.GenericDefault);
            stringFormat.Alignment = StringAlignment.Near; 

            try
            {
                LinearGradientBrush myBrush = new LinearGradientBrush(ClientRectangle, Color.FromArgb(223, 222, 223), Color.FromArgb(200, 199, 200), LinearGradientMode.Vertical);
                pevent.Graphics.FillRectangle(myBrush, 0, 0, Width, Height);

                // draw our background lines
                int y = 0;
                // Each stripe is a 1 px white line at alpha 70 of 255, drawn on every second row
                // (y = 0, 2, 4, ...) over the gradient.
                while (y < Height)
                {
                    pevent.Graphics.DrawLine(pen, new Point(0, y), new Point(Width, y));
                    y += 2;
                }

                pevent.Graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;

	            // The header depends only on whether at least one track exists, not on the tracks'
	            // types.
	            if (m_tracks != null && m_tracks.Count > 0)
	            {
                    pevent.Graphics.DrawString("Cynolor DJ recommends these similar songs:", new Font("Arial", 8f / m_widthRatio), new SolidBrush(Color.FromArgb(117, 30, 30)), new Rectangle(2, 0, Width, 14), stringFormat);
	            }
	            else
	            {
		            pevent.Graphics.DrawString("No further recommendations available at this time", new Font("Arial", 8f / m_widthRatio), new SolidBrush(Color.FromArgb(117, 30, 30)), new Rectangle(2, 0, Width, 14), stringFormat);
	            }

                string displayName = string.Empty;
                string displayArtist = string.Empty;
                int nameLines = 0;
                int offset = 0;

                if (m_tracks != null)
                {
                    if (m_tracks.Count > 0)
                    {
                        // ERROR tracks and slots with no loaded cover get text only.
                        if ((m_tracks[0].TrackType != TrackCollection.TrackType.ERROR) && (m_pictureBox[0].NewAlbumCover != null))
                        {
                            pevent.Graphics.DrawImage(m_pictureBox[0].NewAlbumCover, m_pictureBox[0].Left, m_pictureBox[0].Location.Y, m_pictureBox[0].Width, m_pictureBox[0].Height);
                        }
                        // Names are cut to at most two lines. nameLines reports how many lines
                        // were used, and that decides where the artist line goes.
                        displayName = ControlHelper.TruncateText(m_albumLabel, m_tracks[0].Name, 2, out nameLines, false);
                        pevent.Graphics.DrawString(displayName, m_albumLabel.Font, new SolidBrush(Color.FromArgb(50, 50, 50)), new Rectangle(55, 14, m_albumLabel.Width, m_albumLabel.Height), stringFormat);
                        // An empty artist leaves the line blank rather than drawing a bare "By ".
                        if (m_tracks[0].Artist.Length > 0)
                            displayArtist = ControlHelper.TruncateText(m_albumLabel, "By " + m_tracks[0].Artist, 2, false);
                        else
                            displayArtist = String.Empty;

                        // The artist line drops one text line (14 px) when the name took two: y 26
                        // after a one-line name, y 40 after a two-line one. The lower row follows
                        // the same rule from y 68 and 80, and the right column uses x 254.
                        if (nameLines == 1)
                            offset = 0;
                        else
                            offset = 14;
                        pevent.Graphics.DrawString(displayArtist, m_albumLabel.Font, new SolidBrush(Color.FromArgb(50, 50, 50)), new Rectangle(55, 26 + offset, m_albumLabel.Width, m_albumLabel.Height), stringFormat);
                    }
                    if (m_tracks.Count > 1)
                    {
                        if ((m_tracks[1].TrackType != TrackCollection.TrackType.ERROR) && (m_pictureBox[1].NewAlbumCover != null))
                        {
                            pevent.Graphics.DrawImage(m_pictureBox[1].NewAlbumCover, m_pictureBox[1].Left, m_pictureBox[1].Location.Y, m_pictureBox[1].Width, m_pictureBox[0].Height);
                        }
                        displayName = ControlHelper.TruncateText(m_albumLabel, m_tracks[1].Name, 2, out nameLines, false);
                        pevent.Graphics.DrawString(displayName, m_albumLabel.Font, new SolidBrush(Color.FromArgb(50, 50, 50)), new Rectangle(55, 68, m_albumLabel.Width, m_albumLabel.Height), stringFormat);
                        if (m_tracks[1].Artist.Length > 0)
                            displayArtist = ControlHelper.TruncateText(m_albumLabel, "By " + m_tracks[1].Artist, 2, false);
                        else
                            displayArtist = String.Empty;

                        if (nameLines == 1)
                            offset = 0;
                        else
                            offset = 14;
                        pevent.Graphics.DrawString(displayArtist, m_albumLabel.Font, new SolidBrush(Color.FromArgb(50, 50, 50)), new Rectangle(55, 80 + offset, m_albumLabel.Width, m_albumLabel.Height), stringFormat);
                    }
                    if (m_tracks.Count > 2)
                    {
                        if ((m_tracks[2].TrackType != TrackCollection.TrackType.ERROR) && (m_pictureBox[2].NewAlbumCover != null))
                        {
                            pevent.Graphics.DrawImage(m_pictureBox[2].NewAlbumCover, m_pictureBox[2].Left, m_pictureBox[2].Location.Y, m_pictureBox[2].Width, m_pictureBox[0].Height);
                        }
                        displayName = ControlHelper.TruncateText(m_albumLabel, m_tracks[2].Name, 2, out nameLines, false);
                        pevent.Graphics.DrawString(displayName, m_albumLabel.Font, new SolidBrush(Color.FromArgb(50, 50, 50)), new Rectangle(254, 14, m_albumLabel.Width, m_albumLabel.Height), stringFormat);
                        if (m_tracks[2].Artist.Length > 0)
                            displayArtist = ControlHelper.TruncateText(m_albumLabel, "By " + m_tracks[2].Artist, 2, false);
                        else
                            displayArtist = String.Empty;

                        if (nameLines == 1)
                            offset = 0;
                        else
                            offset = 14;
                        pevent.Graphics.DrawString(displayArtist, m_albumLabel.Font, new SolidBrush(Color.FromArgb(50, 50, 50)), new Rectangle(254, 26 + offset, m_albumLabel.Width, m_albumLabel.Height), stringFormat);
                    }
                    if (m_tracks.Count > 3)
                    {
                        if ((m_tracks[3].TrackType != TrackCollection.TrackType.ERROR) && (m_pictureBox[3].NewAlbumCover != null))
                        {
                            pevent.Graphics.DrawImage(m_pictureBox[3].NewAlbumCover, m_pictureBox[3].Left, m_pictureBox[3].Location.Y, m_pictureBox[3].Width, m_pictureBox[0].Height);
                        }
                        displayName = ControlHelper.TruncateText(m_albumLabel, m_tracks[3].Name, 2, out nameLines, false);
                        pevent.Graphics.DrawString(displayName, m_albumLabel.Font, new SolidBrush(Color.FromArgb(50, 50, 50)), new Rectangle(254, 68, m_albumLabel.Width, m_albumLabel.Height), stringFormat);
                        if (m_tracks[3].Artist.Length > 0)
                            displayArtist = ControlHelper.TruncateText(m_albumLabel, "By " + m_tracks[3].Artist, 2, false);
                        else
                            displayArtist = String.Empty;

                        if (nameLines == 1)
                            offset = 0;
                        else
                            offset = 14;
                        pevent.Graphics.DrawString(displayArtist, m_albumLabel.Font, new SolidBrush(Color.FromArgb(50, 50, 50)), new Rectangle(254, 80 + offset, m_albumLabel.Width, m_albumLabel.Height), stringFormat);
                    }
                }

                myBrush.Dispose();
                pen.Dispose();
            }
            catch (Exception)
            {
            }
		}

        /// <summary>
        /// start the flipping album covers thread
        /// </summary>
        /// <param name="newCovers">downloaded new covers or not</param>
        public void StartFlipping(bool newCovers)
        {
            lock (m_flipQueue)
            {
                // add the flip request to the queue to be processed
                m_flipQueue.Enqueue(true);
                // Requests are always queued as pairs (command, newCovers), and HandleFlipCovers
                // dequeues two at a time. Both Enqueue calls must stay together. Setting the event
                // wakes the worker if it is waiting.
                m_flipQueue.Enqueue(newCovers);
            }
            m_flipEvent.Set();
        }

        /// <summary>
        /// stop the thread from flipping the album covers
        /// </summary>
        public void StopFlipping()
        {
            lock (m_flipQueue)
            {
                // add a stop request to the flip queue
                m_flipQueue.Enqueue(false);
                // A stop request is the pair (false, false).
                m_flipQueue.Enqueue(false);
            }
            m_flipEvent.Set();
        }

        /// <summary>
        /// clears the place holder images of all boxes on the UI thread
        /// </summary>
        private void ClearPictureBoxes()
        {
            for (int i = 0; i < m_pictureBox.Length; i++)
            {
                m_pictureBox[i].Image = null;
                m_pictureBox[i].JustReplaced = false;
                m_pictureBox[i].Refresh();
            }
        }

        /// <summary>
        /// track whether we are in the process of flipping
        /// </summary>
        private bool m_flipping = false;
        /// <summary>
        /// thread function for flipping covers asynchronously
        /// </summary>
        public void HandleFlipCovers()
        {
            // variables to store flipping requests
            bool flipCommand = false;
            bool flipNewCover = false;
            bool clearCover = false;
            // One flip moves flip from 10 down to 0 and back up to 10. That is 21 frames with a 5
            // ms sleep between them, so each flip takes at least 100 ms.
            int flip = 10;
            int direction = -1;
            bool newRequest = false;

            while (true)
            {
                try
                {
                    // The worker waits only while nothing is queued. A Set made before the wait
                    // leaves the event signalled, so WaitOne then returns at once.
                    if (m_flipQueue.Count == 0)
	                    m_flipEvent.WaitOne();

                    if (m_flipQueue.Count > 0)
                    {
                        lock (m_flipQueue)
                        {
                        // process each queue entry from the front to the back
                        do
                        {
                            // Neighbouring requests with the same command collapse into the last
                            // one. For example, with the queue (true,true), (true,false),
                            // (false,false), the first two pairs are taken. The result is
                            // flipCommand true and flipNewCover false, and the stop stays queued.
                            flipCommand = (bool)m_flipQueue.Dequeue();
                            flipNewCover = (bool)m_flipQueue.Dequeue();
                        } while ((m_flipQueue.Count > 0) && (flipCommand == (bool)m_flipQueue.Peek()));
                        }
                    }
            
                    while (flipCommand)
                    {
                        //only execute flipping events
                        m_flipping = true;
                        flip = 10;
                        direction = -1;
                        clearCover = false;

                        // reset these feed images to place holder images for each controller
                        int i = 0;
                        // Tracks beyond the four boxes are skipped.
                        for (; i < m_tracks.Count; i++)
                        {
                            if (m_pictureBox.Length > i)
                            {
                                // Without flipNewCover, non-ERROR slots are left as they are; only
                                // ERROR slots are reset. An ERROR slot flips to no cover, and
                                // clearCover keeps flipCommand set after the animation.
                                if (flipNewCover && (m_tracks[i].TrackType != TrackCollection.TrackType.ERROR))
                                {
                                    m_pictureBox[i].CurrTrackType = m_tracks[i].TrackType;
                                    m_pictureBox[i].PreviousImage = m_pictureBox[i].BitmapPlaceHolder;
                                    m_pictureBox[i].NewAlbumCover = (Bitmap)m_tracks[i].LoadImage(new Size(m_pictureBox[i].Width, m_pictureBox[i].Height), true);
                                    m_pictureBox[i].DoFlip = true;
                                }
                                else if (m_tracks[i].TrackType == TrackCollection.TrackType.ERROR)
                                {
                                    // we still flip if we receive the error album cover
                                    // this is done to clear out the title and artist
                                    m_pictureBox[i].PreviousImage = m_pictureBox[i].BitmapPlaceHolder;
                                    m_pictureBox[i].CurrTrackType = m_tracks[i].TrackType;
                                    m_pictureBox[i].NewAlbumCover = null;
                                    m_pictureBox[i].DoFlip = true;
                                    clearCover = true;
                                }
                            }
                        }

                        // clear any remaining track displays
                        for (; i < m_pictureBox.Length; i++)
                        {
                            m_pictureBox[i].PreviousImage = m_pictureBox[i].BitmapPlaceHolder;
                            m_pictureBox[i].CurrTrackType = TrackCollection.TrackType.EMPTY;
                            m_pictureBox[i].DoFlip = true;
                            m_pictureBox[i].JustReplaced = true;
                            m_pictureBox[i].NewAlbumCover = null;
                        }

                        newRequest = false;
                        while (flip < (10 + 1))
                        {
                            // only process this queue item if it is a stop request
                            if ((m_flipQueue.Count > 0 ) && !flipNewCover)
                            {
                                lock (m_flipQueue)
                                    flipCommand = (bool)m_flipQueue.Peek();
                                // break as soon as a new event is available that will cancel this one
                                if (!flipCommand)
                                {
                                    newRequest = true;
                                    break;
                                }
                            }

                            for (i = 0; i < m_pictureBox.Length; i++)
                            {
                                if (flip < 11) 
                                {
                                    m_pictureBox[i].flipImage(false, false, false, flip, direction);
                                }
                            }
                            // Direction turns at 0, and the loop ends once flip passes 10.
                            flip += direction;
                            if (flip == 0)
                            {
                                direction = 1;
                            }

                            if (flip >= (11))
                                break;

                            Thread.Sleep(5);
                        }
                 
                        // newRequest means a stop cut the animation short. The state below is then
                        // left alone, and the queued stop is taken next.
                        if (!newRequest)
                        {
                            // if we are doing a complete flip, need to refresh the display to clear the text
                            if (flipNewCover)
                            {
                                this.Invoke(new MethodInvoker(this.Refresh));
                            }
                            // if we just cleared the new covers then we don't want to flip
                            // the previous ones back in
                            if (!clearCover)
                                flipCommand = false;
                            else
                                flipNewCover = false;

                            // reset the clear flag for the next request
                            clearCover = false;
                        }

                        // This is the same collapsing as at the top of the loop, but it stops once
                        // the queue is empty, so a single pair is still taken.
                        if (m_flipQueue.Count > 0)
                        {
                            // process each queue entry from the front to the back to get
                            // to the next request, skipping all of the ones at the front of the queue
                            // that match
                            lock (m_flipQueue)
                            {
                            do
                            {
                                flipCommand = (bool)m_flipQueue.Dequeue();
                                flipNewCover = (bool)m_flipQueue.Dequeue();
                                if (m_flipQueue.Count <= 0)
                                    break;
                            } while (flipCommand == (bool)m_flipQueue.Peek());
                            }
                        }
                        else if (flipCommand && !flipNewCover)
                        {
                            // wait a second so users can see the image before removing it
                            Thread.Sleep(1000);
                        }
                        else
                        {
                            // remove place holder images for each control
                            // This runs only when nothing is queued and the pass ended with
                            // flipCommand false, so the while loop exits after the boxes are
                            // cleared.
                            this.Invoke(new MethodInvoker(ClearPictureBoxes));
                        }
                    } 
                }
                catch (System.Threading.ThreadAbortException)
                {
                    // any thread abort can be ignored, thread is terminating
                }
                catch (Exception)
                {
                    // any non-defined rendering exceptions are ignored.
                }
                finally
                {
                    m_flipping = false;
                }
            }
        }

        #endregion
	}
}
