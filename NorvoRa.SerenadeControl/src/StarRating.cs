/*
 * Draws a 120 by 27 pixel rating strip. The strip has a "no like" spot at the left, five star
 * boxes and a caption image underneath, all in transparent picture boxes over a white background.
 * The constructor lays out the boxes and loads the embedded PNG bitmaps. UpdateRating then picks
 * each box's bitmap from the shared ratingType and rating fields. Clicking the spot or a star
 * stores a personal rating of 0 to 5, redraws and raises OnRatingChanged, while setting Rating
 * from code redraws without raising it. DoResize divides the layout and bitmaps by a ratio and
 * redraws.
 */
using System.Drawing;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace NorvoRa.SerenadeControl
{
	/// <summary>
	/// This class is a user control used to display the star rating system
	/// </summary>
	public class StarRating : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Personal is 0, so User is the same value; None (-1) lights no stars and shows the
		/// rateTheSong caption.
		/// </summary>
		public enum RatingTypes { None = -1, Personal = 0, Trusted = 1, Community = 2, User = Personal }

		#region Members
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Stays None until a caller sets RatingType or the user clicks the spot or a star.
		/// </summary>
		private RatingTypes ratingType = (RatingTypes)RatingTypes.None;
		/// <summary>
		/// Bitmaps at the current scale: white is the unlit star, espot and revspot the grey and
		/// red no-like spot, and personal, trusted and community the lit star for each rating type.
		/// </summary>
		private System.Drawing.Bitmap white, espot, revspot, personal, trusted, community, noLike;
		/// <summary>
		/// Caption bitmaps shown in textPictureBox, chosen from the rating type and the sign of
		/// rating.
		/// </summary>
		private System.Drawing.Bitmap yourRating, averageRating, rateTheSong, noRating;
		private TransparentPictureBox noLikePictureBox;
		private TransparentPictureBox[] starPictureBoxes;
		private TransparentPictureBox textPictureBox;
		/// <summary>
		/// Number of lit stars, 0 to 5; with the Personal type, 0 also turns the no-like spot red.
		/// </summary>
		private int rating = 0;
		#endregion Members

		/// <summary>
		/// The boxes show no image until the first UpdateRating, which the constructor does not
		/// call; the first Rating assignment or DoResize draws them.
		/// </summary>
		public StarRating()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			InitializeStars();
			LoadBitmaps(1.0f);
		}
		
		/// <summary>
		/// Raised only from user clicks, after the redraw, with the new rating; assigning Rating
		/// never raises it.
		/// </summary>
		public event starRatingChanged OnRatingChanged;

		#region Properties
		public RatingTypes RatingType
		{
			get { return ratingType; }
			// Stores the type without redrawing; set RatingType before Rating, since only the
			// Rating setter calls UpdateRating.
			set { ratingType = value; }
		}

		public int Rating
		{
			get { return rating; }
			set { rating = value; UpdateRating(false); }
		}
		#endregion Properties

		#region InitStars
		/// <summary>
		/// Creates the spot, the caption box and five star boxes at their design-size positions,
		/// which DoResize later rescales. Each star box gets its own click handler, so the handler
		/// alone knows which star was hit.
		/// </summary>
		private void InitializeStars()
		{
			// Add the no like picture box
			this.noLikePictureBox = new TransparentPictureBox();
			this.noLikePictureBox.Location = new System.Drawing.Point(13, 3);
			this.noLikePictureBox.Size = new System.Drawing.Size(13, 13);
			this.noLikePictureBox.Cursor = Cursors.Hand;
			this.Controls.Add(this.noLikePictureBox);

			// Add the picture box to display the text
			this.textPictureBox = new TransparentPictureBox();
			this.textPictureBox.Location = new System.Drawing.Point(2, 18);
			this.textPictureBox.Size = new System.Drawing.Size(120, 9);
			this.Controls.Add(this.textPictureBox);
		
			// Add the five star picture boxes
			this.starPictureBoxes = new TransparentPictureBox[5] 
				{new TransparentPictureBox(), new TransparentPictureBox(), new TransparentPictureBox(), new TransparentPictureBox(), new TransparentPictureBox()};
			int localCount;
			for (localCount = 0; localCount < 5; localCount++)
			{
				// Create the star picture box
				this.starPictureBoxes[localCount].Size = new System.Drawing.Size(15, 14); 
				this.starPictureBoxes[localCount].Cursor = Cursors.Hand;
				this.Controls.Add(this.starPictureBoxes[localCount]);
			}
			// Stars sit 16 to 17 pixels apart starting at x 28, right of the spot at x 13.
			this.starPictureBoxes[0].Location = new System.Drawing.Point(28, 2);
			this.starPictureBoxes[1].Location = new System.Drawing.Point(45, 2); 
			this.starPictureBoxes[2].Location = new System.Drawing.Point(61, 2); 
			this.starPictureBoxes[3].Location = new System.Drawing.Point(77, 2); 
			this.starPictureBoxes[4].Location = new System.Drawing.Point(93, 2);

			// Register Click Events
			this.noLikePictureBox.OnMouseClick += new transPicBoxEventHandler(noLikePictureBox_Click);
			// The star at index i is wired to a handler that sets rating i + 1.
			this.starPictureBoxes[0].OnMouseClick += new transPicBoxEventHandler(starPictureBoxes_Click);
			this.starPictureBoxes[1].OnMouseClick += new transPicBoxEventHandler(starPictureBoxes_Click1);
			this.starPictureBoxes[2].OnMouseClick += new transPicBoxEventHandler(starPictureBoxes_Click2);
			this.starPictureBoxes[3].OnMouseClick += new transPicBoxEventHandler(starPictureBoxes_Click3);
			this.starPictureBoxes[4].OnMouseClick += new transPicBoxEventHandler(starPictureBoxes_Click4);
		}
		#endregion InitStars

		#region LoadBitmaps
		/// <summary>
		/// Reads each PNG from the assembly's embedded resources and replaces it with a copy whose
		/// width and height are divided by ratio, truncated to whole pixels. For example, ratio 2.0
		/// turns a 15 by 14 star into 7 by 7, and ratio 1.0 keeps the size. Resource names must
		/// match exactly, because GetManifestResourceStream returns null for an unknown name and
		/// building the Bitmap then throws.
		/// </summary>
		private void LoadBitmaps(float ratio)
		{
			// Set the background color of the control first
			this.BackColor = Color.White;

			// Create the Bitmap images
			string graphic = "SerenadeControl.Resources.no_rating_words.png";
			
			Stream myStream = this.GetType().Assembly.GetManifestResourceStream(graphic);
			this.noRating = new Bitmap(myStream);
			// Scales from the loaded image's own size; every bitmap below repeats this
			// load-then-rescale pattern.
			noRating= new Bitmap(noRating,new Size((int)(noRating.Width/ratio),(int)(noRating.Height/ratio)));

			graphic = "SerenadeControl.Resources.your_song_rating.png";
			myStream = this.GetType().Assembly.GetManifestResourceStream(graphic);
			this.yourRating = new Bitmap(myStream);
			yourRating= new Bitmap(yourRating,new Size((int)(yourRating.Width/ratio),(int)(yourRating.Height/ratio)));

			graphic = "SerenadeControl.Resources.average_song_rating.png";
			myStream = this.GetType().Assembly.GetManifestResourceStream(graphic);
			this.averageRating = new Bitmap(myStream);
			averageRating= new Bitmap(averageRating,new Size((int)(averageRating.Width/ratio),(int)(averageRating.Height/ratio)));

			graphic = "SerenadeControl.Resources.rate_this_song.png";
			myStream = this.GetType().Assembly.GetManifestResourceStream(graphic);
			this.rateTheSong = new Bitmap(myStream);
			rateTheSong= new Bitmap(rateTheSong,new Size((int)(rateTheSong.Width/ratio),(int)(rateTheSong.Height/ratio)));

			graphic = "SerenadeControl.Resources.red_nolike.png";
			myStream = this.GetType().Assembly.GetManifestResourceStream(graphic);
			this.revspot = new Bitmap(myStream);
			revspot= new Bitmap(revspot,new Size((int)(revspot.Width/ratio),(int)(revspot.Height/ratio)));

			graphic = "SerenadeControl.Resources.grey_nolike.png";
			myStream = this.GetType().Assembly.GetManifestResourceStream(graphic);
			this.espot = new Bitmap(myStream);
			espot= new Bitmap(espot,new Size((int)(espot.Width/ratio),(int)(espot.Height/ratio)));

			graphic = "SerenadeControl.Resources.white_star.png";
			myStream = this.GetType().Assembly.GetManifestResourceStream(graphic);
			this.white = new Bitmap(myStream);
			white= new Bitmap(white,new Size((int)(white.Width/ratio),(int)(white.Height/ratio)));

			graphic = "SerenadeControl.Resources.personal_star.png";
			myStream = this.GetType().Assembly.GetManifestResourceStream(graphic);
			this.personal = new Bitmap(myStream);
			personal= new Bitmap(personal,new Size((int)(personal.Width/ratio),(int)(personal.Height/ratio)));

			graphic = "SerenadeControl.Resources.trusted_star.png";
			myStream = this.GetType().Assembly.GetManifestResourceStream(graphic);
			this.trusted = new Bitmap(myStream);
			trusted= new Bitmap(trusted,new Size((int)(trusted.Width/ratio),(int)(trusted.Height/ratio)));

			graphic = "SerenadeControl.Resources.community_star.png";
			myStream = this.GetType().Assembly.GetManifestResourceStream(graphic);
			this.community = new Bitmap(myStream);
			community= new Bitmap(community,new Size((int)(community.Width/ratio),(int)(community.Height/ratio)));
		}
		#endregion LoadBitmaps

		#region Events
		#region Click Events
		/// <summary>
		/// Records a personal rating of 0, which UpdateRating draws as the red spot with all stars
		/// white.
		/// </summary>
		private void noLikePictureBox_Click()
		{
			ratingType = RatingTypes.Personal;
			rating = (int)0; // no like
			UpdateRating(true);
		}
		/// <summary>
		/// Each star handler forces the Personal type, so a click replaces any trusted or community
		/// rating on display.
		/// </summary>
		private void starPictureBoxes_Click()
		{
			ratingType = RatingTypes.Personal;
			rating = (int)1; // Star 1
			UpdateRating(true);
		}
		private void starPictureBoxes_Click1()
		{
			ratingType = RatingTypes.Personal;
			rating = (int)2; // Star 2
			UpdateRating(true);
		}
		private void starPictureBoxes_Click2()
		{
			ratingType = RatingTypes.Personal;
			rating = (int)3; // Star 3
			UpdateRating(true);
		}
		private void starPictureBoxes_Click3()
		{
			ratingType = RatingTypes.Personal;
			rating = (int)4; // Star 4
			UpdateRating(true);
		}
		private void starPictureBoxes_Click4()
		{
			ratingType = RatingTypes.Personal;
			rating = (int)5; // Star 5
			UpdateRating(true);
		}
		#endregion Click Events
		
		#endregion Events

		#region UpdateRating
		/// <summary>
		/// Redraws every box from ratingType and rating in four steps: the spot, then the lit
		/// stars, then the caption, then white for the rest. For Personal with rating 3, the spot
		/// is grey, stars 0 to 2 use personal, stars 3 and 4 use white, and the caption is
		/// yourRating. Trusted shows the rateTheSong caption. None lights no stars. userClicked
		/// decides whether OnRatingChanged fires.
		/// </summary>
		private void UpdateRating(bool userClicked)
		{
			int starsLit = 0;
			int count;
			// Red only for an explicit personal zero; a community or trusted zero keeps the grey
			// spot.
			if ((rating == 0)&&(ratingType == RatingTypes.Personal))
			{
				this.noLikePictureBox.Image = this.revspot;
			}
			else
			{
				this.noLikePictureBox.Image = this.espot;
			}

			// Light up the number of stars
			if (ratingType == RatingTypes.Community)
			{
				// A rating above 5 runs past the five boxes and throws; a negative rating skips
				// the loop, leaving count and starsLit at 0.
				for(count = 0; count < rating; count++)
				{
					this.starPictureBoxes[count].Image = this.community;
				}
				starsLit = (int)(count);
			}
			else if (ratingType == RatingTypes.Trusted)
			{
				for(count = 0; count < rating; count++)
				{
					this.starPictureBoxes[count].Image = this.trusted;
				}
				starsLit = (int)(count);
			}
			else if (ratingType == RatingTypes.Personal)
			{
				for(count = 0; count < rating; count++)
				{
					this.starPictureBoxes[count].Image = this.personal;
				}
				starsLit = (int)(count);
			}

			// Load the text
			if ((ratingType == RatingTypes.Personal)&&(rating >= 0))
			{
				this.textPictureBox.Image = this.yourRating;
			}
			else if ((ratingType == RatingTypes.Community)&&(rating >= 0))
			{
				this.textPictureBox.Image = this.averageRating;
			}
			else
			{
				this.textPictureBox.Image = this.rateTheSong;
			}
			
			// Darken the remaining stars
			for(count = starsLit; count < 5; count++)
			{
				this.starPictureBoxes[count].Image = this.white;
			}
			// Programmatic updates pass false, so setting Rating or calling DoResize never raises
			// the event.
			if (userClicked == true && OnRatingChanged != null)
			{
				OnRatingChanged((int)(rating));
			}
		}
		#endregion UpdateRating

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
			base.Dispose( disposing );
		}
		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			// 
			// StarRating
			// 
			this.Name = "StarRating";
			this.Size = new System.Drawing.Size(120, 27);
		}
		#endregion
		#region DoResize
		// Call this to resize the buttons
		public void DoResize(float ratio)
		{
			// Divides the design coordinates by ratio, so ratio 2.0 gives a 60 by 13 control with
			// star 0 at x 14. The stars' y of 2, the caption's x of 2 and the 15 by 14 star box
			// size stay unscaled. Bitmaps are reloaded from the resources rather than from the
			// current scaled copies, so repeated calls do not compound. The final redraw assigns
			// the new bitmaps without raising OnRatingChanged.
			this.Size = new System.Drawing.Size((int)(120.0f/ratio),(int)(27.0f/ratio));
			this.textPictureBox.Location = new System.Drawing.Point(2, (int)(18.0f/ratio));
			this.textPictureBox.Size = new System.Drawing.Size((int)(120.0f/ratio), (int)(9.0f/ratio));
			
			this.starPictureBoxes[0].Location = new System.Drawing.Point((int)(28.0f/ratio), 2);
			this.starPictureBoxes[1].Location = new System.Drawing.Point((int)(45.0f/ratio), 2); 
			this.starPictureBoxes[2].Location = new System.Drawing.Point((int)(61.0f/ratio), 2); 
			this.starPictureBoxes[3].Location = new System.Drawing.Point((int)(77.0f/ratio), 2); 
			this.starPictureBoxes[4].Location = new System.Drawing.Point((int)(93.0f/ratio), 2); 
			this.noLikePictureBox.Location = new System.Drawing.Point((int)(13.0f/ratio), (int)(3.0f/ratio));
			this.noLikePictureBox.Size = new System.Drawing.Size((int)(13.0f/ratio),(int)(13.0f/ratio));
			this.LoadBitmaps(ratio);
			this.UpdateRating(false);
		}
		#endregion
	}
}
