// The start: plays the phone's part for the app and its background agent, no more. It copies a
// folder of album folders into the app's isolated storage (what syncing leaves there), makes the
// phone's shared folder, builds the library, hands the first track to the background agent as
// MainPage's ps_Deactivated does, and presses the system's controls.
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Threading;
using Microsoft.Phone.BackgroundAudio;
using WPPlayer;
using WPPlayerAudioPlaybackAgent;

class Program
{
    static int Main(string[] args)
    {
        // Exactly one argument naming an existing directory is accepted; anything else prints the
        // usage line and exits with code 2.
        if (args.Length != 1 || !Directory.Exists(args[0]))
        {
            Console.WriteLine("usage: PhoneHost <folder of album folders>");
            return 2;
        }

        // The old store is removed first so that files left by an earlier run do not join the
        // library; the next GetUserStoreForApplication call then opens an empty store.
        using (var old = IsolatedStorageFile.GetUserStoreForApplication())
            old.Remove();
        using (var store = IsolatedStorageFile.GetUserStoreForApplication())
        {
            store.CreateDirectory("shared");
            // Only one level is copied: each subfolder becomes a top-level store folder of the
            // same name, and files lying directly in the argument folder, or deeper than one
            // level, are skipped.
            foreach (string album in Directory.GetDirectories(args[0]))
            {
                store.CreateDirectory(Path.GetFileName(album));
                foreach (string file in Directory.GetFiles(album))
                {
                    // Store paths are built with a forward slash, for example "Album/a.mp3".
                    using (var target = store.CreateFile(Path.GetFileName(album) + "/" + Path.GetFileName(file)))
                    using (var source = File.OpenRead(file))
                        source.CopyTo(target);
                }
            }
        }

        var library = new LocalMediaLibrary();
        var ready = new ManualResetEventSlim();
        // The handler is attached before Init so that a Ready raised during Init itself still sets
        // the event; Wait has no timeout.
        library.Loading += (s, e) =>
        {
            Console.WriteLine("library: " + e.State);
            if (e.State == LoadingLibraryStates.Ready)
                ready.Set();
        };
        library.Init();
        ready.Wait();

        Console.WriteLine("playlist:");
        foreach (PlaylistTrack t in library.Playlist.Tracks)
            Console.WriteLine("  {0} | {1} | {2} | cover {3} | {4}", t.Album, t.Title, t.Artist, t.AlbumArt ?? "-",
                t.FromCue ? "cue " + t.Index + "-" + t.EndIndex + " ms" : t.Source);
        // An empty library exits with code 1, since there is no first track to hand over.
        if (library.Playlist.Tracks.Count == 0)
            return 1;

        BackgroundAudioPlayer player = BackgroundAudioPlayer.Instance;
        player.Agent = new AudioPlayer();
        // The tag is set between BeginEdit and EndEdit, as the phone requires, and gives "0", the
        // index the track was taken from.
        AudioTrack track = library.Playlist.Tracks[0].ToAudioTrack();
        track.BeginEdit();
        track.Tag = "0";
        track.EndEdit();
        // With an agent set, setting Track raises TrackReady at the agent, and each later press
        // reaches it as a user action rather than acting on the player directly.
        player.Track = track;
        player.Play();
        Show("handed over");
        // The player keeps no playlist, so what SkipNext and SkipPrevious change is decided by the
        // agent alone.
        player.SkipNext();
        Show("SkipNext");
        player.SkipPrevious();
        Show("SkipPrevious");
        player.Pause();
        Show("Pause");
        player.Play();
        Show("Play");
        player.Stop();
        return 0;
    }

    static void Show(string press)
    {
        // The 300 ms sleep lets the clock run, so the printed position moves; for example, 0.3 s
        // prints as 00:00.3.
        Thread.Sleep(300);
        BackgroundAudioPlayer player = BackgroundAudioPlayer.Instance;
        Console.WriteLine("{0,-12} -> {1} - {2}, {3} at {4:mm\\:ss\\.f}", press, player.Track.Album, player.Track.Title, player.PlayerState, player.Position);
    }
}
