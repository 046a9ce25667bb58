using System;
using System.Runtime.Serialization;

namespace IXVEVO.Imaging.Wjp.Sdk.Core.Framework
{
	/// <summary>
	/// An exception for when there is an issue with the configuration subsystem.
	/// </summary>
	[Serializable]
	public class ConfigurationException : CoreFrameworkException
	{
		/// <summary>
		/// Creates a new instance of configuration exception.
		/// </summary>
		public ConfigurationException()
		{
		}

		/// <summary>
		/// Creates a new instance of ConfigurationException.
		/// </summary>
		/// <param name="message">The message that should be provided for the exception.</param>
		public ConfigurationException(string message) : base (message)
		{
		}

		/// <summary>
		/// Creates a new instance of configuration exception.
		/// </summary>
		/// <param name="message">The specific message for the exception.</param>
		/// <param name="innerException">The inner exception contained in the exception.</param>
		public ConfigurationException(string message, Exception innerException) : base (message, innerException)
		{
		}

		/// <summary>
		/// Protected constructor for use in serializing and deserializing the exception
		/// over the remoting channel.
		/// </summary>
		/// <param name="info">Information about the source and target of the exception.</param>
		/// <param name="context">The context that was to marshal the exception (used by.NET).</param>
		protected ConfigurationException(SerializationInfo info, StreamingContext context) : base(info,context)
		{
		}
	}//End Class ConfigurationException

}
