/*
 * Exception type with the usual four constructors, each passing its arguments unchanged to the
 * Exception base constructor.
 */
using System;
using System.Runtime.Serialization;

namespace BCL
{
    class ScanExeption : Exception
    {
        public ScanExeption() { }
        public ScanExeption(string message) : base(message) { }
        public ScanExeption(string message, Exception inner) : base(message, inner) { }
        public ScanExeption(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
