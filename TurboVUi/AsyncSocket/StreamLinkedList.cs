/*
 * A write-only-at-the-end, read-only-from-the-front byte queue exposed as a Stream. Each Write
 * appends a chunk as a node, copied by default or referenced in place. Read removes bytes from the
 * front, taking whole nodes while they fit and trimming the last one in place. Peek copies the
 * same bytes without consuming them. A running byte count backs Length. There is no position, so
 * seeking, setting the length and Position all throw.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace AsyncSocket
{
    // A Stream contains a linked list of byte[] nodes.
    public class LinkedListStream : Stream
    {
        /// <summary>
        /// Pending chunks in write order: Read and Peek start at the first node, and Write appends
        /// at the end.
        /// </summary>
        private readonly LinkedList<ByteArrayNode> list;
        /// <summary>
        /// Total unread bytes across all nodes. Write raises it, Read lowers it by the bytes
        /// actually copied, and Clear resets it to zero.
        /// </summary>
        private Int32 length;

        public LinkedListStream()
        {
            list = new LinkedList<ByteArrayNode>();
        }

        /// <summary>
        /// Appends the whole array as a copied chunk.
        /// </summary>
        public void Write(byte[] bytes)
        {
            if(bytes == null)
            {
                throw new ArgumentNullException("Byte array cannot be null.");
            }

            Write(bytes, bytes.Length);
        }
        public void Write(byte[] bytes, Int32 length)
        {
            Write(bytes, 0, length);
        }
        public override void Write(byte[] bytes, Int32 offset, Int32 length)
        {
            Write(bytes, offset, length, true);  
        }

        /// <summary>
        /// With copy true the range is copied into a new array starting at offset 0, so later
        /// changes to the caller's buffer don't reach the stream. With copy false the node refers
        /// to the caller's array and offset, so that range must stay unchanged until it has been
        /// read. An empty source array returns before anything is queued.
        /// </summary>
        public void Write(byte[] bytes, Int32 offset, Int32 length, Boolean copy)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException("Byte array cannot be null.");
            }
            if (offset + length > bytes.Length)
            {
                throw new ArgumentOutOfRangeException("Length to write exceeds array length.");
            }  
            if (bytes.Length == 0)
            {
                return;
            }

            if (copy)
            {
                var copyBytes = new byte[length];
                Array.Copy(bytes, offset, copyBytes, 0, length);
                bytes = copyBytes;
                offset = 0;
            }

            // Counted before queuing, so Length covers the new node right away.
            this.length += length;
            var node = new ByteArrayNode(bytes, offset, length);
            list.AddLast(node);
        }

        public override Boolean CanRead
        {            
            get { return true; }
        }
        public override Boolean CanSeek
        {
            get { return false; }
        }
        public override Boolean CanWrite
        {
            get { return true; }
        }

        public override void Flush()
        {
            // Do nothing.
        }

        /// <summary>
        /// Drops every queued chunk and resets the byte count to match.
        /// </summary>
        public void Clear()
        {
            Flush();
            list.Clear();
            length = 0;
        }

        // The number of bytes in this stream
        public override Int64 Length
        {
            get { return length; }
        }

        // No random access, seeking, or positioninng allowed
        public override Int64 Position
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Copies the node's entire remaining range into buffer at offset. Read removes the node
        /// from the list just before calling this.
        /// </summary>
        private void consumeNode(ByteArrayNode node, byte[] buffer, Int32 offset)
        {
            Array.Copy(node.bytes, node.offset, buffer, offset, node.length);
        }
        /// <summary>
        /// Copies the first count bytes and advances the node past them, so the rest stays queued.
        /// For example, a node at offset 0 holding 10 bytes, read with count 4, is left at offset 4
        /// with 6 bytes.
        /// </summary>
        private void splitNode(ByteArrayNode node, byte[] buffer, Int32 offset, Int32 count)
        {
            Array.Copy(node.bytes, node.offset, buffer, offset, count);
            node.offset += count;
            node.length -= count;
        }

        public int Read(byte[] buffer)
        {
            if(buffer == null)
            {
                throw new ArgumentNullException("Read buffer cannot be null.");
            }

            return Read(buffer, buffer.Length);
        }
        public int Read(byte[] buffer, int length)
        {
            return Read(buffer, 0, length);
        }
        /// <summary>
        /// Fills buffer from offset up to offset+count out of the front of the queue. It returns
        /// the number of bytes copied, which is less than count when the stream runs out and 0 when
        /// it is empty. For example, with nodes of 3 and 5 bytes and count 6, the first node is
        /// consumed (3 bytes), the second is split for 3 more, and 2 bytes stay queued, so Length
        /// becomes 2.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("Read buffer cannot be null.");
            }
            if (offset + count > buffer.Length)
            {
                throw new ArgumentOutOfRangeException("Read length exceeds buffer size");
            }

            var bufferPos = offset;
            var endPos = offset + count;

            while (this.list.Count > 0 &&
                bufferPos < endPos)
            {
                var node = list.First;
                var value = node.Value;

                // Bytes still missing from the request, which decides whether the front node is
                // taken whole or split.
                var bytesNeeded = endPos - bufferPos;

                // Check if we should just consume the node.
                // We always return the node if the amount requested
                // equals the size of the node, or if the amount is
                // greater than the size of the node.
                if (value.length <= bytesNeeded)
                {
                    list.RemoveFirst();
                    this.consumeNode(value, buffer, bufferPos);
                    bufferPos += value.length;
                }
                else
                {
                    this.splitNode(value, buffer, bufferPos, bytesNeeded);
                    bufferPos += bytesNeeded;
                }
            }

            // Only the bytes actually delivered are taken off the count, so a short read keeps
            // Length in step with the list.
            var bytesRead = bufferPos - offset;
            length -= bytesRead;
            return bytesRead;
        }
        public int Peek(byte[] buffer)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("Peek buffer cannot be null.");
            }

            return Peek(buffer, buffer.Length);
        }
        public int Peek(byte[] buffer, int length)
        {
            return Peek(buffer, 0, length);
        }
        /// <summary>
        /// Walks the nodes with the same take-whole-or-part rule as Read, but through references
        /// only: no node is removed, no offset moves and Length is unchanged, so a following Read
        /// returns the same bytes.
        /// </summary>
        public int Peek(byte[] buffer, int offset, int length)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("Peek buffer cannot be null.");
            }
            if (offset + length > buffer.Length)
            {
                throw new ArgumentOutOfRangeException("Read length exceeds buffer size");
            }

            int bytesPeeked = 0;

            var node = list.First;
            while (node != null && bytesPeeked < length)
            {
                var value = node.Value;
                var min = 0;
                var bytesNeeded = length - bytesPeeked;

                if (value.length <= bytesNeeded)
                {
                    min = value.length;
                }
                else
                {
                    min = bytesNeeded;
                }

                // Advances before copying; the node itself is left as it was.
                node = node.Next;

                Array.Copy(value.bytes, value.offset, buffer, offset + bytesPeeked, min);
                bytesPeeked += min;
            }

            return bytesPeeked;
        }

        // Illegal functions
        public override Int64 Seek(Int64 offset, SeekOrigin origin)
        {
            // Seek and SetLength throw because the stream has no position and its length comes
            // only from writes and reads.
            throw new NotImplementedException("Stream not seekable.");
        }
        public override void SetLength(Int64 value)
        {
            throw new NotImplementedException("Stream not seekable.");
        }
    }
    
    // This class is used to "link" together byte[] arrays to form a single list
    internal class ByteArrayNode
    {
        // This is the reference to the data
        public byte[] bytes;

        /// <summary>
        /// Offest into the reference byte[] that is for this node
        /// </summary>
        public int offset;

        /// <summary>
        /// Length of the byte[] for this node
        /// </summary>
        public int length;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="bytes">Byte[] being linked</param>
        /// <param name="offset">Starting position for this node.  Normally used for parts of arrays</param>
        /// <param name="length">Number of bytes to give this node</param>
        public ByteArrayNode(byte[] bytes, int offset, int length)
        {
            // Stores the array reference as given; any copying has already been done by
            // LinkedListStream.Write.
            this.offset = offset;
            this.length = length;
            this.bytes = bytes;
        }
    }
}
