namespace IXVEVO.SSF.Common
{
    /// <summary>Parameters that can ask for a new scan even when a cached result exists.</summary>
    public interface IForceable
    {
        bool Force { get; }
    }
}
