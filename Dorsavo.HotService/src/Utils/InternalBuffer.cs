/*
 * Growable byte accumulator. Write appends and enlarges the array when needed, Reset empties it
 * while keeping the memory, and ToArray copies out only the written bytes. Capacity grows exactly
 * to the size required, so each write past the end reallocates and copies.
 */
#region

using System;

#endregion

namespace Dorsavo.HotService.Utils
{
    internal class InternalBuffer : IDisposable
    {
        private byte[] _buffer;
        private int _capacity;
        private int _length;

        public InternalBuffer(int capacity)
        {
            _capacity = capacity;
            _buffer = new byte[capacity];
        }

        public void Dispose()
        {
            _buffer = null;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Exposes the internal array, which can be longer than Length. Only the first Length bytes
        /// are written data.
        /// </summary>
        public byte[] Buffer
        {
            get
            {
                return _buffer;
            }
        }

        public int Capacity
        {
            get
            {
                return _capacity;
            }
        }

        public int Length
        {
            get
            {
                return _length;
            }
        }

        /// <summary>
        /// Only the length is cleared; the array and its capacity are kept for reuse.
        /// </summary>
        public void Reset()
        {
            _length = 0;
        }

        /// <summary>
        /// The old contents up to Length are copied into the new, larger array.
        /// </summary>
        public void ExpandCapacity(int addSize)
        {
            _capacity += addSize;
            var memory = new byte[_capacity];
            if (_length > 0)
            {
                System.Buffer.BlockCopy(_buffer, 0, memory, 0, _length);
            }
            _buffer = memory;
        }

        /// <summary>
        /// Grows by exactly the shortfall. Example: capacity 8192 holding 8000 bytes, and a write
        /// of 500 bytes, expands by 308 to 8500.
        /// </summary>
        public void Write(byte[] buffer, int offset, int count)
        {
            if (_capacity < _length + count)
            {
                int addSize = _length + count - _capacity;
                ExpandCapacity(addSize);
            }
            System.Buffer.BlockCopy(buffer, offset, _buffer, _length, count);
            _length += count;
        }

        /// <summary>
        /// Returns a new array of exactly Length bytes, so later writes do not change it.
        /// </summary>
        public byte[] ToArray()
        {
            var buf = new byte[_length];
            System.Buffer.BlockCopy(_buffer, 0, buf, 0, _length);
            return buf;
        }
    }
}
