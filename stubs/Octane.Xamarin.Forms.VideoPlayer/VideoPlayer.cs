// Stand-in for the Octane.Xamarin.Forms.VideoPlayer package (not served on NuGet). Nothing is decoded:
// the player keeps its source and state as a renderer would report them. Setting a source gives
// Initialized (Failed when it is no absolute address), then Playing when AutoPlay; Play() gives Playing,
// Pause() Paused; the platform sets Completed when the video ends. Each change raises PlayerStateChanged.
using System;
using Octane.Xamarin.Forms.VideoPlayer.Constants;
using Octane.Xamarin.Forms.VideoPlayer.Events;
using Xamarin.Forms;

namespace Octane.Xamarin.Forms.VideoPlayer
{
    public class VideoSource
    {
        public string Uri { get; private set; }

        public static VideoSource FromUri(string uri) => new VideoSource { Uri = uri };

        public static implicit operator VideoSource(string uri) => FromUri(uri);
    }

    public class VideoPlayer : View
    {
        VideoSource source;
        PlayerState state;

        public event EventHandler<VideoPlayerStateChangedEventArgs> PlayerStateChanged;
        public event EventHandler<VideoPlayerErrorEventArgs> Failed;

        public bool AutoPlay { get; set; }
        public bool Repeat { get; set; }
        public bool DisplayControls { get; set; } = true;

        public VideoSource Source
        {
            get => source;
            set
            {
                source = value;
                if (!System.Uri.IsWellFormedUriString(value?.Uri, UriKind.Absolute))
                {
                    Failed?.Invoke(this, new VideoPlayerErrorEventArgs());
                    return;
                }
                State = PlayerState.Initialized;
                if (AutoPlay)
                    Play();
            }
        }

        public PlayerState State
        {
            get => state;
            set
            {
                if (state == value)
                    return;
                state = value;
                PlayerStateChanged?.Invoke(this, new VideoPlayerStateChangedEventArgs { CurrentState = value });
            }
        }

        public void Play()
        {
            if (source != null)
                State = PlayerState.Playing;
        }

        public void Pause()
        {
            if (state == PlayerState.Playing)
                State = PlayerState.Paused;
        }
    }
}

namespace Octane.Xamarin.Forms.VideoPlayer.Constants
{
    public enum PlayerState { Idle, Initialized, Playing, Paused, Completed }
}

namespace Octane.Xamarin.Forms.VideoPlayer.Events
{
    public class VideoPlayerStateChangedEventArgs : EventArgs
    {
        public PlayerState CurrentState { get; set; }
    }

    public class VideoPlayerErrorEventArgs : EventArgs
    {
    }
}
