using System;
using IXVEVO.Imaging.Wjp.Core.Framework;

namespace IXVEVO.Imaging.Wjp.Sdk.Core.Framework
{
    public static class InstrumentationFactory
    {
        /// <summary>Returns a Tracer whose source is the type's full name.</summary>
        public static ITracer CreateTracer(Type type)
        {
            return new Tracer(type.FullName);
        }
    }
}
