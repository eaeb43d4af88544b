/*
 * Declares a marker attribute that carries no data; no AttributeUsage limits where it can be
 * applied.
 */
using System;

namespace ValneTia.Database.ObjectFlagging
{
    public class QueryableAttribute : Attribute
    {
        public QueryableAttribute()
        {            
        }
    }
}
