using System;

namespace WPPlayer.Utils
{
	/// <summary>
	/// One of the possible TOC types the session can be in
	/// </summary>
	public enum DataType : int
	{
		/// <summary>
		/// With no explicit values these are numbered 0 to 7 in declared order, so reordering
		/// changes them.
		/// </summary>
		AUDIO,
		CDG,
		MODE1_2048,
		MODE1_2352,
		MODE2_2336,
		MODE2_2352,
		CDI_2336,
		CDI_2352
	}

	/// <summary>
	/// Available file types
	/// </summary>
	public enum FileType : int
	{
		BINARY,
		MOTOROLA,
		AIFF,
		WAVE,
		MP3
	}

	/// <summary>
	/// Track flags
	/// </summary>
	public enum Flags : int
	{
		/// <summary>
		/// These are sequential numbers, not bit values, so they cannot be combined as a mask.
		/// </summary>
		DCP = 0,  // Digital copy permited
		CH4 = 1,  // Four audio channels
		PRE = 2,  // Pre-emphasis enabled (audio tracks only)
		SCMS = 3, // Serial copy management system (not supported by all recorders)
		DATA = 4, // Data track, recording uses ISRC & INDEX 0 if present
		NONE = 5  // No flags
	}
}
