/*
 * Runs a phone music player page over a local media library. On the first Loaded the library is
 * loaded, and once it is ready its tracks are grouped by album into the list and a
 * LocalMediaPlayer is built around the page's media element. ps_Launching restores playback from
 * either a history launch or a track left by the background audio player, and it waits until both
 * the library and the player exist. On deactivation or closing, a playing track is handed to
 * BackgroundAudioPlayer with its position, or the local state is saved to App.SaveMediaState. A
 * worker thread keeps a PC client connected and shows a sync screen on connect, while a 300 ms
 * timer and touch events keep the progress slider and seeking in step.
 */
namespace WPPlayer
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.IO.IsolatedStorage;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;
    using System.Windows.Navigation;
    using System.Windows.Threading;
    using Microsoft.Devices;
    using Microsoft.Phone.BackgroundAudio;
    using Microsoft.Phone.Controls;
    using Microsoft.Phone.Controls.Primitives;
    using Microsoft.Phone.Shell;
    using PhoneAppClient;
    using WPPlayerAudioPlaybackAgent;

    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Reads the "saveplayerstate" app setting and falls back to true when it was never stored;
        /// the setter writes it back. ps_Deactivated uses it to decide whether a paused or playing
        /// track is kept in App.SaveMediaState.
        /// </summary>
        public bool SavePlayerState
        {
            get
            {
                bool setting;
                if(AppSettings.TryGetSetting<bool>("saveplayerstate", out setting))
                {
                    return setting;
                }

                return true;
            }

            set
            {
                AppSettings.StoreSetting<bool>("saveplayerstate", value);
            }
        }
        /// <summary>
        /// The selector whose group view is open. GroupViewOpened sets it, GroupViewClosing scrolls
        /// it, and _swivelHide_Completed closes its group view and clears it.
        /// </summary>
        private LongListSelector currentSelector;

        /// <summary>
        /// Set on each track change. It is the slider maximum in milliseconds and the base for the
        /// remaining-time text.
        /// </summary>
        private TimeSpan _trackDuration;
        private TimeSpan _trackPosition;
        /// <summary>
        /// Taken from the library when it is Ready and may be cut to 15 tracks in trial mode. The
        /// player receives it by ref, and the search filter reads from it.
        /// </summary>
        private PlaylistXML _playlist;
        private LocalMediaLibrary mediaLib;
        private LocalMediaPlayer wpPlayer;
        private DispatcherTimer _trackInfoUpdateTimer;
        /// <summary>
        /// Becomes true when the library reports Ready or after an unhandled error. The PC
        /// connection loop makes no attempt before then.
        /// </summary>
        private bool LibraryInit;
        private bool searchSet;
        /// <summary>
        /// True once ps_Launching has run with both the library and the player present. While it is
        /// false, the Ready handler calls ps_Launching, so an activation that came too early is
        /// replayed.
        /// </summary>
        private bool Initialize;

        public MainPage()
        {
            this.InitializeComponent();
            // The worker loop never ends. Once a second it connects the PC client, but only after
            // the library is initialised and while no connection is up.
            var soc = new Thread(new ThreadStart(() =>
                {
                    var client = new PCClient();
                    client.Connected += delegate
                            {
                                // The Connected handler does its UI work through the Dispatcher,
                                // since the loop runs on this worker thread. It stops the progress
                                // timer and local playback before the sync screen covers the page.
                                this.Dispatcher.BeginInvoke(
                                    () =>
                                        {
                                            if (this._trackInfoUpdateTimer != null
                                                && this._trackInfoUpdateTimer.IsEnabled)
                                            {
                                                this._trackInfoUpdateTimer.Stop();
                                            }

                                            if (this.wpPlayer != null)
                                            {
                                                this.wpPlayer.MediaPlayer.Source = null;
                                            }

                                            this.SyncScreen.Visibility = Visibility.Visible;
                                        });
                            } ;

                    while(true)
                    {
                        if(this.LibraryInit && !client.isConnected)
                        {
                            client.Connect();
                        }

                        Thread.Sleep(1000);
                    }
                }));
            // open socket for listening PC
            soc.Start();

           

            // Closing is routed to the same handler as Deactivated, so exiting the app also hands
            // off or saves the current track.
            var service = PhoneApplicationService.Current;
            service.Deactivated += this.ps_Deactivated;
            service.Activated += this.ps_Activated;
            service.Closing += this.ps_Deactivated;

            this.Loaded += (o, ar) =>
            {
                // Loaded comes again each time the page is shown; the handlers and the library are
                // set up the first time only.
                if(this.mediaLib != null)
                {
                    return;
                }

                // After an unhandled error, a report is sent when a network is available and the
                // sending screen follows its Handled flag; otherwise a message is shown. Either
                // way the library is marked initialised and the load screen is hidden, so the page
                // and the PC loop carry on.
                App.UnhandledError += (e, n) =>
                {
                    if(NetworkInterface.GetIsNetworkAvailable())
                    {
                        var errRep = new ErrorReport();
                        errRep.ErrorHandler += delegate(object sndr, EventArgs ars)
                            {
                                // The cast assumes the report raises ErrorEventArgs; other args
                                // would throw here.
                                var err = (ErrorEventArgs)ars;
                                if(err.Handled)
                                {
                                    this.Dispatcher.BeginInvoke(() => this.SendingReportScreen.Visibility = Visibility.Collapsed);
                                }
                                else
                                {
                                    this.Dispatcher.BeginInvoke(() => this.SendingReportScreen.Visibility = Visibility.Visible);
                                }
                            };
                        errRep.Report();
                    }
                    else
                    {
                        MessageBox.Show(Lang.ErrorUnhandledException);
                    }

                    this.LibraryInit = true;

                    this.Dispatcher.BeginInvoke(() => this.LoadScreen.Visibility = Visibility.Collapsed);
                };

                // load settings: app version, item visibility
                this.LoadSettings();

                // Only created here. Its interval and Tick handler are set, and it is started, in
                // ps_Launching.
                this._trackInfoUpdateTimer = new DispatcherTimer();

                this.mediaLib = new LocalMediaLibrary();
                // Loading and Update show the load screen with their own message. Ready builds the
                // list and the player. UI changes go through the Dispatcher.
                this.mediaLib.Loading += (s, e) =>
                    {
                        switch(e.State)
                        {
                            case LoadingLibraryStates.Loading:
                                this.Dispatcher.BeginInvoke(
                                    () =>
                                        {
                                            this.LoadScreen.Visibility = Visibility.Visible;
                                            this.loadingText.Text = Lang.LoadMediaLibrary;
                                        });
                                break;
                            case LoadingLibraryStates.Update:
                                this.Dispatcher.BeginInvoke(
                                    () =>
                                        {
                                            this.LoadScreen.Visibility = Visibility.Visible;
                                            this.loadingText.Text = Lang.UpdateMediaLibrary;
                                        });
                                break;
                            case LoadingLibraryStates.Ready:
                                // Set before the UI work is queued, so the PC loop may start
                                // connecting at once.
                                this.LibraryInit = true;

                                this._playlist = this.mediaLib.Playlist;

                                this.Dispatcher.BeginInvoke(
                                    () =>
                                        {
                                            // An empty library locks the page and disables input.
                                            // No player is built, so ps_Launching stays a no-op.
                                            if(this._playlist.Tracks.Count == 0)
                                            {
                                                this.LockScreen.Visibility = Visibility.Visible;
                                                this.LayoutRoot.IsHitTestVisible = false;
                                                return;
                                            }

                                            // In trial mode only the first 15 tracks are kept. For
                                            // example, 40 tracks become GetRange(0, 15), and 9
                                            // tracks become GetRange(0, 9) and stay whole.
                                            if(App.li.IsTrial() || App.isTrial4test)
                                            {
                                                if(this._playlist.Tracks.Count > 0)
                                                {
                                                    this._playlist.Tracks =
                                                        this._playlist.Tracks.GetRange(
                                                            0,
                                                            this._playlist.Tracks.Count > 15 ? 15 : this._playlist.Tracks.Count);
                                                    MessageBox.Show(Lang.TrialMode);
                                                }
                                            }

                                            // LINQ grouping keeps albums in the order their first
                                            // track appears. The query is lazy and is evaluated
                                            // when the list enumerates it.
                                            var groups = from u in this._playlist.Tracks
                                                         group u by u.Album
                                                         into p
                                                         select new PublicGrouping<string, PlaylistTrack>(p);

                                            // The player is given the page's media element and the
                                            // possibly trimmed playlist, both by ref.
                                            this.wpPlayer = new LocalMediaPlayer(ref this.myMediaElement, ref this._playlist);
                                            this.wpPlayer.TrackChange += this.PlayerTrackChangedEventHandler;
                                            this.wpPlayer.MediaPlayer.CurrentStateChanged += (pu, puk) =>
                                                {
                                                    this.SetPlayButtonImage();
                                                };

                                            this.linqAudioTracks.ItemsSource = groups;
                                            this.LoadScreen.Visibility = Visibility.Collapsed;

                                            // Replays a launch or activation that ps_Launching
                                            // skipped because the player did not exist yet.
                                            if(!this.Initialize)
                                            {
                                                this.ps_Launching();
                                            }
                                        });
                                break;
                        }
                    };

                if(Debugger.IsAttached)
                {
                    this.mediaLib.Init(true);
                }
                else
                {
                    this.mediaLib.Init(false);
                }

                // Touch.FrameReported is raised for the whole application. The handler only reacts
                // to a primary touch going up, measured against the slider.
                Touch.FrameReported += this.TouchFrameReportedEventHandler;
            };

            // Reaches into the selector's template: its first visual child is cast to
            // TemplatedListBox and given the track item style. A different template would make
            // this cast throw.
            this.linqAudioTracks.Loaded += (s, e) =>
                        {
                            var element = s as UIElement;
                            TemplatedListBox listbox = (TemplatedListBox)VisualTreeHelper.GetChild(element, 0);
                            listbox.ItemContainerStyle = (Style)Resources["ListBoxTracksItemStyle"];
                        };
        }

        /// <summary>
        /// Shows the app name and version, and hides the error report button when an "error_log"
        /// file exists in isolated storage. It then mirrors the static shuffle, repeat and
        /// background-play settings and SavePlayerState into the controls. Setting IsChecked can
        /// raise the Checked and Unchecked handlers, which write the same value back.
        /// </summary>
        private void LoadSettings()
        {
            // load application version
            var v = App.nameHelper.Version;
            var n = App.nameHelper.Name;
            this.PROGRAMMNAME.Text = Lang.ProgrammName + n ;
            this.SOFTVERSION.Text = string.Format(Lang.SoftwareVersion, v);

            var storage = IsolatedStorageFile.GetUserStoreForApplication();
            if(storage.FileExists(@"error_log"))
            {
                this.bErrorReportBtn.Visibility = Visibility.Collapsed;
            }

            this.SetShuffleText();
            this.SetRepeatText();
            this.BackPlayCheck.IsChecked = LocalMediaPlayer.IsBackgroundPlay;
            this.SaveStateCheck.IsChecked = this.SavePlayerState;
        }

        /// <summary>
        /// Handles three cases. If background play is on and a track is playing, the local element
        /// is muted and the track continues in BackgroundAudioPlayer. If the track is paused, or
        /// playing with background play off, a MediaState is saved when SavePlayerState allows and
        /// cleared otherwise. In any other state, such as stopped or with no track,
        /// App.SaveMediaState is left as it was.
        /// </summary>
        private void ps_Deactivated(object sender, EventArgs args)
        {
            if(LocalMediaPlayer.IsBackgroundPlay
                && this.wpPlayer != null
                && this.wpPlayer.CurrentTrack != null
                && this.wpPlayer.MediaPlayer.CurrentState == MediaElementState.Playing)
            {
                // Muting keeps the local element silent while the background player takes over the
                // same track.
                this.wpPlayer.MediaPlayer.IsMuted = true;
                
                var track = this.wpPlayer.CurrentTrack.ToAudioTrack();
                // AudioTrack properties can only be changed between BeginEdit and EndEdit. The Tag
                // carries the position in milliseconds as text; for example, 1:05.5 becomes
                // "65500".
                track.BeginEdit();
                track.Tag = this.wpPlayer.MediaPlayer.Position.TotalMilliseconds.ToString();
                track.EndEdit();
                
                BackgroundAudioPlayer.Instance.Track = track;
                BackgroundAudioPlayer.Instance.Play();
                // Deactivated and Closing are raised on the UI thread, where the history is written.
                this.AddToHistoryNowPlaying(this, null);
            }
            else if((this.wpPlayer != null
                    && this.wpPlayer.CurrentTrack != null
                    && this.wpPlayer.MediaPlayer.CurrentState == MediaElementState.Paused)
                    || (!LocalMediaPlayer.IsBackgroundPlay
                       && this.wpPlayer != null
                       && this.wpPlayer.CurrentTrack != null
                       && this.wpPlayer.MediaPlayer.CurrentState == MediaElementState.Playing))
            {
                if(this.SavePlayerState)
                {
                    var dp = new MediaState
                                 {
                                     Position = this.wpPlayer.MediaPlayer.Position,
                                     Track = this.wpPlayer.CurrentTrack,
                                     Play = this.wpPlayer.MediaPlayer.CurrentState == MediaElementState.Playing
                                 };
                    App.SaveMediaState = dp;
                }
                else
                {
                    App.SaveMediaState = null;
                }
            }
        }

        /// <summary>
        /// Activation reuses the launch path, so returning to the app restores history or
        /// background state in the same way.
        /// </summary>
        private void ps_Activated(object sender, EventArgs args)
        {
            this.ps_Launching();
        }

        /// <summary>
        /// Does nothing but clear Initialize until the library is ready and the player exists, so
        /// the Ready handler can call it again. A history launch takes precedence over a track
        /// left by the background player. The progress timer is started either way.
        /// </summary>
        private void ps_Launching()
        {
            if(this.mediaLib == null || this.wpPlayer == null)
            {
                this.Initialize = false;
                return;
            }

            this.Initialize = true;

            // The history track must match both the stored title and the source; a null title is
            // compared as "". If no track matches, First throws, the catch swallows it, and
            // nothing is started.
            if(App.fromHistoryFlag)
            {
                // The history track is started once; a later activation keeps what is playing.
                App.fromHistoryFlag = false;
                if(IsolatedStorageFile.GetUserStoreForApplication().FileExists(App.historySource))
                {
                    try
                    {
                        var t = this._playlist.Tracks.Where(u => u.Title == (App.historyTitle ?? "") && u.Source == App.historySource).First();

                        this.wpPlayer.CurrentTrack = null;
                        this.wpPlayer.SetTrack(t, null, true);
                    }
                    catch
                    {
                    }
                }
                else
                {
                    MessageBox.Show(Lang.FileDoesNotExists + ": " + App.historySource);
                }
            }
            else if(App.BackgroundPlayerTrack != null)
            {
                // The background track's URI is unescaped before it is compared with the
                // playlist's plain paths; for example, "My%20Song.mp3" becomes "My Song.mp3". A
                // missing file clears the saved media state instead.
                if(IsolatedStorageFile.GetUserStoreForApplication()
                    .FileExists(Uri.UnescapeDataString(App.BackgroundPlayerTrack.Source.OriginalString)))
                {
                    try
                    {
                        var t = this._playlist.Tracks.Where(u => u.Source == Uri.UnescapeDataString(App.BackgroundPlayerTrack.Source.OriginalString)).First();
                        // A cue track shares its file with other tracks, so the track is picked by
                        // position. Index and EndIndex are a millisecond range that includes the
                        // start and excludes the end. For example, Index 0 and EndIndex 180000
                        // contain a position of 95 s, which is 95000 ms.
                        if(t.FromCue)
                        {
                            t =
                            this._playlist.Tracks.Where(
                                u =>
                                App.BackgroundPlayerPosition >= TimeSpan.FromMilliseconds(Convert.ToDouble(u.Index))
                                && TimeSpan.FromMilliseconds(Convert.ToDouble(u.EndIndex)) > App.BackgroundPlayerPosition
                                && u.Source == Uri.UnescapeDataString(App.BackgroundPlayerTrack.Source.OriginalString)).First();
                        }
                        this.wpPlayer.CurrentTrack = null;
                        this.wpPlayer.SetTrack(t, App.BackgroundPlayerPosition, App.BackgroundPlayerPlay);
                    }
                    catch
                    {
                    }
                }
                else
                {
                    App.SaveMediaState = null;
                }
            }

            // Reached whether or not a track was restored, so the progress display runs from here
            // on.
            this._trackInfoUpdateTimer.Interval = TimeSpan.FromMilliseconds(300);
            this._trackInfoUpdateTimer.Tick += this.UpdateProgressSlider;
            this._trackInfoUpdateTimer.Start();
        }

        /// <summary>
        /// Refreshes the labels, duration and slider for the new track and selects it in the list.
        /// A duration of 3 min 25 s shows as "00:03:25", and the slider maximum becomes 205000.
        /// Tracks without album art get the built-in tile and no-cover images.
        /// </summary>
        private void PlayerTrackChangedEventHandler(object sender, EventArgs e)
        {
            this.TrackName.Text = this.wpPlayer.CurrentTrack.Title;
            this.TrackArtist.Text = this.wpPlayer.CurrentTrack.Artist;
            this.TrackAlbum.Text = this.wpPlayer.CurrentTrack.Album;
            
            this._trackDuration = this.wpPlayer.Duration;
            this.TrackDuration.Text = this._trackDuration.ToString("hh\\:mm\\:ss");

            this.TrackSlider.Value = 0;
            this.TrackSlider.Maximum = this._trackDuration.TotalMilliseconds;

            this.linqAudioTracks.SelectedItem = this.wpPlayer.CurrentTrack;

            if(this.wpPlayer.CurrentTrack.AlbumArt != null)
            {
                this.AlbumCover.ImageSource = this.mediaLib.GetOriginalCover(this.wpPlayer.CurrentTrack);
                this.PlayerBackgroundImage.ImageSource = this.mediaLib.GetOriginalCover(this.wpPlayer.CurrentTrack);
            }
            else
            {
                this.AlbumCover.ImageSource = new BitmapImage(new Uri("/WPPlayer;component/Images/tileback.png", UriKind.Relative));
                this.PlayerBackgroundImage.ImageSource = new BitmapImage(new Uri("/WPPlayer;component/Images/nocover.png", UriKind.Relative));
            }
        }

        /// <summary>
        /// Runs every 300 ms, but only while Playing or Paused. It skips updates while the panorama
        /// is not hit-testable, which marks a slider drag in progress, so the user's drag is not
        /// overwritten. Remaining time is duration minus position; for example, 205 s − 65 s shows
        /// "00:02:20".
        /// </summary>
        private void UpdateProgressSlider(object sender, EventArgs e)
        {
            if(this.wpPlayer != null && this.wpPlayer.MediaPlayer != null)
            {
                if(this.wpPlayer.MediaPlayer.CurrentState == MediaElementState.Playing
                    || this.wpPlayer.MediaPlayer.CurrentState == MediaElementState.Paused)
                {
                    if(this.AudioPlayerPanorama.IsHitTestVisible)
                    {
                        this._trackPosition = this.wpPlayer.Position;
                        this.TrackSlider.Value = this._trackPosition.TotalMilliseconds;

                        this.TrackTime.Text = this._trackPosition.ToString("hh\\:mm\\:ss");
                        this.TrackScore.Text = (this._trackDuration - this._trackPosition).ToString("hh\\:mm\\:ss");
                    }
                }
            }
        }

        /// <summary>
        /// Runs as a BackgroundWorker but only queues its work on the Dispatcher. When called from
        /// the tap handler, the queued work runs after that handler returns, so it reads
        /// CurrentTrack as it stands after SetTrack. Failures while writing the history item are
        /// swallowed.
        /// </summary>
        private void AddToHistory(object sender, DoWorkEventArgs e)
        {
            this.Dispatcher.BeginInvoke(
                () =>
                {
                    if(this.wpPlayer.CurrentTrack != null)
                    {
                        try
                        {
                            var m = new MediaHistoryItem();
                            var s = this.wpPlayer.CurrentTrack.Source;
                            var t = this.wpPlayer.CurrentTrack.Title;

                            m.Source = s;
                            m.Title = t;
                            m.ImageStream = this.mediaLib.GetCompressedWatermarkCover(this.wpPlayer.CurrentTrack);
                            // The context maps the source to the title. A launch from history
                            // reads the first key back as the source and its value as the title in
                            // OnNavigatedTo.
                            m.PlayerContext.Add(s, t);

                            var history = MediaHistory.Instance;
                            history.WriteRecentPlay(m);
                        }
                        catch
                        {
                        }
                    }
                });
        }

        /// <summary>
        /// Called from ps_Deactivated right after the track is given to BackgroundAudioPlayer. It
        /// publishes the local CurrentTrack as the now-playing history item.
        /// </summary>
        private void AddToHistoryNowPlaying(object sender, DoWorkEventArgs e)
        {
            if(BackgroundAudioPlayer.Instance.Track != null)
            {
                var m = new MediaHistoryItem();
                var s = this.wpPlayer.CurrentTrack.Source;
                var t = this.wpPlayer.CurrentTrack.Title;

                m.Source = s;
                m.Title = t;
                m.ImageStream = this.mediaLib.GetCompressedWatermarkCover(this.wpPlayer.CurrentTrack);
                m.PlayerContext.Add(s, t);

                var history = MediaHistory.Instance;
                history.NowPlaying = m;
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Only the first query key is read. It is taken as the source, and its value as the
            // title. Only a new navigation is a launch from history; coming back to the page keeps
            // the same query.
            if(e.NavigationMode == NavigationMode.New && this.NavigationContext.QueryString.Keys.Count > 0)
            {
                App.historySource = this.NavigationContext.QueryString.Keys.ElementAt(0);
                App.historyTitle = this.NavigationContext.QueryString[App.historySource];
                App.fromHistoryFlag = true;
            }
        }

        /// <summary>
        /// Records the tapped track in history through a worker, then starts it from the beginning
        /// (null position) and plays it.
        /// </summary>
        private void linqAudioTracks_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            var t = (PlaylistTrack)this.linqAudioTracks.SelectedItem;

            if(t != null)
            {
                var bw = new BackgroundWorker();
                bw.DoWork += this.AddToHistory;
                bw.RunWorkerAsync();

                this.wpPlayer.SetTrack(t, null, true);
            }
        }

        /// <summary>
        /// A drag is committed when the touch goes up: if a drag is in progress and a track exists,
        /// the player seeks to the slider value in milliseconds. The panorama is re-enabled on
        /// every touch up, which also lets the timer update again.
        /// </summary>
        private void TouchFrameReportedEventHandler(object sender, TouchFrameEventArgs e)
        {
            if(e.GetPrimaryTouchPoint(this.TrackSlider).Action == TouchAction.Up)
            {
                if(!this.AudioPlayerPanorama.IsHitTestVisible && this.wpPlayer.CurrentTrack != null)
                {
                    this.wpPlayer.Seek(TimeSpan.FromMilliseconds(this.TrackSlider.Value), SeekOrigin.Current);
                }

                this.AudioPlayerPanorama.IsHitTestVisible = true;
            }
        }

        /// <summary>
        /// Disabling the panorama stops page swipes during the drag and tells UpdateProgressSlider
        /// and the touch handler that a drag is in progress.
        /// </summary>
        private void TrackSlider_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            this.AudioPlayerPanorama.IsHitTestVisible = false;
        }

        /// <summary>
        /// TrackTime follows the slider both during a drag and on timer updates.
        /// </summary>
        private void TrackSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            this.TrackTime.Text = TimeSpan.FromMilliseconds(this.TrackSlider.Value).ToString("hh\\:mm\\:ss");
        }

        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            if(this.wpPlayer == null)
            {
                return;
            }

            if(this.wpPlayer.MediaPlayer.CurrentState == MediaElementState.Playing)
            {
                this.wpPlayer.Pause();
            }
            else
            {
                this.wpPlayer.Play();
            }
        }

        /// <summary>
        /// Hooked to CurrentStateChanged, so the button shows pause while Playing and play in every
        /// other state.
        /// </summary>
        private void SetPlayButtonImage()
        {
            if(this.wpPlayer.MediaPlayer.CurrentState == MediaElementState.Playing)
            {
                var imgBrush = new ImageBrush();
                imgBrush.ImageSource =
                    new BitmapImage(new Uri("Images/appbar.transport.pause.rest.png", UriKind.RelativeOrAbsolute));
                this.PlayButton.Background = imgBrush;
            }
            else
            {
                var imgBrush = new ImageBrush();
                imgBrush.ImageSource =
                    new BitmapImage(new Uri("Images/appbar.transport.play.rest.png", UriKind.RelativeOrAbsolute));
                this.PlayButton.Background = imgBrush;
            }
        }

        private void SkipNext(object sender, RoutedEventArgs e)
        {
            this.wpPlayer.NextTrack();
        }

        private void SkipPrevious(object sender, RoutedEventArgs e)
        {
            this.wpPlayer.PreviousTrack();
        }

        /// <summary>
        /// Cycles the shared repeat mode Off → Track → Album → Off and refreshes the label.
        /// </summary>
        private void Button_Repeat(object sender, RoutedEventArgs e)
        {
            switch(LocalMediaPlayer.Repeat)
            {
                case LocalMediaPlayer.ReperatVariant.Off:
                    LocalMediaPlayer.Repeat = LocalMediaPlayer.ReperatVariant.Track;
                    break;
                case LocalMediaPlayer.ReperatVariant.Track:
                    LocalMediaPlayer.Repeat = LocalMediaPlayer.ReperatVariant.Album;
                    break;
                case LocalMediaPlayer.ReperatVariant.Album:
                    LocalMediaPlayer.Repeat = LocalMediaPlayer.ReperatVariant.Off;
                    break;
            }

            this.SetRepeatText();
        }

        private void SetRepeatText()
        {
            switch(LocalMediaPlayer.Repeat)
            {
                case LocalMediaPlayer.ReperatVariant.Off:
                    this.repeatText.Text = Lang.RepeatTitle +" " +Lang.IsOFF;
                    break;
                case LocalMediaPlayer.ReperatVariant.Track:
                    this.repeatText.Text = Lang.RepeatTitle +" " + Lang.RepeatTrack;
                    break;
                case LocalMediaPlayer.ReperatVariant.Album:
                    this.repeatText.Text = Lang.RepeatTitle + " " + Lang.RepeatAlbum;
                    break;
            }
        }

        /// <summary>
        /// Flips the shared shuffle flag and refreshes its label.
        /// </summary>
        private void Button_Shuffle(object sender, RoutedEventArgs e)
        {
            if(LocalMediaPlayer.Shuffle)
            {
                LocalMediaPlayer.Shuffle = false;
            }
            else
            {
                LocalMediaPlayer.Shuffle = true;
            }

            this.SetShuffleText();
        }

        private void SetShuffleText()
        {
            if(LocalMediaPlayer.Shuffle)
            {
                this.shuffleText.Text = Lang.ShuffleTitle + " " + Lang.IsON;
            }
            else
            {
                this.shuffleText.Text = Lang.ShuffleTitle + " " + Lang.IsOFF;
            }
        }

        /// <summary>
        /// Turning search off resets the icon and clears searchSet before clearing the text. The
        /// TextChanged that follows then takes the unfiltered branch and restores the full list.
        /// Turning it on swaps the icon, plays the 600 ms storyboard and focuses the box.
        /// </summary>
        private void Button_Search(object sender, RoutedEventArgs e)
        {
            if(this.searchSet)
            {
                var imgBrush = new ImageBrush();
                imgBrush.ImageSource =
                    new BitmapImage(new Uri("Images/appbar.feature.search.rest.png", UriKind.RelativeOrAbsolute));
                this.searchBtn.Background = imgBrush;

                this.searchSet = false;
                this.searchText.Text = "";
            }
            else
            {
                var imgBrush = new ImageBrush();
                imgBrush.ImageSource = new BitmapImage(new Uri("Images/nofilter.png", UriKind.RelativeOrAbsolute));
                this.searchBtn.Background = imgBrush;
                this.searchSet = true;
                this.Storyboard1.Duration = TimeSpan.FromMilliseconds(600);
                this.Storyboard1.Begin();
                this.searchText.Focus();
            }
        }

        /// <summary>
        /// With search on, tracks are kept whose artist or title contains the text, ignoring case,
        /// and they are grouped again by album. An empty text keeps every track. With search off,
        /// the full list is rebuilt and scrolled to the current track.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if(this.searchSet)
            {
                var s = from u in this._playlist.Tracks
                        where (u.Artist.ToLower().Contains(this.searchText.Text.ToLower())
                              || u.Title.ToLower().Contains(this.searchText.Text.ToLower()))
                        group u by u.Album into p
                        select new PublicGrouping<string, PlaylistTrack>(p);

                this.linqAudioTracks.ItemsSource = s;
            }
            else
            {
                var s = from u in this._playlist.Tracks
                        group u by u.Album into p
                        select new PublicGrouping<string, PlaylistTrack>(p);

                this.linqAudioTracks.ItemsSource = s;
                this.linqAudioTracks.SelectedItem = this.wpPlayer.CurrentTrack;
                this.linqAudioTracks.ScrollTo(this.wpPlayer.CurrentTrack);
            }
        }

        /// <summary>
        /// Plays the same storyboard with an 800 ms duration when the box loses focus.
        /// </summary>
        private void searchText_LostFocus(object sender, RoutedEventArgs e)
        {
            this.Storyboard1.Duration = TimeSpan.FromMilliseconds(800);
            this.Storyboard1.Begin();

            // Leaving the box empty turns search off through the same path as the button, unless
            // focus went to the button, whose click turns it off.
            if(this.searchText.Text == "" && FocusManager.GetFocusedElement() != this.searchBtn)
            {
                this.Button_Search(null, null);
            }
        }

        /// <summary>
        /// Enter moves focus to the list. This raises LostFocus on the box, which hides it and
        /// turns search off when the box is empty.
        /// </summary>
        private void searchText_KeyUp(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Enter)
            {
                this.linqAudioTracks.Focus();
            }
        }

        /// <summary>
        /// Swivels the group items in. Each item's Border projection rotates on X from -60 to 0
        /// over 85 ms with a quadratic ease-out. Items without a generated container or a Border
        /// are skipped, and the Border's Projection must be a PlaneProjection.
        /// </summary>
        private void LongListSelector_GroupViewOpened(object sender, GroupViewOpenedEventArgs e)
        {
            this.currentSelector = sender as LongListSelector;
            IEasingFunction easing = new QuadraticEase() { EasingMode = EasingMode.EaseOut };

            var storyboard = new Storyboard();

            ItemsControl itemsControl = e.ItemsControl;
            foreach(object item in itemsControl.Items)
            {
                var itemContainer = itemsControl.ItemContainerGenerator.ContainerFromItem(item) as UIElement;
                if(itemContainer != null)
                {
                    var control = VisualTreeHelper.GetChild(itemContainer, 0) as Border;
                    if(control != null)
                    {
                        var rotationAnimation = new DoubleAnimationUsingKeyFrames();
                        var initialEasingFrame = new EasingDoubleKeyFrame()
                                                     {
                                                         KeyTime = TimeSpan.FromMilliseconds(0),
                                                         Value = -60,
                                                         EasingFunction = easing
                                                     };
                        var finalEasingFrame = new EasingDoubleKeyFrame()
                                                   {
                                                       KeyTime = TimeSpan.FromMilliseconds(85),
                                                       Value = 0,
                                                       EasingFunction = easing
                                                   };
                        rotationAnimation.KeyFrames.Add(initialEasingFrame);
                        rotationAnimation.KeyFrames.Add(finalEasingFrame);
                        Storyboard.SetTargetProperty(rotationAnimation, new PropertyPath(PlaneProjection.RotationXProperty));
                        Storyboard.SetTarget(rotationAnimation, control.Projection);

                        storyboard.Children.Add(rotationAnimation);
                    }
                }
            }

            this.linqAudioTracks.SelectedItem = this.wpPlayer.CurrentTrack;

            storyboard.Begin();
        }

        /// <summary>
        /// Cancels the close so the swivel-out can play first. The picked group is scrolled to,
        /// then each item rotates on X from 0 to 90 over 125 ms. When the storyboard completes, the
        /// selector remembered at open closes its group view.
        /// </summary>
        private void LongListSelector_GroupViewClosing(object sender, GroupViewClosingEventArgs e)
        {
            e.Cancel = true;
            if(e.SelectedGroup != null)
            {
                this.currentSelector.ScrollToGroup(e.SelectedGroup);
            }

            Deployment.Current.Dispatcher.BeginInvoke(
                () =>
                    {
                        IEasingFunction easing = new QuadraticEase() { EasingMode = EasingMode.EaseOut };

                        var storyboard = new Storyboard();

                        ItemsControl itemsControl = e.ItemsControl;
                        foreach(object item in itemsControl.Items)
                        {
                            var itemContainer = itemsControl.ItemContainerGenerator.ContainerFromItem(item) as UIElement;
                            if(itemContainer != null)
                            {
                                var control = VisualTreeHelper.GetChild(itemContainer, 0) as Border;
                                if(control != null)
                                {
                                    var rotationAnimation = new DoubleAnimationUsingKeyFrames();
                                    var initialEasingFrame = new EasingDoubleKeyFrame()
                                        {
                                            KeyTime = TimeSpan.FromMilliseconds(0),
                                            Value = 0,
                                            EasingFunction = easing
                                        };
                                    var finalEasingFrame = new EasingDoubleKeyFrame()
                                        {
                                            KeyTime = TimeSpan.FromMilliseconds(125),
                                            Value = 90,
                                            EasingFunction = easing
                                        };
                                    rotationAnimation.KeyFrames.Add(initialEasingFrame);
                                    rotationAnimation.KeyFrames.Add(finalEasingFrame);
                                    Storyboard.SetTargetProperty(rotationAnimation, new PropertyPath(PlaneProjection.RotationXProperty));
                                    Storyboard.SetTarget(rotationAnimation, control.Projection);

                                    storyboard.Children.Add(rotationAnimation);
                                }
                            }
                        }

                        storyboard.Completed += this._swivelHide_Completed;
                        storyboard.Begin();
                    });
        }

        /// <summary>
        /// The null check makes a second completion, after currentSelector has been cleared, do
        /// nothing.
        /// </summary>
        private void _swivelHide_Completed(object sender, EventArgs e)
        {
            if(this.currentSelector != null)
            {
                this.currentSelector.CloseGroupView();
                this.currentSelector = null;
            }
        }

        /// <summary>
        /// The checkbox handlers write their state to the shared background-play flag and to
        /// SavePlayerState. Each one acts only when IsChecked matches its event.
        /// </summary>
        private void BackPlayCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            var c = (CheckBox)sender;
            if(c.IsChecked == false)
            {
                LocalMediaPlayer.IsBackgroundPlay = false;
            }
        }

        private void BackPlayCheck_Checked(object sender, RoutedEventArgs e)
        {
            var c = (CheckBox)sender;
            if(c.IsChecked == true)
            {
                LocalMediaPlayer.IsBackgroundPlay = true;
            }
        }

        private void SaveStateCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            var c = (CheckBox)sender;
            if(c.IsChecked == false)
            {
                this.SavePlayerState = false;
            }
        }

        private void SaveStateCheck_Checked(object sender, RoutedEventArgs e)
        {
            var c = (CheckBox)sender;
            if(c.IsChecked == true)
            {
                this.SavePlayerState = true;
            }
        }
    }
}
