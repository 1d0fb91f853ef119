using System;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Marketplace;

namespace WPPlayer
{
    public partial class App : Application
    {
        /// <summary>
        /// Parsed from the executing assembly's full name so the crash log can record the app
        /// version.
        /// </summary>
        public static System.Reflection.AssemblyName nameHelper = 
            new System.Reflection.AssemblyName(System.Reflection.Assembly.GetExecutingAssembly().FullName);

        /// <summary>
        /// Snapshot of background audio taken on launch and activation, from the live player if it
        /// has a track, otherwise from SaveMediaState.
        /// </summary>
        public static Microsoft.Phone.BackgroundAudio.AudioTrack BackgroundPlayerTrack;
        public static TimeSpan BackgroundPlayerPosition;
        public static bool BackgroundPlayerPlay;
        public static string historySource;
        public static string historyTitle;
        /// <summary>
        /// Called after an unhandled exception has been logged, with null event args.
        /// </summary>
        public static EventHandler UnhandledError = null;

        public static bool Playing = false;
        public static bool fromHistoryFlag = false;

        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }
        /// <summary>
        /// Stored in app settings under "mediastate". Returns null when nothing is stored. Each
        /// read goes back to AppSettings, so the handlers below may read it up to four times.
        /// </summary>
        public static MediaState SaveMediaState
        {
            get
            {
                MediaState mState;
                if (AppSettings.TryGetSetting<MediaState>("mediastate", out mState))
                {
                    return mState;
                }
                return null;
            }
            set { AppSettings.StoreSetting("mediastate", value); }
        }

        public static bool isTrial4test = false;//debug throuh trial

        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {
            this.UnhandledException += this.Application_UnhandledException;
            this.InitializeComponent();
            this.InitializePhoneApplication();
            PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;

            // A debugger session always runs as non-trial, whatever the field was set to.
            if (Debugger.IsAttached)
            {
                isTrial4test = false;
            }
        }

        /// <summary>
        /// The player's state must be copied before Close, which is called on every path and so
        /// stops background playback. The saved MediaState is used only when the player has no
        /// track.
        /// </summary>
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            if (Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer.Instance != null
                && Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer.Instance.Track != null)
            {
                BackgroundPlayerTrack = Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer.Instance.Track;
                BackgroundPlayerPosition = Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer.Instance.Position;
                BackgroundPlayerPlay = Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer.Instance.PlayerState == Microsoft.Phone.BackgroundAudio.PlayState.Playing;
            }
            else if (SaveMediaState != null)//nothing playing, but saved
            {
                BackgroundPlayerTrack = SaveMediaState.Track.ToAudioTrack();
                BackgroundPlayerPosition = SaveMediaState.Position;
                BackgroundPlayerPlay = SaveMediaState.Play;
            }
            //else, application loosed
            Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer.Instance.Close();
        }

        /// <summary>
        /// Same capture as Application_Launching: live track first, saved state second, then Close.
        /// </summary>
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            if (Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer.Instance != null
                && Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer.Instance.Track != null)
            {
                BackgroundPlayerTrack = Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer.Instance.Track;
                BackgroundPlayerPosition = Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer.Instance.Position;
                BackgroundPlayerPlay = Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer.Instance.PlayerState == Microsoft.Phone.BackgroundAudio.PlayState.Playing;
            }
            else if (SaveMediaState != null)//nothing playing, but saved
            {
                BackgroundPlayerTrack = SaveMediaState.Track.ToAudioTrack();
                BackgroundPlayerPosition = SaveMediaState.Position;
                BackgroundPlayerPlay = SaveMediaState.Play;
            }
            //else, application loosed
            Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer.Instance.Close();
        }

        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
        }

        private void Application_Closing(object sender, ClosingEventArgs e)
        {
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                Debugger.Break();
            }
        }
        /// <summary>
        /// Handled = true keeps the app running. Each entry is appended to "error_log" in isolated
        /// storage. Any failure while logging is swallowed so the handler cannot throw again; the
        /// UnhandledError callback still runs afterwards.
        /// </summary>
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            e.Handled = true;
            try
            {
                using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (StreamWriter writer = new StreamWriter(file.OpenFile("error_log", System.IO.FileMode.Append, System.IO.FileAccess.Write)))
                    {
                        writer.WriteLine("Version SW: {0}\n{1}\n{2}\n{3}\n------------------\n",
                            nameHelper.Version, DateTime.Now.ToString(), e.ExceptionObject.Message, e.ExceptionObject.StackTrace);
                    }
                }
            }
            catch
            {
            }
            if (UnhandledError != null)
                UnhandledError(this, null);
        }

        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            // The constructor calls this; the guard keeps a second call from creating another
            // frame and doubling the handlers.
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new TransitionFrame();
            RootFrame.Navigated += new NavigatedEventHandler(CompleteInitializePhoneApplication);

            // Handle navigation failures
            RootFrame.NavigationFailed += new NavigationFailedEventHandler(RootFrame_NavigationFailed);

            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }


        #endregion



        public static LicenseInformation li = new LicenseInformation();


    }

    /// <summary>
    /// The value persisted by SaveMediaState: track, position and whether it was playing.
    /// </summary>
    public class MediaState
    {
        public TimeSpan Position;
        public WPPlayerAudioPlaybackAgent.PlaylistTrack Track;
        public bool Play;
    }
}
