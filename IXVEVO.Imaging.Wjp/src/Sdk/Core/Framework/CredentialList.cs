using System;
using System.Collections.ObjectModel;

namespace IXVEVO.Imaging.Wjp.Sdk.Core.Framework
{
    /// <summary>
    /// An ordered collection of credentials.
    /// </summary>
	[Serializable]
	public class CredentialList : System.Collections.ObjectModel.Collection<Credential>
  {
		public object SyncRoot 
		{
			get 
      {
        // Locks on the list itself; Collection<T> does not synchronize, so callers must take this
        // lock themselves.
        return this;
      }
		}

    public void AddToHead(Credential value)
    {
      // Inserts at index 0, moving every other credential down one place.
      this.Insert(0, value);
    }

    /// <summary>
    /// Only holds Credentials that have a state of CredentialState.Prompt.  Useful for
    /// diplaying a list of credentials to be prompted for
    /// </summary>
    /// <returns>a copy of the list that has a state of CredentialState.Prompt</returns>
    public CredentialList GetPromptList()
    {
      // A new list sharing the same credential objects; changing one changes the one in this list.
      CredentialList list = new CredentialList();
      foreach (Credential cred in this)
      {
        if (cred.State == CredentialState.Prompt)
        {
          list.Add(cred);
        }
      }

      return list;
    }

  }//End class CredentialList
}
