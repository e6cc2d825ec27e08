using Rapid.Collections;

namespace Rapid.Network
{
    public static class NetworkExtensions
    {
        /// <summary>
        /// The shared buffer for network transfers; RapidRuntime.Dispose drops it.
        /// </summary>
        public static ByteStream TransferStream;
    }
}
