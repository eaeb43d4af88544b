using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using ValneTia.Common.ExtensionMethods;
using ValneTia.Common.HelperObjects;
using ValneTia.PCLHelpers;

namespace ValneTia.ObjectMapping.ImmutableObjects
{
    /// <summary>
    /// A builder whose public properties are copied, by name, onto a new T made through T's
    /// non-public parameterless constructor; T's own (private) setters run, so their checks apply.
    /// A list becomes the read-only collection T holds.
    /// </summary>
    public abstract class ImmutableObjectBuilder<T> : IBuilder<T>
    {
        public T Build()
        {
            var obj = (T)PrivateActivator.CreateInstance(typeof(T), true);
            foreach (PropertyInfo source in BuilderProperties())
            {
                PropertyInfo target = typeof(T).GetProperty(source.Name);
                if (target == null) continue;
                object value = source.GetValue(this, null);
                if (value is IList && target.PropertyType.IsGenericType && target.PropertyType.GetGenericTypeDefinition() == typeof(ReadOnlyCollection<>))
                    value = Activator.CreateInstance(target.PropertyType, CopyList((IList)value, target.PropertyType));
                target.SetValueOfCorrespondingObject(obj, value);
            }
            return obj;
        }

        public void LoadFromObject(T obj)
        {
            foreach (PropertyInfo target in BuilderProperties())
            {
                PropertyInfo source = typeof(T).GetProperty(target.Name);
                if (source == null) continue;
                object value = source.GetValue(obj, null);
                if (value is IList && target.PropertyType.IsGenericType && target.PropertyType.GetGenericTypeDefinition() == typeof(List<>))
                    value = CopyList((IList)value, target.PropertyType);
                target.SetValue(this, value, null);
            }
        }

        object IBuilder.Build()
        {
            return Build();
        }

        void IBuilder.LoadFromObject(object obj)
        {
            LoadFromObject((T)obj);
        }

        private IEnumerable<PropertyInfo> BuilderProperties()
        {
            return GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0);
        }

        /// <summary>
        /// A new List of the element type that listType (a List, array or read-only collection) holds.
        /// </summary>
        private static IList CopyList(IList source, Type listType)
        {
            Type elementType = listType.GetArgumentTypeFromGenericInterface(typeof(IList<>));
            var copy = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
            foreach (object item in source) copy.Add(item);
            return copy;
        }
    }
}
