using System;

namespace IXVEVO.Imaging.Wjp.Sdk.Core.Framework
{
    /// <summary>
    /// The tracing calls the settings classes make; Tracer implements it.
    /// </summary>
    public interface ITracer
    {
        void Debug(string format, params object[] parameters);
        void Warning(string format, params object[] parameters);
        void Warning(string message, Exception exception);
        void Warning(string format, object parm1, Exception err);
        void Warning(string format, object parm1, object parm2, Exception err);
    }
}
