using System;

namespace IXVEVO.SSF.Common
{
    /// <summary>Marks a parameter property the query may leave out; it then keeps its default.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class OptionalParameterAttribute : Attribute
    {
    }
}
