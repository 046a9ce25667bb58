using System;

namespace IXVEVO.Imaging.Wjp.Sdk.Core.Framework
{
    /// <summary>
    /// Abstract class for credentials
    /// </summary>
	[Serializable]
	public abstract class Credential
	{
        private DateTime timestamp;
		private MuiID muid;
		private string purpose;
		private string initiator;
		private string notes;
        private CredentialScope scope;
		private CredentialState state;

		/// <summary>
		/// Get the hash code for the object.
		/// </summary>
		/// <returns>The hash code of the object instance.</returns>
		public abstract override int GetHashCode();

		/// <summary>
		/// Check if the provided object is equal to this instance. 
		/// </summary>
		/// <param name="obj">The object to check for equality.</param>
		/// <returns>True if they are equal, false if not.</returns>
		public abstract override bool Equals(object obj);

		/// <summary>
		/// Create a new Credential.
		/// </summary>
		protected Credential()
		{
      // MinValue marks a credential that has never worked.
      timestamp = DateTime.MinValue;
		}

		/// <summary>
		/// Create a new instance of Credential.
		/// </summary>
		/// <param name="s"> the scope for the Credential</param>
		protected Credential(CredentialScope s)
		{
			this.scope = s;
      timestamp = DateTime.MinValue;
		}

		/// <summary>
		/// Gets and sets the state of the credential.
		/// </summary>
		public CredentialState State
		{
			get {return state;}
			set
			{  
				state = value;
				// Only a change to Worked updates the timestamp; other states leave it as it was.
				if( value == CredentialState.Worked )
					timestamp = DateTime.UtcNow;
			}
		}

		/// <summary>
		/// Get and sets the scope of the credential.
		/// </summary>
		public CredentialScope Scope
		{
			get {return scope;}
			set { scope = value; }
		}

		/// <summary>
		/// Gets and sets the timestamp of the credential.
		/// </summary>
		public DateTime Timestamp 
		{
			get 
      {
        return timestamp;
      }

			set 
      {
        timestamp = value;
      }
		}

		/// <summary>
		/// Gets and sets the Machine Unique ID (MUID) of the credential.
		/// </summary>
		public MuiID MUID 
		{
			get 
      {
        return muid;
      }

			set 
      {
        muid = value;
      }
		}

		/// <summary>
		/// Gets and sets the credential's purpose.
		/// </summary>
		public string Purpose 
		{
			get 
      {
        return purpose;
      }

			set 
      {
        purpose = value;  
      }
		}

		public string Initiator 
		{
			get 
      {
        return initiator;
      }

			set 
      {
        initiator = value;
      }
		}

		/// <summary>
		/// Get and sets the notes field of the credential
		/// </summary>
		public string Notes 
		{
			get 
      {
        return notes;
      }

			set 
      {
        notes = value;
      }
		}

	}//End class Credential

}
