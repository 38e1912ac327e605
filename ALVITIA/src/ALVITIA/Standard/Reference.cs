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
        internal static readonly WrapperResets Resets = new WrapperResets();

        public static void Reset(Wrapper wrapper, ReferenceFlags flags)
        {
            Resets.Run(wrapper.Id);
        }
    }

    /// <summary>
    /// Drops what the <see cref="ConcurrentCache{TKey, TValue}"/> instances hold for a wrapper that
    /// shuts down.
    /// </summary>
    public static class InternalCaches
    {
        internal static readonly WrapperResets Resets = new WrapperResets();

        public static void Reset(Wrapper wrapper)
        {
            Resets.Run(wrapper.Id);
        }
    }

    /// <summary>
    /// The actions that drop what per-wrapper values hold for one wrapper.
    /// </summary>
    internal sealed class WrapperResets
    {
        ImmutableArray<Action<WrapperIdentifier>> _resets = ImmutableArray<Action<WrapperIdentifier>>.Empty;

        public void Register(Action<WrapperIdentifier> reset)
        {
            ImmutableInterlocked.Update(ref _resets, r => r.Add(reset));
        }

        public void Run(WrapperIdentifier wrapper_id)
        {
            foreach (var reset in _resets)
            {
                reset(wrapper_id);
            }
        }
    }
}
