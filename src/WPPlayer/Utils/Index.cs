/*
 * Holds a position as a number, minutes, seconds and frames. Each setter clamps its value: number
 * and minutes to 0–99, seconds to 0–59, frames to 0–74.
 */
using System;



namespace WPPlayer.Utils
{
    public struct Index
    {
        #region Instance Members

        private Int32 m_number;
        private Int32 m_minutes;
        private Int32 m_seconds;
        private Int32 m_frames;

        public Int32 Number
        {
            get { return m_number; }
            set {
                // For example, 120 becomes 99 and -5 becomes 0.
                if (value > 99) m_number = 99;
                else if (value < 0) m_number = 0;
                else m_number = value;
            }
        }

        public Int32 Minutes
        {
            get { return m_minutes; }
            set {
                if (value > 99) m_minutes = 99;
                else if (value < 0) m_minutes = 0; 
                else m_minutes = value;
            }
        }

        public Int32 Seconds
        {
            get { return m_seconds; }
            set {
                // For example, 60 or more becomes 59, and -1 becomes 0.
                if (value >= 60) m_seconds = 59;
                else if (value < 0) m_seconds = 0;
                else m_seconds = value;
            }
        }

        public Int32 Frames
        {
            get { return m_frames; }
            set {
                // For example, 80 becomes 74, and -3 becomes 0.
                if (value >= 75) m_frames = 74;
                else if (value < 0) m_frames = 0;
                else m_frames = value;
            }
        }

        #endregion

        /// <summary>
        ///     Instantiates an Index object.
        /// </summary>
        public Index(Int32 number, Int32 minutes, Int32 seconds, Int32 frames)
        {
            // The constructor writes the fields directly and skips the setters, so out-of-range
            // values such as 75 seconds are kept as given.
            this.m_number = number;
            this.m_minutes = minutes;
            this.m_seconds = seconds;
            this.m_frames = frames;
        }

    }
}
