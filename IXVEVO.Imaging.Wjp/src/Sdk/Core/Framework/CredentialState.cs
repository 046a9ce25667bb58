namespace IXVEVO.Imaging.Wjp.Sdk.Core.Framework
{
    /// <summary>The state of a Credential; Unknown is the default.</summary>
    public enum CredentialState
    {
        Unknown,
        Worked,
        Prompt
    }
}
