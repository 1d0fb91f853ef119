/*
 * Pairs a file name with a FileType, built either from a FileType value or from its text name.
 */
using System;
using WPPlayer.Utils;


namespace WPPlayer.Utils
{
    public struct AudioFile
    {

        #region Instance Members

        private string m_Filename;
        private FileType m_Filetype;

        public string Filename
        {
            get { return m_Filename; }
            set { m_Filename = value; }
        }

        public FileType Filetype
        {
            get { return m_Filetype; }
            set { m_Filetype = value; }
        }

        #endregion

        /// <summary>
        ///     Instantiates an AudioFile object.
        /// </summary>
        public AudioFile(string filename, string filetype)
        {
            this.m_Filename = filename;

            // The name is trimmed and upper-cased, so " mp3 " gives MP3. Any name not listed, such
            // as "FLAC", gives BINARY. Trim throws if filetype is null.
            switch (filetype.Trim().ToUpper())
            {
                case "BINARY":
                    this.m_Filetype = FileType.BINARY;
                    break;

                case "MOTOROLA":
                    this.m_Filetype = FileType.MOTOROLA;
                    break;

                case "AIFF":
                    this.m_Filetype = FileType.AIFF;
                    break;

                case "WAVE":
                    this.m_Filetype = FileType.WAVE;
                    break;

                case "MP3":
                    this.m_Filetype = FileType.MP3;
                    break;

                default:
                    this.m_Filetype = FileType.BINARY;
                    break;
            }
        }

        /// <summary>
        /// Takes the FileType as given, with no mapping.
        /// </summary>
        public AudioFile(string filename, FileType filetype)
        {
            this.m_Filename = filename;
            this.m_Filetype = filetype;
        }

    }
}
