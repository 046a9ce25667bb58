using System;

namespace IXVEVO.Imaging.Wjp.Core.Framework.Utility
{
	/// <summary>
	/// A static class that allows argument guarding for methods occurring under the standard arguments domain.
	/// </summary>
	public static class Guard
	{
		/// <summary>
		/// Throws an ArumentNullExceptiton if the provided argument contains a null value.
		/// </summary>
		/// <param name="argumentValue">The value to check for null.</param>
		/// <param name="argumentName">The externally visible name of the argument.</param>
		public static void ArgumentNotNull( object argumentValue, string argumentName )
		{
			// Null only; an empty string passes here.
			if( argumentValue == null )
			{
				throw new ArgumentNullException( argumentName );
			}
		}

		/// <summary>
		/// Throws an ArgumentExceptoin if the supplied string argument is an empty string.
		/// </summary>
		/// <param name="argumentValue">The argument to check.</param>
		/// <param name="argumentName">The argument name that will be reported in the exception.</param>
		public static void ArgumentNotNullOrEmpty( string argumentValue, string argumentName )
		{
			// The null check comes first so the Length test cannot throw a NullReferenceException.
			ArgumentNotNull( argumentValue, argumentName);

			// Whitespace-only strings are not rejected.
			if( argumentValue.Length == 0 )
				throw new ArgumentException( "The provided string argument must not be empty.", argumentName );
		}
	}
}
