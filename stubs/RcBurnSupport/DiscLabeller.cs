// Stand-in for the disc-label program's support classes (Valletra.RCPlugin.RcLabellerSupport): a
// plain replacement that collects what the page hands it and shows the label it would print.
using System.Collections.Generic;
using System.Text;
using System.Windows;
using Valletra.RCPlugin.RcBurnSupport;

namespace Valletra.RCPlugin.RcLabellerSupport
{
    public class Track
    {
        public string Title;
        public string Artist;
        /// <summary>Seconds.</summary>
        public long Duration;
    }

    public class DiscLabeller
    {
        private readonly List<Track> _tracks = new List<Track>();
        public string DiscTitle = string.Empty;
        public string Artist = string.Empty;
        public string Description = string.Empty;
        /// <summary>Seconds.</summary>
        public long DiscDuration;
        /// <summary>KB.</summary>
        public long DiscSize;

        /// <summary>The stand-in is the label program, so it is always there.</summary>
        public bool IsInstalled
        {
            get { return true; }
        }

        public void AddTrack(string title, string artist, long duration)
        {
            Track track = new Track();
            track.Title = title;
            track.Artist = artist;
            track.Duration = duration;
            _tracks.Add(track);
        }

        /// <summary>An audio disc's label: title, artist, length and the track list.</summary>
        public void RunAudio()
        {
            StringBuilder label = new StringBuilder();
            label.AppendFormat("{0}\n{1}\n{2}\n", DiscTitle, Artist, Minutes(DiscDuration));
            for (int i = 0; i < _tracks.Count; i++)
            {
                label.AppendFormat("\n{0}. {1} - {2} ({3})", i + 1, _tracks[i].Title, _tracks[i].Artist, Minutes(_tracks[i].Duration));
            }
            Show(label.ToString());
        }

        /// <summary>A data disc's label: title, and the size and description when they are given.</summary>
        public void RunData()
        {
            StringBuilder label = new StringBuilder(DiscTitle);
            if (DiscSize > 0)
            {
                label.AppendFormat("\n{0}\n{1}", DiscTaskHelper.FormatKB(DiscSize), Description);
            }
            Show(label.ToString());
        }

        private static string Minutes(long seconds)
        {
            return string.Format("{0}:{1:D2}", seconds / 60, seconds % 60);
        }

        /// <summary>Shows the label, then starts the next one empty.</summary>
        private void Show(string label)
        {
            MessageBox.Show(label, "Disc Label");
            _tracks.Clear();
            DiscTitle = Artist = Description = string.Empty;
            DiscDuration = DiscSize = 0;
        }
    }
}
