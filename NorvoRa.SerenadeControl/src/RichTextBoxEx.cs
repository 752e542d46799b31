using System.Windows.Forms;

namespace NorvoRa.SerenadeControl
{
	/// <summary>
	/// The rich text box of the track details (reviews and the artist's bio).
	/// </summary>
	public class RichTextBoxEx : RichTextBox
	{
	}
}
