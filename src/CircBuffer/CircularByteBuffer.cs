/*
 * A fixed-size byte ring shared by producer and consumer threads. Its read and write positions
 * only grow, except through Reset or the ReadPosition setter, and they map to array slots by
 * position % Length. Writers block on the _sync monitor until enough room is vacant. Readers never
 * block: they take at most what is Available, then PulseAll so that waiting writers recheck.
 * Available and Vacant are derived from the two positions, so every change to the positions
 * happens under _sync. OutputByteStream wraps the instance as a Stream whose reads and Position go
 * straight to these members.
 */
using System;
using System.IO;
using System.Threading;

namespace CircBuffer
{
    public class CircularByteBuffer
    {
        private byte[] _buffer;
        /// <summary>
        /// _readPos and _writePos count bytes since the last Reset rather than array indexes;
        /// _writePos - _readPos is the number of unread bytes and stays between 0 and Length.
        /// </summary>
        private long _readPos;
        private long _writePos;
        private object _sync;
        private Stream _outputStream;

        public CircularByteBuffer(int capacity)
        {
            _lastReadTimeStamp = DateTime.UtcNow;
            _buffer = new byte[capacity];
            Length = capacity;
            _sync = new object();
            _outputStream = new OutputByteStream(this);
        }

        /// <summary>
        /// Read without taking _sync, so a caller on another thread may see a value that is already
        /// out of date.
        /// </summary>
        public int Available
        {
            get {
                return (int)(_writePos - _readPos);
            }
        }

        public byte[] InternalBuffer {
            get { 
                return _buffer; 
            }
        }

        public DateTime LastReadTimeStamp
        {
            get {
                return _lastReadTimeStamp;
            }
        }

        public int Length
        {
            get;
            private set;
        }

        public System.IO.Stream OutputStream {
            get {
                return _outputStream;
            }
        }

        public long ReadPosition {
            get {
                return _readPos;
            }
            // Clamps the value into the range still held: at most _writePos, at least _writePos -
            // Length + 1, and not below 0. With Length 8 and _writePos 20, setting 5 gives 13 and
            // setting 25 gives 20; moving back re-exposes bytes still in the array.
            set {
                lock (_sync) {
                    if (value > _writePos) {
                        _readPos = _writePos;
                    } else if (value < (_writePos - Length + 1)) {
                        _readPos = _writePos - Length + 1;
                    } else if (value < 0) {
                        _readPos = 0;
                    } else {
                        _readPos = value;
                    }
                }
            }
        }

        public int Vacant {
            get {
                return Length - (int)(_writePos - _readPos);
            }
        }

        public long WritePosition {
            get {
                return _writePos;
            }
        }

        /// <summary>
        /// Wakes writers blocked in Write(byte[], int, int), which then return without writing the
        /// rest.
        /// Only that overload checks the flag. Reset clears it.
        /// </summary>
        public void ForceUnlock() {
            lock (_sync) {
                _forceUnlock = true;
                Monitor.PulseAll(_sync);
            }
        }

        /// <summary>
        /// Returns the next byte as 0 to 255, or -1 when nothing is unread; it does not wait for a
        /// writer. Unlike the block overload, it leaves LastReadTimeStamp unchanged.
        /// </summary>
        public int Read() {
            int byteRead = -1;
            if (Available != 0) {
                lock (_sync) {
                    int readIndex = (int)(_readPos % Length);
                    byteRead = _buffer[readIndex];
                    _readPos++;
                    Monitor.PulseAll(_sync);
                }
            }
            return byteRead;
        }

        public int Read(byte[] buffer) {
            return Read(buffer, 0, buffer.Length);
        }

        private DateTime _lastReadTimeStamp;

        public int Read(byte[] buffer, int offset, int length)
        {
            // Stamped on every call, including calls that return 0.
            _lastReadTimeStamp = DateTime.UtcNow;
            length = Math.Min(length, Available);
            
            if (length != 0) {
                lock (_sync) {
                    int readIndex = (int)(_readPos % Length);
                    // Copies up to the array end first, then wraps to index 0. With Length 8,
                    // _readPos 14 and length 5, index 6 yields 2 bytes, then 3 more from index 0.
                    int readToEnd = Math.Min(length, Length - readIndex);

                    Array.Copy(_buffer, readIndex, buffer, offset, readToEnd);
                    
                    _readPos += readToEnd;
                    
                    if (readToEnd < length) {
                        int remainder = length - readToEnd;
                        Array.Copy(_buffer, 0, buffer, offset + readToEnd, remainder);
                        _readPos += remainder;
                    }
                    // Frees space, so writers waiting in Write recheck Vacant.
                    Monitor.PulseAll(_sync);
                }
                return length;
            }
            return 0;
        }

        private bool _forceUnlock = false;

        /// <summary>
        /// Drops all unread bytes; PulseAll lets blocked writers see a fully vacant buffer.
        /// </summary>
        public void Reset() {
            lock (_sync) {
                _readPos = 0;
                _writePos = 0;
                _forceUnlock = false;
                Monitor.PulseAll(_sync);
            }
        }

        /// <summary>
        /// Only grows; a capacity at or below the current size is ignored. The bytes still held are
        /// copied to the indexes that their positions take in the new length.
        /// </summary>
        public void SetCapacity(int capacity) {
            lock (_sync) {
                if (capacity > _buffer.Length) {
                    byte[] buff = new byte[capacity];
                    // Only the last old-length positions can still be in the array. With old
                    // length 4, capacity 6 and _writePos 10, positions 6 to 9 move to indexes 0 to
                    // 3, so ReadPosition and WritePosition stay valid unchanged.
                    for (long pos = Math.Max(0, _writePos - _buffer.Length); pos < _writePos; pos++) {
                        buff[pos % capacity] = _buffer[pos % _buffer.Length];
                    }
                    _buffer = buff;
                    Length = capacity;
                }
            }
        }

        public void Write(byte value) {
            lock (_sync) {
                // Waits for one free slot; this overload does not check the ForceUnlock flag, so
                // only freed space releases it.
                while (Vacant < 1) {
                    Monitor.Wait(_sync);
                }
                int writeIndex = (int)(_writePos % Length);
                _buffer[writeIndex] = value;
                _writePos++;
            }
        }

        public void Write(byte[] buffer) {
            Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// A block longer than the buffer goes in parts of at most Length. Blocks until the whole
        /// part fits, then copies it in at most two pieces split at the array end.
        /// </summary>
        public void Write(byte[] buffer, int offset, int length) {
            lock (_sync) {
                while (length > 0) {
                    // Capping each part at Length lets a large block go through as several waits,
                    // since Vacant can never exceed Length.
                    int part = Math.Min(length, Length);
                    while (Vacant < part) {
                        Monitor.Wait(_sync);
                        
                        // The flag is tested only after a wait wakes, so a part that already fits
                        // is written regardless; parts written earlier stay in the buffer.
                        if (_forceUnlock) {
                            _forceUnlock = false;
                            return;
                        }
                    }
                    int writeIndex = (int)(_writePos % Length);
                    // Same two-piece split as Read: with Length 8, _writePos 14 and part 5, 2
                    // bytes go to indexes 6 and 7 and 3 bytes to indexes 0 to 2.
                    int writeToEnd = Math.Min(Length - writeIndex, part);

                    Array.Copy(buffer, offset, _buffer, writeIndex, writeToEnd);
                    
                    _writePos += writeToEnd;
                    
                    if (writeToEnd < part) {
                        int remainder = part - writeToEnd;
                        Array.Copy(buffer, offset + writeToEnd, _buffer, 0, remainder);
                        _writePos += remainder;
                    }
                    offset += part;
                    length -= part;
                }
            }
        }

        /// <summary>
        /// Stream adapter over the owning buffer. Each read forwards to the buffer and Length
        /// reports the unread count. Position is the absolute read position, so setting it passes
        /// through the clamping in ReadPosition.
        /// </summary>
        class OutputByteStream : System.IO.Stream
        {
            private CircularByteBuffer _buffer;

            public OutputByteStream(CircularByteBuffer buffer) {
                _buffer = buffer;
            }

            public override bool CanRead {
                get { return true; }
            }

            public override bool CanSeek {
                get { return false; }
            }

            public override bool CanWrite {
                get { return false; }
            }
            
            public override void Flush() {
            }

            public override long Length {
                get { return _buffer.Available; }
            }

            public override long Position {
                get {
                    return _buffer.ReadPosition;
                }
                set {
                    _buffer.ReadPosition = value;
                }
            }

            public override int Read(byte[] buffer, int offset, int count) {
                return _buffer.Read(buffer, offset, count);
            }

            public override int ReadByte() {
                return _buffer.Read();
            }

            public override long Seek(long offset, System.IO.SeekOrigin origin) {
                throw new NotSupportedException();
            }

            public override void SetLength(long value) {
                throw new NotSupportedException();
            }

            public override void Write(byte[] buffer, int offset, int count) {
                _buffer.Write(buffer, offset, count);
            }

            public override void WriteByte(byte value) {
                _buffer.Write(value);
            }
        }
    }
}
