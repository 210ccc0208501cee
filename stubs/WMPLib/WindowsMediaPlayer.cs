// Stand-in for Windows Media Player's interop assembly (WMPLib). The real player is a renderer that
// is not here: this one plays no sound. It keeps what it is told (URL, play state, volume) and writes
// one line to standard output for each thing it is asked to do, so a run shows it.
using System;

namespace WMPLib
{
    public interface IWMPControls
    {
        void play();
        void pause();
    }

    public interface IWMPSettings
    {
        int volume { get; set; }
    }

    public interface WindowsMediaPlayer
    {
        string URL { get; set; }
        IWMPControls controls { get; }
        IWMPSettings settings { get; }
    }

    public class WindowsMediaPlayerClass : WindowsMediaPlayer, IWMPControls, IWMPSettings
    {
        private string url = String.Empty;
        private string state = "stopped";
        private int vol = 50;

        public string URL
        {
            get { return url; }
            set { url = value; tell("URL " + value); }
        }

        public IWMPControls controls
        {
            get { return this; }
        }

        public IWMPSettings settings
        {
            get { return this; }
        }

        public void play()
        {
            state = "playing";
            tell("play " + url);
        }

        public void pause()
        {
            state = "paused";
            tell("pause " + url);
        }

        public int volume
        {
            get { return vol; }
            set { vol = value; tell("volume " + value); }
        }

        private void tell(string what)
        {
            Console.WriteLine("WMPLib: " + what + " (" + state + ")");
        }
    }
}
