/*
 * Maps members between an object and a roadmap object, choosing a direction from the two types;
 * the MemberInfo arrays the Map methods return have the same type that the get and set value
 * methods take.
 */
using System;
using ValneTia.ObjectMapping.ImmutableObjects;
using System.Reflection;

namespace ValneTia.ObjectMapping
{
    public enum ObjectMappingDirection
    {
        MapTo,
        MapFrom
    }

    public interface IObjectMapper
    {
        ObjectMappingDirection DetermineObjectMappingDirection(Type sourceType, Type destinationType);
        MemberInfo[] MapFieldFromObjectToRoadmapObject(MemberInfo roadmapProperty);
        MemberInfo[] MapFieldFromRoadmapObjectToObject(MemberInfo roadmapProperty);

        object GetValueFromMappedObjectProperty(object mappedObject, MemberInfo[] mappedProperties);
        void SetValueOnMappedObjectProperty(object mappedObject, MemberInfo[] mappedProperties, object value);
    }
}
