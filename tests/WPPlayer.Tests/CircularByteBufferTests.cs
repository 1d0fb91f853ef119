/*
 * Checks CircularByteBuffer as a blocking ring of bytes: writes that wrap past the end of its
 * array, writes that block until a read frees room, and growth that keeps wrapped data. It also
 * checks that ForceUnlock releases a blocked writer. Writes expected to block run on Task.Run, and
 * timed Wait calls tell a still-blocked write (false) from a finished one.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CircBuffer;
using Xunit;

namespace WPPlayer.Tests
{
    public class CircularByteBufferTests
    {
        [Fact]
        public void WriteThatWrapsTheEndReadsBackWholeThroughTheStreamView()
        {
            var buffer = new CircularByteBuffer(8);
            // Writing and then reading 6 of the 8 bytes moves the start to index 6, so the next 5
            // bytes fill indexes 6 and 7 and wrap to 0, 1 and 2.
            buffer.Write(new byte[6]);
            Assert.Equal(6, buffer.Read(new byte[6]));

            buffer.Write(new byte[] { 1, 2, 3, 4, 5 });
            Assert.Equal(5, buffer.OutputStream.Length);
            var read = new byte[8];
            Assert.Equal(5, buffer.OutputStream.Read(read, 0, 8));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 0, 0, 0 }, read);
            // Once the 5 unread bytes are gone, ReadByte gives -1, the Stream convention for no
            // more data.
            Assert.Equal(-1, buffer.OutputStream.ReadByte());
        }

        [Fact]
        public void WriteThatDoesNotFitWaitsForARead()
        {
            var buffer = new CircularByteBuffer(4);
            buffer.Write(new byte[] { 1, 2, 3, 4 });
            Task write = Task.Run(() => buffer.Write(new byte[] { 5, 6 }));
            // The buffer is full at 4 bytes, so the 2-byte write must wait. It is still unfinished
            // after one byte is read, and it finishes after the second.
            Assert.False(write.Wait(200));

            Assert.Equal(1, buffer.Read());
            Assert.False(write.Wait(200));
            Assert.Equal(2, buffer.Read());
            Assert.True(write.Wait(2000));
            var rest = new byte[4];
            buffer.Read(rest);
            Assert.Equal(new byte[] { 3, 4, 5, 6 }, rest);
        }

        [Fact]
        public void GrowingKeepsUnreadBytesThatWrapTheEnd()
        {
            var buffer = new CircularByteBuffer(4);
            buffer.Write(new byte[3]);
            buffer.Read(new byte[3]);
            buffer.Write(new byte[] { 1, 2, 3 });

            // Before growth, the 3 unread bytes sit at indexes 3, 0 and 1 of the 4-byte array.
            // SetCapacity must keep their order, so after byte 4 is written the read gives 1, 2,
            // 3, 4.
            buffer.SetCapacity(8);
            buffer.Write(new byte[] { 4 });
            var read = new byte[4];
            Assert.Equal(4, buffer.Read(read));
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, read);
        }

        [Fact]
        public void WriteLongerThanTheBufferGoesThroughAsItIsRead()
        {
            var buffer = new CircularByteBuffer(4);
            var data = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
            // Ten bytes cannot fit in four, so the write can only finish as the polling loop
            // drains the buffer. Read() gives -1 when the buffer is empty, which ends each pass of
            // the inner loop.
            Task write = Task.Run(() => buffer.Write(data));
            var read = new List<byte>();
            Phone.WaitFor(() =>
            {
                for (int b = buffer.Read(); b >= 0; b = buffer.Read())
                    read.Add((byte)b);
                return read.Count == data.Length;
            }, 2);
            Assert.True(write.Wait(2000));
            Assert.Equal(data, read);
        }

        [Fact]
        public void ForceUnlockReleasesAWaitingWriteWithoutWriting()
        {
            var buffer = new CircularByteBuffer(2);
            buffer.Write(new byte[] { 1, 2 });
            Task write = Task.Run(() => buffer.Write(new byte[] { 3 }, 0, 1));
            // The sleep gives the write time to start waiting. Afterwards still only 2 bytes are
            // available, which shows that the byte 3 was never written.
            Thread.Sleep(200);

            buffer.ForceUnlock();
            Assert.True(write.Wait(2000));
            Assert.Equal(2, buffer.Available);
        }
    }
}
