// Part of the stand-ins (compiled into WindowsPhone and Id3): lets TagLibSharp read an open stream,
// which it leaves open.
using System.IO;

namespace Stubs
{
    internal sealed class StreamFileAbstraction : TagLib.File.IFileAbstraction
    {
        public StreamFileAbstraction(Stream stream)
        {
            ReadStream = stream;
        }

        public string Name { get { return "stream"; } }
        public Stream ReadStream { get; }
        public Stream WriteStream { get { return ReadStream; } }

        public void CloseStream(Stream stream)
        {
        }
    }
}
