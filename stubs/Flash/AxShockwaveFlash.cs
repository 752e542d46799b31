// Stand-in for the Flash player ActiveX control (AxShockwaveFlashObjects.AxShockwaveFlash) that
// plays the song clips: it holds the clip it was given and whether it plays. It renders and plays
// nothing.
using System.Windows.Forms;

namespace AxShockwaveFlashObjects
{
    public class AxShockwaveFlash : Control
    {
        private string movie = string.Empty;
        private bool playing;

        /// <summary>
        /// The clip's address; a new one stops the old clip.
        /// </summary>
        public string Movie
        {
            get { return movie; }
            set
            {
                movie = value ?? string.Empty;
                playing = false;
            }
        }

        public bool Playing
        {
            get { return playing; }
        }

        public void Play()
        {
            playing = movie.Length > 0;
        }

        public void StopPlay()
        {
            playing = false;
        }
    }
}
