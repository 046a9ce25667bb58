namespace IXVEVO.Imaging.Wjp.Sdk.Core.Framework
{
    /// <summary>The kinds of file store; the name is the store's folder.</summary>
    public enum FileType
    {
        FileStore
    }
}
