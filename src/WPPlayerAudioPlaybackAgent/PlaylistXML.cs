/*
 * Reads and writes the playlist as XML in the app's isolated storage, where the playback agent
 * loads it from localplaylist.xml. Load and Save build the same serializer for PlaylistXML, so a
 * file written by Save reads back with Load.
 */
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.IO;
using System.Xml.Serialization;
using System.Windows.Resources;
using Microsoft.Phone.BackgroundAudio;

namespace WPPlayerAudioPlaybackAgent
{
    public class PlaylistXML
    {
        public PlaylistXML()
        {
            Tracks = new List<PlaylistTrack>();
        }

        /// <summary>
        /// Each track is written as a repeated Track element directly under the root, with no
        /// wrapping list element.
        /// </summary>
        [XmlElement(ElementName="Track")]
        public List<PlaylistTrack> Tracks { get; set; }

        public static PlaylistXML Load(string filename)
        {
            PlaylistXML playlist = null;
            using (var isoStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // FileMode.Open throws when the file does not exist; the agent's callers catch
                // that and skip the action.
                using (IsolatedStorageFileStream fileStream = isoStore.OpenFile(filename, FileMode.Open))
                {
                    XmlSerializer xs = new XmlSerializer(typeof(PlaylistXML));
                    playlist = xs.Deserialize(fileStream) as PlaylistXML;
                }
            }
            return playlist;
        }

        public void Save(string filename)
        {
            using (var isoStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isoStore.FileExists(filename))
                {
                    isoStore.DeleteFile(filename);
                }
                using (IsolatedStorageFileStream fileStream = isoStore.CreateFile(filename))
                {
                    XmlSerializer xs = new XmlSerializer(typeof(PlaylistXML));
                    xs.Serialize(fileStream, this);
                }
            }  
        }
    }
}
