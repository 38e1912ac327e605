using System;

namespace ALVITIA.Ioc.Attributes
{
    /// <summary>
    /// Marks a service class with a scope, so that <see cref="Wrapper.ExcludeServiceScope"/> can take
    /// it out of a wrapper's resolution.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class ServiceScopeAttribute : Attribute
    {
        public string Key { get; }
        public string Value { get; }

        public ServiceScopeAttribute(string key, string value)
        {
            Key = key;
            Value = value;
        }
    }
}
