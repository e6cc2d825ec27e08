/*
 * Holds a public byte array that Dispose releases by nulling the reference.
 */
using System;

namespace Rapid.Collections
{
    public class ByteStream : IDisposable
    {
        private int _index = 0;

        public byte[] Bytes = null;

        public void Dispose() {
            this.Bytes = null;
        }
    }

}
