/*
 * Gives the framework one exception type with the standard constructor set.
 */
using System;
using System.Runtime.Serialization;

namespace IXVEVO.Imaging.Wjp.Sdk.Core.Framework
{
    /// <summary>The base exception of the framework.</summary>
    [Serializable]
    public class WjpException : Exception
    {
        public WjpException()
        {
        }

        public WjpException(string msg) : base(msg)
        {
        }

        public WjpException(string msg, Exception inner) : base(msg, inner)
        {
        }

        /// <summary>
        /// Together with [Serializable], this constructor lets an instance be rebuilt when it is
        /// deserialized.
        /// </summary>
        protected WjpException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
