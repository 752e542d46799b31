/*
 * Builds the program's message window in code: a fixed 320 by 150 dialog holding the message
 * label, an OK button that closes it, and a link that opens the web site named in the user's
 * options through the main form.
 */
namespace NorvoRa.Serenade
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// The program's message window: a message, an OK button and a link to the web site.
	/// </summary>
	public class frmMessage : System.Windows.Forms.Form
	{
		public System.Windows.Forms.Label lblMessage;
		public System.Windows.Forms.LinkLabel linkLabel1;
		public System.Windows.Forms.Button button1;
		/// <summary>
		/// Kept for the link, which reaches both the options and openURLResource through the main
		/// form.
		/// </summary>
		private frmMain m_mainForm;

		public frmMessage(frmMain mainForm)
		{
			m_mainForm = mainForm;
			this.Text = "SelteZo";
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.ClientSize = new Size(320, 150);

			lblMessage = new Label();
			lblMessage.Location = new Point(12, 12);
			lblMessage.Size = new Size(296, 90);
			lblMessage.Font = new Font("Arial", 8.25F);

			linkLabel1 = new LinkLabel();
			linkLabel1.Location = new Point(12, 110);
			linkLabel1.Size = new Size(200, 18);
			linkLabel1.Text = "Visit the SelteZo web site";
			linkLabel1.LinkClicked += new LinkLabelLinkClickedEventHandler(linkLabel1_LinkClicked);

			button1 = new Button();
			button1.Location = new Point(233, 112);
			button1.Size = new Size(75, 24);
			button1.Text = "OK";
			// Under ShowDialog this result alone closes the window; the Click handler closes it
			// too, which also covers the modeless Show used for non-modal messages.
			button1.DialogResult = DialogResult.OK;
			button1.Click += new EventHandler(button1_Click);

			this.Controls.Add(lblMessage);
			this.Controls.Add(linkLabel1);
			this.Controls.Add(button1);
			// Enter presses OK.
			this.AcceptButton = button1;
		}

		private void button1_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			m_mainForm.openURLResource("http://" + m_mainForm.playerControl.UserOptions.Website, false);
		}
	}
}
