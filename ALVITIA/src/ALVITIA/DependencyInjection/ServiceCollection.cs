using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reflection;
using ALVITIA.Ioc.Attributes;

namespace ALVITIA.DependencyInjection
{
    /// <summary>
    /// The services of one wrapper. The candidates are the non-abstract IService classes of the
    /// ALVITIA assembly and of every loaded assembly that references it; each is created once per
    /// wrapper on first request. Where several candidates fit, the one from the assembly registered
    /// last wins, so a caller's own implementation replaces a default of ALVITIA.
    /// </summary>
    public sealed class ServiceCollection
    {
        readonly Wrapper _wrapper;
        readonly object _lock = new object();
        readonly ImmutableArray<Assembly> _assemblies;
        ImmutableArray<Type> _candidates;
        readonly Dictionary<Type, IService> _instances = new Dictionary<Type, IService>();
        readonly List<IService> _loaded = new List<IService>();

        public ServiceCollection(Wrapper wrapper)
        {
            _wrapper = wrapper;

            var own = typeof(IService).Assembly;
            var own_name = own.GetName().Name;
            _assemblies = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a != own && a.GetReferencedAssemblies().Any(r => r.Name == own_name))
                .Prepend(own)
                .ToImmutableArray();
            _candidates = _assemblies
                .SelectMany(_getTypes)
                .Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && typeof(IService).IsAssignableFrom(t))
                .ToImmutableArray();
        }

        static IEnumerable<Type> _getTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        public T Get<T>(bool throw_if_missing) where T : class, IService
        {
            // Candidates are in assembly order, so the last fitting one comes from the assembly
            // registered last.
            var type = _candidates.LastOrDefault(t => typeof(T).IsAssignableFrom(t));
            if (type == null)
            {
                if (throw_if_missing)
                {
                    throw new InvalidOperationException($"No service implements {typeof(T).FullName}.");
                }
                return null;
            }
            return (T)_getInstance(type);
        }

        public IEnumerable<IService> GetMultiple(Func<Type, bool> func, bool throw_if_missing)
        {
            var results = _candidates.Where(func).Select(_getInstance).ToImmutableArray();
            if (results.IsEmpty && throw_if_missing)
            {
                throw new InvalidOperationException("No service passes the filter.");
            }
            return results;
        }

        IService _getInstance(Type type)
        {
            lock (_lock)
            {
                if (_instances.TryGetValue(type, out var service))
                {
                    return service;
                }

                service = (IService)Activator.CreateInstance(type, nonPublic: true);
                service.SetWrapper(_wrapper);
                _instances[type] = service;
                service.Load();
                _loaded.Add(service);
                return service;
            }
        }

        /// <summary>
        /// Unloads every loaded service, the last loaded first.
        /// </summary>
        public void Shutdown()
        {
            IService[] loaded;
            lock (_lock)
            {
                loaded = _loaded.AsEnumerable().Reverse().ToArray();
                _loaded.Clear();
            }
            foreach (var service in loaded)
            {
                try
                {
                    service.Unload();
                }
                catch (Exception e)
                {
                    global::Log.Fatal(e);
                }
            }
        }

        public IEnumerable<Assembly> GetRegisteredAssemblies()
        {
            return _assemblies;
        }

        public int GetRegisteredAssembliesCount()
        {
            return _assemblies.Length;
        }

        /// <summary>
        /// Takes every class that carries a <see cref="ServiceScopeAttribute"/> with this key and
        /// value out of this wrapper's candidates.
        /// </summary>
        public void ExcludeServiceScope(string key, string value)
        {
            lock (_lock)
            {
                _candidates = _candidates.RemoveAll(t => t.GetCustomAttributes<ServiceScopeAttribute>().Any(s => s.Key == key && s.Value == value));
            }
        }
    }
}
