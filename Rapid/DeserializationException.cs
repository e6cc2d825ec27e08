/*
 * An Exception subtype that only passes a message to the base constructor.
 */
using System;

namespace Rapid
{
    public class DeserializationException : Exception
    {
        public DeserializationException( string message ) : base( message ) {
        }
    }
}
