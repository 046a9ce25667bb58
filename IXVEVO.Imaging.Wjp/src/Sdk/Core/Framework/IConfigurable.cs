namespace IXVEVO.Imaging.Wjp.Sdk.Core.Framework
{
    /// <summary>Marks a class that holds configuration.</summary>
    public interface IConfigurable
    {
    }
}
