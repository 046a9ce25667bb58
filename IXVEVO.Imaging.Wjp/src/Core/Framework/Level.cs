namespace IXVEVO.Imaging.Wjp.Core.Framework
{
    /// <summary>
    /// Tracer's levels, lowest first, named as in its supported list. Declared in Tracer's own
    /// namespace so it wins over log4net.Core.Level there.
    /// </summary>
    public enum Level
    {
        All,
        Verbose,
        Debug,
        Info,
        Warn,
        Error,
        Critical,
        Fatal,
        Off
    }
}
