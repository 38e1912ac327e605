/*
 * Each Wrapper is a numbered instance that owns a service collection, a log message buffer and a
 * set of keyed shutdown callbacks, and it adds itself to Wrappers when constructed. Service
 * lookups go to the collection: Get passes true, TryGet passes false, and the out overload reports
 * whether the result was non-null. Shutdown runs the callbacks, marks the instance as not alive,
 * shuts down the services, resets this instance's references and caches, and removes it from
 * Wrappers last.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Reflection;
using ALVITIA.DependencyInjection;
using ALVITIA.Standard;

public sealed class Wrapper
{
	readonly ServiceCollection		_services;

	readonly AtomicArray<Message>	_messages = new ();
	bool							_is_alive;
	/// <summary>
	/// The (type, id) key lets a caller remove its own callback later with the same pair.
	/// </summary>
	readonly AtomicDictionary<(Type, string), Action<Wrapper>> _shutdown_functions = new ();

	/// <summary>
	/// This is shared by every instance, and each constructor pre-increments it.
	/// </summary>
	static WrapperIdentifier _max_id;
	public WrapperIdentifier Id;

	public object _lockLogMessages = new ();

	//-----------------------------------------------------
	// Wrapper

	public Wrapper()
	{
		Id			= ++_max_id;
		_is_alive	= true;
		// The collection gets this instance as its owner before Wrappers can see the wrapper.
		_services	= new (this);

		Wrappers.AddWrapper(this);
	}

	public void Shutdown()
	{
		// Iterates an immutable snapshot, and a callback that throws is logged so the remaining
		// callbacks still run.
		foreach (var s_func in _shutdown_functions.ImmutableDictionary.Values)
		{
			try
			{
				s_func(this);
			}
			catch (Exception e)
			{
				global::Log.Fatal(e);
			}
		}
		_shutdown_functions.Clear();

		// Callbacks run while IsAlive is still true, and it becomes false just before the services
		// shut down.
		_is_alive = false;
		_services.Shutdown();

		Reference.Reset(this, ReferenceFlags.RESET_AFTER_SYNC);
		InternalCaches.Reset(this);

		// This is the last step, so LatestInstance falls back to the most recent earlier wrapper
		// that is still registered.
		Wrappers.RemoveWrapper(this);
	}

	public bool IsAlive
	{
		get
		{
			return _is_alive;
		}
	}

	public ServiceCollection Services
	{
		get
		{
			return _services;
		}
	}

	public Action LogMessageReceived {get;set;}

	public void AddShutdownFunction(Type type, string id, Action action)
	{
		// Wraps the parameterless action, so both overloads store the same delegate type.
		_shutdown_functions.Add((type, id), _ => {action();});
	}

	public void AddShutdownFunction(Type type, string id, Action<Wrapper> action)
	{
		_shutdown_functions.Add((type, id), action);
	}

	public void RemoveShutdownFunction(Type type, string id)
	{
		_shutdown_functions.Remove((type, id));
	}

	public IEnumerable<Assembly> GetRegisteredAssemblies()
	{
		return _services.GetRegisteredAssemblies();
	}

	public int GetRegisteredAssembliesCount()
	{
		return _services.GetRegisteredAssembliesCount();
	}

	public void ExcludeServiceScope(string key, string value)
	{
		_services.ExcludeServiceScope(key, value);
	}

	//-----------------------------------------------------
	// Services

	public T Get<T>() where T : class, IService
	{
		return Services.Get<T>(true);
	}

	public T TryGet<T>() where T : class, IService
	{
		return Services.Get<T>(false);
	}

	public bool TryGet<T>(out T result) where T : class, IService
	{
		result							= Services.Get<T>(false);
		return result != null;
	}

	public IEnumerable<IService> GetMultiple(Func<Type, bool> func)
	{
		return Services.GetMultiple(func, true);
	}

	//-----------------------------------------------------
	// Logging/Messaging

	public void Log(string level, string text)
	{
		_messages.Add(new  ()
		{
			Level							= level,
			Text							= text,
		});

		// The handler is invoked after the message is stored, so it can read the message with
		// PeekLogMessages.
		LogMessageReceived?.Invoke();
	}

	public ImmutableArray<Message> PeekLogMessages()
	{
		return _messages.ImmutableArray;
	}

	public ImmutableArray<Message> DumpLogMessages()
	{
		// The snapshot is taken before Clear, so the returned array still holds the messages.
		var results						= _messages.ImmutableArray;
		_messages.Clear();
		return results;
	}

	public struct Message
	{
		public string Level				{get;set;}
		public string Text				{get;set;}
	}

	//-----------------------------------------------------
	// Properties

	public AuthenticationInfo AuthenticationDetails
	{
		get
		{
			return Platform.AuthenticationDetails[this];
		}
	}

	public HardwareGraphicsInfo HardwareGraphicsDetails
	{
		get
		{
			return Platform.HardwareGraphicsDetails[this];
		}
	}
	
	public static implicit operator WrapperIdentifier(Wrapper a)
	{
		return a.Id;
	}
}
