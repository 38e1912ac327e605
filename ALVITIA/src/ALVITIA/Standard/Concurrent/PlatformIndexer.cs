using System;
using System.Collections.Concurrent;

namespace ALVITIA.Standard.Concurrent
{
    /// <summary>
    /// One value per wrapper, made by the function on first read and replaced by the setter;
    /// <see cref="Reference.Reset"/> drops the value of a wrapper.
    /// </summary>
    public sealed class PlatformIndexer<T>
    {
        readonly Func<Wrapper, T> _factory;
        readonly ConcurrentDictionary<WrapperIdentifier, T> _values = new ConcurrentDictionary<WrapperIdentifier, T>();

        public PlatformIndexer(Func<Wrapper, T> factory)
        {
            _factory = factory;
            Reference.Resets.Register(wrapper_id => _values.TryRemove(wrapper_id, out _));
        }

        public T this[Wrapper wrapper]
        {
            get => _values.GetOrAdd(wrapper.Id, _ => _factory(wrapper));
            set => _values[wrapper.Id] = value;
        }
    }
}
