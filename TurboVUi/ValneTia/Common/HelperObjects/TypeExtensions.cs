using System;
using System.Linq;
using System.Reflection;

namespace ValneTia.Common.HelperObjects
{
    public static class TypeExtensions
    {
        /// <summary>
        /// The type argument of the closed form of openGenericInterface that type is or implements
        /// (List&lt;string&gt; and IList&lt;&gt; give string); null when it has none.
        /// </summary>
        public static Type GetArgumentTypeFromGenericInterface(this Type type, Type openGenericInterface)
        {
            Type match = new[] { type }.Concat(type.GetInterfaces())
                .FirstOrDefault(t => t.IsGenericType && t.GetGenericTypeDefinition() == openGenericInterface);
            return match == null ? null : match.GetGenericArguments()[0];
        }
    }
}
