namespace IXVEVO.Imaging.Wjp.Sdk.Core.Framework
{
    /// <summary>The scope of a Credential.</summary>
    public enum CredentialScope
    {
    }
}
