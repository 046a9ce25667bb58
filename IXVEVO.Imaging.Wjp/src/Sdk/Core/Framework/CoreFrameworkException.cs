using System;
using System.Runtime.Serialization;

namespace IXVEVO.Imaging.Wjp.Sdk.Core.Framework
{
	/// <summary>
	/// This exception is thrown when there is a problem accessing or dealing
	/// with the Core Framework.
	/// </summary>
	[Serializable]
	public class CoreFrameworkException : WjpException 
	{
		/// <summary>
		/// Standard constructor set, so the exception can be created in every usual way.
		/// </summary>
		public CoreFrameworkException()
		{
		}

		public CoreFrameworkException( string msg )
		: base( msg )
		{
		}

		public CoreFrameworkException(string msg, Exception inner)
			: base( msg, inner )
		{
		}

		// This constructor is only needed because this exception object can be created in
		// one protection domain and sent to another through remoting
		protected CoreFrameworkException( SerializationInfo info, StreamingContext context)
			:base( info, context )
		{
		}
	}
}
