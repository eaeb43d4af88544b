/*
 * Copies values between two objects by reflection. It walks the public properties and public
 * instance fields of one side, called the roadmap object here, and reaches the other side through
 * member chains that the IObjectMapper supplies. For MapTo, the mapped object is the roadmap and
 * values are read from the source through a chain; otherwise the source is the roadmap and values
 * are written into the mapped object through a chain. Lists are rebuilt element by element, and
 * registered nested-type converters can transform values on the way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

using ValneTia.Common.ExtensionMethods;
using ValneTia.Common.HelperObjects;
using ValneTia.PCLHelpers;

namespace ValneTia.ObjectMapping
{
    public class ReflectionConverter
    {
        public ReflectionConverter(IObjectMapper mapper)
        {
            this.ObjectMapper = mapper;
            // Starts empty and only subclasses can fill it through the protected property; with no
            // converters, every non-list value is assigned as read.
            this.CustomTypeConverters = new List<ICustomNestedTypeConverter>();
        }

        protected IObjectMapper ObjectMapper { get; set; }

        protected List<ICustomNestedTypeConverter> CustomTypeConverters { get; set; }

        public TMappedObjectType ConvertToMappedObject<TMappedObjectType, TSourceObjectType>(TSourceObjectType sourceObject)
        {
            // PrivateActivator uses a parameterless constructor whether it is public or not, and
            // throws ArgumentException when the type has none.
            TMappedObjectType newMappedObject = (TMappedObjectType)PrivateActivator.CreateInstance(typeof(TMappedObjectType), true);
            this.FillCorrespondingMappedObject<TMappedObjectType, TSourceObjectType>(newMappedObject, sourceObject);
            return newMappedObject;
        }

        public void FillCorrespondingMappedObject<TMappedObjectType, TSourceObjectType>(TMappedObjectType mappedObject, TSourceObjectType sourceObject)
        {
            if (sourceObject == null) throw new ArgumentNullException("sourceObject");

            if (mappedObject == null) mappedObject = (TMappedObjectType)Activator.CreateInstance(typeof(TMappedObjectType));

            // The direction chooses which type is reflected and which getter and setter bridge the
            // two sides; both always take the roadmap member, so the single loop below serves
            // either direction.
            ObjectMappingDirection mappingDirection = this.ObjectMapper.DetermineObjectMappingDirection(typeof(TSourceObjectType), typeof(TMappedObjectType));

            Type typeToReflect;
            Func<object, MemberInfo, object> getValueFunction;
            Action<object, object, MemberInfo> setValueFunction;
            if (mappingDirection == ObjectMappingDirection.MapTo)
            {
                typeToReflect = mappedObject.GetType();
                getValueFunction = this.GetValueFromMappedObjectForProperty;
                setValueFunction = this.SetValueOnRoadmapObjectForProperty;
            }
            else
            {
                typeToReflect = sourceObject.GetType();
                getValueFunction = this.GetValueFromRoadmapObjectForProperty;
                setValueFunction = this.SetValueOnMappedObjectForProperty;
            }

            List<MemberInfo> membersOnObject = new List<MemberInfo>();
            membersOnObject.AddRange(typeToReflect.GetProperties());
            // Type.GetProperties without flags returns public static as well as instance
            // properties, while fields are limited to public instance ones.
            membersOnObject.AddRange(typeToReflect.GetFields(BindingFlags.Public | BindingFlags.Instance));

            MemberInfo[] membersToMap = membersOnObject.Where(s => s.GetCustomAttributes(typeof(IgnoreObjectPropertyMappingAttribute), true).Length == 0).ToArray();
            foreach (MemberInfo memberInfo in membersToMap)
            {
                Type typeOfMemberInfo = memberInfo.GetUnderlyingType();
                // For MapTo, a member the mapper gives no chain for also reads as null and is
                // skipped, and a null source value never clears what the target already holds.
                object valueFromSource = getValueFunction(sourceObject, memberInfo);
                if (valueFromSource == null)
                {//if valueFromSource is null, then there is nothing to map
                    continue;
                }
                object valueToSet = null;
                // The converter is looked up by the member's own type, but list members ignore it
                // and look one up by element type instead.
                ICustomNestedTypeConverter nestedConverter = this.GetCustomConverterForType(typeOfMemberInfo);
                if (this.DetermineIfTypeIsArray(typeOfMemberInfo) || this.DetermineIfTypeIsList(typeOfMemberInfo))
                { //if it's a list or collection then will need nested conversion
                    valueToSet = this.CreateListFromSourceForPropertyUsingMapping((IList)valueFromSource, memberInfo, mappingDirection);
                }
                else if (nestedConverter != null)
                {
                    // For MapTo, the roadmap member is itself the target, so its own type is the
                    // conversion target; otherwise the target type comes from the last member of
                    // the mapper's chain into the mapped object.
                    MemberInfo[] memberInfosInChain = (mappingDirection == ObjectMappingDirection.MapTo ? new MemberInfo[] { memberInfo } : this.ObjectMapper.MapFieldFromRoadmapObjectToObject(memberInfo));
                    MemberInfo lastMemberInfo = memberInfosInChain?.LastOrDefault();
                    if (lastMemberInfo == null) continue; // no counterpart: the member is skipped
                    valueToSet = (mappingDirection == ObjectMappingDirection.MapTo ? nestedConverter.ConvertToNestedType(lastMemberInfo.GetUnderlyingType(), valueFromSource) : nestedConverter.ConvertFromNestedType(valueFromSource));
                }
                else
                {//just do a quick assignment
                    valueToSet = valueFromSource;
                }
                // A null list result can reach here only in the MapFrom direction with no chain;
                // the setter then asks the mapper for the chain again and writes only when one
                // comes back.
                setValueFunction(valueToSet, mappedObject, memberInfo);
            }
        }

        private object GetValueFromRoadmapObjectForProperty(object roadmapObject, MemberInfo roadmapPropertyInfo)
        {
            return roadmapPropertyInfo.GetValueOfCorrespondingObject(roadmapObject);
        }

        /// <summary>
        /// Used for MapTo: the mapper turns the roadmap member into a chain of members in the
        /// source, and the value is read by walking that chain; a null or empty chain yields null,
        /// which the caller skips.
        /// </summary>
        private object GetValueFromMappedObjectForProperty(object mappedObject, MemberInfo roadmapPropertyInfo)
        {
            object value = null;
            var treeOfMemberInfo = this.ObjectMapper.MapFieldFromObjectToRoadmapObject(roadmapPropertyInfo);
            if (treeOfMemberInfo != null && treeOfMemberInfo.Length > 0)
            {
                value = this.ObjectMapper.GetValueFromMappedObjectProperty(mappedObject, treeOfMemberInfo);
            }
            return value;
        }

        private void SetValueOnRoadmapObjectForProperty(object value, object roadmapObject, MemberInfo roadmapPropertyInfo)
        {
            roadmapPropertyInfo.SetValueOfCorrespondingObject(roadmapObject, value);
        }

        /// <summary>
        /// Used for the other direction: the value is written through the mapper's chain into the
        /// mapped object, and a member without a chain is left unset.
        /// </summary>
        private void SetValueOnMappedObjectForProperty(object value, object mappedObject, MemberInfo roadmapPropertyInfo)
        {
            var treeOfMemberInfos = this.ObjectMapper.MapFieldFromRoadmapObjectToObject(roadmapPropertyInfo);
            if (treeOfMemberInfos != null && treeOfMemberInfos.Length > 0) this.ObjectMapper.SetValueOnMappedObjectProperty(mappedObject, treeOfMemberInfos, value);
        }

        /// <summary>
        /// Builds a new list of the target member's type from the source list, taking each side's
        /// element type from its IList&lt;&gt; interface; elements are converted when a converter
        /// claims the roadmap element type and copied otherwise.
        /// </summary>
        private IList CreateListFromSourceForPropertyUsingMapping(IList listFromSource, MemberInfo roadmapPropertyInfo, ObjectMappingDirection mappingDirection)
        {
            IList newList = null;

            MemberInfo[] memberInfosInChain = (mappingDirection == ObjectMappingDirection.MapTo ? new MemberInfo[] { roadmapPropertyInfo } : this.ObjectMapper.MapFieldFromRoadmapObjectToObject(roadmapPropertyInfo));
            MemberInfo lastMemberInfo = memberInfosInChain?.LastOrDefault();
            if (lastMemberInfo != null)
            {
                var roadmapListType = roadmapPropertyInfo.GetUnderlyingType().GetArgumentTypeFromGenericInterface(typeof(IList<>));
                var mappedListType = lastMemberInfo.GetUnderlyingType().GetArgumentTypeFromGenericInterface(typeof(IList<>));
                // The array has exactly the source count: a source List<Foo> of 3 items mapped to
                // a Foo[] member fills a Foo[3] in source order and returns it as is, while an
                // IList<Foo> member receives that array wrapped in a ReadOnlyCollection<Foo>.
                Array arrayForMapped = Array.CreateInstance(mappedListType, listFromSource.Count);
                ICustomNestedTypeConverter nestedConverter = this.GetCustomConverterForType(roadmapListType);
                if (nestedConverter != null)
                {
                    arrayForMapped = Array.CreateInstance(mappedListType, listFromSource.Count);
                    for (int i = 0; i < listFromSource.Count; i++)
                    {
                        object valToSet = (mappingDirection == ObjectMappingDirection.MapTo ? nestedConverter.ConvertToNestedType(mappedListType, listFromSource[i]) : nestedConverter.ConvertFromNestedType(listFromSource[i]));
                        arrayForMapped.SetValue(valToSet, i);
                    }
                }
                else
                {
                    for (int i = 0; i < listFromSource.Count; i++)
                    {
                        // Without a converter, elements are stored as read, so each must already
                        // fit the target element type or Array.SetValue throws.
                        arrayForMapped.SetValue(listFromSource[i], i);
                    }
                }
                var listType = lastMemberInfo.GetUnderlyingType().GetArgumentTypeFromGenericInterface(typeof(IList<>));
                // Array targets get the array directly; a target a ReadOnlyCollection fits, such as
                // a list interface, gets one over the array; other list types are built by passing
                // the array to their constructor, which must accept one.
                if (lastMemberInfo.GetUnderlyingType().IsArray)
                {
                    newList = arrayForMapped;
                }
                else
                {
                    Type listImpl = typeof(ReadOnlyCollection<>).MakeGenericType(new Type[] { listType });
                    newList = lastMemberInfo.GetUnderlyingType().IsAssignableFrom(listImpl) ? (IList)Activator.CreateInstance(listImpl, new object[] { arrayForMapped }) : (IList)Activator.CreateInstance(lastMemberInfo.GetUnderlyingType(), new object[] { arrayForMapped });
                }
            }
            // Stays null only when there is no chain, which can happen only in the MapFrom
            // direction.
            return newList;
        }

        private bool DetermineIfTypeIsList(Type type)
        {
            return typeof(IList).IsAssignableFrom(type);
        }

        private bool DetermineIfTypeIsArray(Type type)
        {
            return type.IsArray;
        }

        private ICustomNestedTypeConverter GetCustomConverterForType(Type type)
        {
            ICustomNestedTypeConverter foundConverter = null;
            // Converters are tried in list order, and the first whose
            // DetermineIfTypeIsSpecifiedNestedType accepts the type wins; null means no converter
            // applies.
            foreach (ICustomNestedTypeConverter typeConverter in this.CustomTypeConverters)
            {
                if (typeConverter.DetermineIfTypeIsSpecifiedNestedType(type))
                {
                    foundConverter = typeConverter;
                    break;
                }
            }
            return foundConverter;
        }
    }
}
