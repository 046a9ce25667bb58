using System.Reflection;

namespace IXVEVO.SupportFramework.Common.Utilities
{
    /// <summary>Works on a class of an assembly loaded from its path, through reflection.</summary>
    public static class DynamicInvoke
    {
        private static object keptInstance;

        /// <summary>
        /// With no member, creates an instance of the class, keeps it and returns it. Otherwise
        /// works on instance, or on the kept one when instance is null: a property is set to arg
        /// when arg is given and read when not; a method is called with arg as its one argument
        /// when given, without arguments when not. throwOnError and ignoreCase apply to finding
        /// the class, as in Assembly.GetType.
        /// </summary>
        public static object Invoke(string assemblyPath, string className, string memberName, object arg, object instance, bool throwOnError, bool ignoreCase)
        {
            System.Type type = Assembly.LoadFrom(assemblyPath).GetType(className, throwOnError, ignoreCase);
            if (memberName == null)
            {
                keptInstance = System.Activator.CreateInstance(type);
                return keptInstance;
            }

            object target = instance ?? keptInstance;
            PropertyInfo property = type.GetProperty(memberName);
            if (property != null)
            {
                if (arg != null)
                {
                    property.SetValue(target, arg, null);
                    return null;
                }
                return property.GetValue(target, null);
            }

            return type.GetMethod(memberName).Invoke(target, arg != null ? new object[] { arg } : null);
        }
    }
}
