/*
 * Reflection helpers that read or write a field or property, through its MemberInfo, on a given
 * object, and report a member's value type. PushRange is a separate helper that pushes a sequence
 * onto a stack in order. Property reads look the property up again by name on the object's runtime
 * type. Property writes search from the runtime type up through its base types until they find a
 * writable property of that name. The result is cached per runtime type and name in a shared
 * dictionary guarded by a lock.
 */
using System;
using System.Reflection;
using System.Collections.Generic;

namespace ValneTia.Common.ExtensionMethods
{
    public static class MemberInfoExtension
    {
        /// <summary>
        /// Shared across threads; every read and store goes through lock(memberMap).
        /// </summary>
        private static Dictionary<MemberInfoAndName, PropertyInfo> memberMap = new Dictionary<MemberInfoAndName, PropertyInfo>();

        public static void PushRange<T>(this Stack<T> stack, IEnumerable<T> range)
        {
            // The last element of range ends up on top of the stack.
            foreach(T r in range)
            {
                stack.Push(r);
            }
        }
        public static object GetValueOfCorrespondingObject(this MemberInfo member, Object obj)
        {
            // Public and non-public instance members are both searched.
            BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.FlattenHierarchy;
            object outputProperty = null;
            PropertyInfo prop = member as PropertyInfo;
            FieldInfo field = member as FieldInfo;
            if (prop != null)
            {
                var p = obj.GetType().GetProperty(member.Name, flags);
                outputProperty = p.GetValue(obj,null);
            }
            else if( field != null )
            {
                // Fields use the given FieldInfo directly, without a new lookup by name.
                outputProperty = field.GetValue(obj);
            }
            else
            {
                throw new ArgumentException("Unsupported for current MemberInfo type.");
            }
            return outputProperty;
        }

        public static void SetValueOfCorrespondingObject(this MemberInfo member, Object obj, object value)
        {
            BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.FlattenHierarchy;
            PropertyInfo prop = member as PropertyInfo;
            FieldInfo field = member as FieldInfo;
            if (prop != null)
            {
                PropertyInfo propToSearch = null;
                // The cache is keyed by the object's runtime type and the member's name, not by
                // the MemberInfo itself.
                MemberInfoAndName infoAndName = new MemberInfoAndName( obj.GetType() , member.Name );
                lock(memberMap)
                {
                    if (memberMap.ContainsKey(infoAndName))
                    {
                        propToSearch = memberMap[infoAndName];
                    }
                }
                // The lookup and the store are separate lock blocks. Two threads may both run the
                // search, and the later store overwrites the earlier one.
                if( propToSearch == null )
                {
                    Type objType = obj.GetType();
                    propToSearch = objType.GetProperty(member.Name, flags);
                    // Climbs through base types while the property found has no setter, for
                    // example a get-only override whose base declares a setter. Reaching a base
                    // type with no property of that name ends the climb with an exception.
                    while( !propToSearch.CanWrite && objType.BaseType != null )
                    {
                        objType = objType.BaseType;
                        propToSearch = objType.GetProperty(member.Name, flags);

                        if (propToSearch == null)
                            throw new Exception("Property '" + member.Name + "' not writable on type '" + obj.GetType().Name + "'.");
                    }
                    lock(memberMap)
                    {
                        memberMap[infoAndName] = propToSearch;
                    }
                }
                propToSearch.SetValue(obj, value, null);
            }
            else if( field != null )
            {
                ((FieldInfo)(member)).SetValue(obj, value);
            }
            else
            {
                throw new System.ArgumentException("Unsupported field type");
            }
        }

        private class MemberInfoAndName
        {
            public Type info;
            public string name;

            public MemberInfoAndName(Type info, string name)
            {
                this.info = info;
                this.name = name;
            }
            /// <summary>
            /// Keys are equal when both the type and the name match; the name comparison is
            /// ordinal.
            /// </summary>
            public override bool Equals(object obj)
            {
                MemberInfoAndName other = obj as MemberInfoAndName;
                if (other != null)
                    return other.info.Equals(this.info) && other.name.Equals(this.name);
                else
                    return false;
            }

            public override int GetHashCode()
            {
                // Sums the two hash codes, which stays consistent with Equals because equal keys
                // have equal parts.
                return this.info.GetHashCode() + this.name.GetHashCode();
            }
        }

        public static Type GetUnderlyingType(this MemberInfo member)
        {
            Type type=null;

            PropertyInfo prop = member as PropertyInfo;
            FieldInfo field = member as FieldInfo;
            EventInfo evt = member as EventInfo;
            MethodInfo meth = member as MethodInfo;
            // An event reports its handler delegate type and a method its return type. Any other
            // kind of member, such as a constructor or a nested type, is rejected.
            if (evt != null)
                type = evt.EventHandlerType;
            else if (field != null)
                type = field.FieldType;
            else if (meth != null)
                type = meth.ReturnType;
            else if (prop != null)
                type = prop.PropertyType;
            else
            {
                throw new ArgumentException("Input MemberInfo must be of type EventInfo, FieldInfo, MethodInfo, or PropertyInfo");
            }
            return type;


        }
    }
}
