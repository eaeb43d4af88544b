/*
 * Finds builder types by reflection. A type counts as a builder if it implements the generic
 * IBuilder<> for any argument, and that answer is cached per type in a shared dictionary.
 * GetBuilderForType searches a type's public nested types for the single builder whose IBuilder<>
 * argument is that same type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using ValneTia.Common.HelperObjects;

namespace ValneTia.ObjectMapping.ImmutableObjects
{
    public class BuilderHelper
    {
        private static Dictionary<Type, bool> IsBuilderDict = new Dictionary<Type, bool>();

        public static bool DetermineIfTypeIsBuilder(Type type)
        {
            var result = false;
            lock (IsBuilderDict)
            {
                if (!IsBuilderDict.ContainsKey(type))
                {
                    // The interface check runs once per type and later calls read the cached
                    // result; the lock keeps concurrent first calls from writing the dictionary at
                    // the same time.
                    IsBuilderDict[type] = type.GetInterfaces().Any(
                        x => x.IsGenericType &&
                             x.GetGenericTypeDefinition() == typeof(IBuilder<>));
                }
                result = IsBuilderDict[type];
            }
            return result;
        }

        public static Type GetGenericArgumentFromBuilder(Type builderType)
        {
            return builderType.GetArgumentTypeFromGenericInterface(typeof(IBuilder<>));
        }

        public static Type GetBuilderForType(Type type)
        {
            var bindingFlags = BindingFlags.Public
                | BindingFlags.Instance;
            // Where is lazy, so Any, Count and First each rerun the filter; no match or more than
            // one match throws ArgumentException.
            var availableBuilders = type.GetTypeInfo().GetNestedTypes(bindingFlags).Where(s => DetermineIfTypeIsBuilder(s) && GetGenericArgumentFromBuilder(s) == type);

            if (!availableBuilders.Any()) throw new ArgumentException("No nested builder class for " + type);
            if (availableBuilders.Count() > 1) throw new ArgumentException("More than one nested builder class for type " + type);

            return availableBuilders.First();
        }
    }
}
