/*
 * Keeps the registered wrappers in the order they were added, as an immutable array, and keeps the
 * last one added that is still registered.
 */
using System.Collections.Immutable;
using System.Linq;

public static class Wrappers
{
	static ImmutableArray<Wrapper>	_instances				= ImmutableArray<Wrapper>.Empty;
	static Wrapper					_instance_latest;

	internal static void AddWrapper(Wrapper wrapper)
	{
		_instances = _instances.Add(wrapper);

		_instance_latest = _instances.LastOrDefault();
	}

	internal static void RemoveWrapper(Wrapper wrapper)
	{
		_instances = _instances.Remove(wrapper);

		// Becomes null once the last wrapper is removed.
		_instance_latest = _instances.LastOrDefault();
	}

	public static Wrapper LatestInstance
	{
		get
		{
			return _instance_latest;
		}
	}

	public static ImmutableArray<Wrapper> Instances
	{
		get
		{
			return _instances;
		}
	}
}
