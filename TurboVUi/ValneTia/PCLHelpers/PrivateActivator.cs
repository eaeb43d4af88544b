using System;
using System.Linq;
using System.Reflection;

namespace ValneTia.PCLHelpers
{
    /// <summary>
    /// Creates objects through a parameterless constructor even when that constructor is not
    /// public.
    /// </summary>
    public static class PrivateActivator
    {
        //
        // Summary:
        //     Creates an instance of the specified type using its parameterless constructor,
        //     public or not.
        //
        // Exceptions:
        //   System.ArgumentNullException:
        //     type is null.
        //
        //   System.ArgumentException:
        //     The type has no parameterless constructor.
        public static object CreateInstance(Type type, bool nonPublic)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            object instance = null;
            // Public and non-public constructors are always searched; the nonPublic argument does
            // not change this.
            var flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
            ConstructorInfo[] ctors = type.GetTypeInfo().GetConstructors(flags);
            // Only a constructor with no parameters is accepted; parameters with defaults do not
            // count.
            ConstructorInfo ctor = ctors.Where(ctorx => ctorx.GetParameters().Length == 0).FirstOrDefault();
            if (ctor != null)
                instance = ctor.Invoke(null);
            else
            {
                throw new ArgumentException("Unable to create instance of " + type.FullName + " Missing an empty-arg constructor");
            }
            return instance;
        }
    }
}
