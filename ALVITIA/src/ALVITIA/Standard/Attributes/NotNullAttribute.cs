/*
 * Data-free marker attribute that may be placed only on properties.
 */
using System;

namespace ALVITIA.Standard.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class NotNullAttribute : Attribute
    {
        public NotNullAttribute()
        {
        }
    }
}
