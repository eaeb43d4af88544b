/*
 * Marker with no data; ReflectionConverter leaves out any property or field that carries it.
 */
using System;

namespace ValneTia.ObjectMapping
{
    public class IgnoreObjectPropertyMappingAttribute : Attribute
    {
        public IgnoreObjectPropertyMappingAttribute()
        {
        }
    }
}
