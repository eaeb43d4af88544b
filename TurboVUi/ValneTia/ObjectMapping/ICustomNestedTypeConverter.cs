/*
 * Converts between a nested type and a mapped source object; the generic interface adds typed
 * overloads of the same two conversions, so implementers supply both the object and typed
 * versions.
 */
using System;

namespace ValneTia.ObjectMapping
{
    public interface ICustomNestedTypeConverter
    {
        bool DetermineIfTypeIsSpecifiedNestedType(Type type);
        object ConvertFromNestedType(object nestedObject);
        object ConvertToNestedType(Type nestedObjectType, object mappedSourceObject);
    }

    public interface ICustomNestedTypeConverter<TNestedObjectType> : ICustomNestedTypeConverter
    {
        object ConvertFromNestedType(TNestedObjectType nestedObject);
        TNestedObjectType ConvertToNestedType(Type nestedObjectType, object mappedSourceObject);
    }
}
