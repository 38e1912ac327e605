using System;
using System.Collections.Immutable;

namespace ALVITIA.Standard
{
    [Flags]
    public enum ReferenceFlags
    {
        None = 0,
        RESET_AFTER_SYNC = 1,
    }

    /// <summary>
    /// Drops what the per-wrapper values (<see cref="Concurrent.PlatformIndexer{T}"/>) hold for a
    /// wrapper that shuts down.
    /// </summary>
    public static class Reference
    {
        static ImmutableArray<Action<WrapperIdentifier>> _resets = ImmutableArray<Action<WrapperIdentifier>>.Empty;

        internal static void Register(Action<WrapperIdentifier> reset)
        {
            ImmutableInterlocked.Update(ref _resets, r => r.Add(reset));
        }

        public static void Reset(Wrapper wrapper, ReferenceFlags flags)
        {
            foreach (var reset in _resets)
            {
                reset(wrapper.Id);
            }
        }
    }

    /// <summary>
    /// Drops what the <see cref="ConcurrentCache{TKey, TValue}"/> instances hold for a wrapper that
    /// shuts down.
    /// </summary>
    public static class InternalCaches
    {
        static ImmutableArray<Action<WrapperIdentifier>> _resets = ImmutableArray<Action<WrapperIdentifier>>.Empty;

        internal static void Register(Action<WrapperIdentifier> reset)
        {
            ImmutableInterlocked.Update(ref _resets, r => r.Add(reset));
        }

        public static void Reset(Wrapper wrapper)
        {
            foreach (var reset in _resets)
            {
                reset(wrapper.Id);
            }
        }
    }
}
