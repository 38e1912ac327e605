/*
 * Stores string key-value settings across four backends, each identified by a storage kind and a
 * priority, all of them persisting to disk. SettingsImpl creates the backends lazily on first use.
 * It reads by asking each backend in order and taking the first hit, and writes to the backend
 * whose storage and priority match the given parameters. Each backend keeps an in-memory
 * dictionary in front of one file per key, named from a hash of the key, plus a set of keys known
 * to have no file. Disk reads and writes retry with growing delays, and the database fallback
 * backend also logs a config request when it creates a key.
 */
using System;
using System.IO;
using ALVITIA;
using System.Collections.Generic;
using ALVITIA.Logging;
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using ALVITIA.Ioc;
using System.Threading;
using System.Linq;
using System.Reactive;
using System.Text;
using System.Security.Cryptography;
using System.Reactive.Linq;
using System.Reactive.Disposables;


namespace ALVITIA.Standard {
    //--- Classes ---
    internal sealed class SettingsImpl : ISettings {
        //--- Fields ---
        readonly Wrapper _wrapper;

        /// <summary>
        /// Double-checked flag: read outside the lock, re-checked inside, so the backends are built
        /// and initialized once.
        /// </summary>
        bool _is_initialized = false;
        ImmutableArray<ISettingsBackend> _backends;

        readonly object _lock_initialized = new object();

        //--- Constructors ---
        internal SettingsImpl(Wrapper wrapper) {
            _wrapper = wrapper;
        }

        //--- Methods ---
        void _ensureInitialized() { 
            if(!_is_initialized) {
                lock(_lock_initialized) {
                    if(!_is_initialized) {
                        // Array order is lookup order: Database/Standard, Local/Standard,
                        // Database/Fallback, then Local/Fallback, so a standard value hides a
                        // fallback one; each backend writes under its own folder.
                        _backends = ImmutableArray.ToImmutableArray(new ISettingsBackend[]{ 
                            new StandardDatabaseSettingsBackend(_wrapper), 
                            new StandardDiskSettingsBackend(_wrapper), 
                            new FallbackDatabaseSettingsBackend(_wrapper), 
                            new FallbackDiskSettingsBackend(_wrapper), 
                        });
                        foreach(var backend in _backends) {
                            backend.EnsureInitialized();
                        }
                        // Set after every backend's EnsureInitialized returned; a backend whose
                        // init throws only logs it and retries on its next use, so this flag does
                        // not depend on it.
                        _is_initialized=true;
                    }
                }
            }
        }

        public SettingsValue this[SettingsKey key]
        {
            get
            {
                return Get(key);
            }
            set
            {
                Set(key, value);
            }
        }

        public SettingsValue GetOrEnsureExists(SettingsKey key, Func<SettingsValue> value_func, SettingsStorageParameters p)
        {
            {
                SettingsValue value;
                if(TryGet(key, out value)) {
                    return value;
                }
            }

            {
                // Reached only on a miss; the computed value is captured in a constant delegate so
                // EnsureExists cannot run value_func a second time, and it is returned even if no
                // backend matches p and nothing is stored.
                var value=value_func();
                EnsureExists(key, () => value, p);
                return value;
            }

        }
        public void EnsureExists(SettingsKey key, Func<SettingsValue> value_func, SettingsStorageParameters p) {
            _ensureInitialized();
            // If any backend already has the key, whatever its storage or priority, nothing is
            // written and value_func is never called.
            for(int i = 0;i<_backends.Length;++i) {
                var backend = _backends[i];
                if(backend.CheckExists(key)) {
                    return;
                }
            }
            {
                var value = value_func();
                // Only the first backend with exactly matching storage and priority receives the
                // value; with the default backends, Local or Database storage with Standard or
                // Fallback priority always finds one, so the warning needs other parameters or a
                // replaced backend list.
                for(int i = 0;i<_backends.Length;++i) {
                    var backend = _backends[i];
                    if(backend.Storage==p.Storage && backend.Priority==p.Priority) {
                        backend.EnsureExists(key, value, p);
                        return;
                    }
                }
                Log.Warning($"The existence of a setting could not be ensured: key = {key}, value = {value}, p = {p}");
            }
        }
        public SettingsValue Get(SettingsKey key) {
            _ensureInitialized();
            SettingsValue value;
            if(!TryGet(key, out value)) {
                // A missing key yields SettingsValue.Empty instead of an exception.
                return SettingsValue.Empty;
            }
            return value;
        }
        public void Set(SettingsKey key, SettingsValue value) {
            _ensureInitialized();
            // The short overload targets Local/Standard, which is StandardDiskSettingsBackend by
            // default.
            Set(key, value, new SettingsStorageParameters{ Storage = SettingsStorage.Local, Priority = SettingsPriority.Standard });            
        }
        public void Set(SettingsKey key, SettingsValue value, SettingsStorageParameters p) {
            _ensureInitialized();
            for(int i = 0;i<_backends.Length;++i) {
                var backend = _backends[i];
                if(backend.Storage==p.Storage && backend.Priority==p.Priority) {
                    backend.Set(key, value, p);
                    return;
                }
            }
            // When no backend matches the parameters, the value is written to every backend rather
            // than dropped.
            for(int i = 0;i<_backends.Length;++i) {
                var backend = _backends[i];
                backend.Set(key, value, p);
            }
        }

        public bool TryGet(SettingsKey key, out SettingsValue value) {
            _ensureInitialized();
            // First hit wins in array order; a disk backend may read its file here on a cache
            // miss.
            for(int i = 0;i<_backends.Length;++i) {
                var backend = _backends[i];
                if(backend.TryGet(key, out value)) {
                    return true;
                }
            }
            value=SettingsValue.Empty;
            return false;
        }

        public ImmutableArray<ISettingsBackend> GetBackends() {
            _ensureInitialized();
            return _backends;
        }
        /// <summary>
        /// The defaults are still built and initialized first, then replaced; each new backend is
        /// initialized before use.
        /// </summary>
        public void SetBackends(ImmutableArray<ISettingsBackend> value) {
            _ensureInitialized();
            _backends=value;
            foreach(var backend in _backends) {
                backend.EnsureInitialized();
            }
        }
    }
    public abstract class BaseSettingsBackend : ISettingsBackend {

        public abstract SettingsStorage Storage { get; }
        public abstract SettingsPriority Priority { get; }

        /// <summary>
        /// Cache of keys to string values; SettingsKey and SettingsValue go in and out through
        /// their string conversions.
        /// </summary>
        readonly Dictionary<string, string> _data = new Dictionary<string, string>();
        protected readonly Wrapper _wrapper;

        bool _is_initialized = false;

        readonly object _lock = new object();
        readonly object _lock_initialized = new object();

        public BaseSettingsBackend(Wrapper wrapper) {
            _wrapper = wrapper;
        }

        /// <summary>
        /// Holding _lock during init serializes it with reads and writes; _lock_initialized guards
        /// the double-checked flag.
        /// </summary>
        public void EnsureInitialized() {
            lock(_lock) {
                _ensureInitialized();
            }
        }
        void _ensureInitialized() {
            if(!_is_initialized) {
                lock(_lock_initialized) {
                    if(!_is_initialized) {
                        // A throwing _initialize leaves the flag false, so the next call to any
                        // member retries it; the exception is only logged.
                        try {
                            _initialize();
                            _is_initialized=true;
                        }
                        catch(Exception ex) {
                            Log.Fatal(ex);
                        }
                    }
                }
            }
        }
        protected abstract void _initialize();
        public virtual bool CheckExists(SettingsKey key) {
            lock(_lock) {
                _ensureInitialized();
                return _data.ContainsKey(key);
            }
        }
        /// <summary>
        /// Returns true when the key was already present and false when this call stored it; in the
        /// disk subclasses CheckExists can load from file, so a key present only on disk counts as
        /// existing.
        /// </summary>
        public virtual bool EnsureExists(SettingsKey key, SettingsValue value, SettingsStorageParameters p) {
            if(CheckExists(key)) {
                return true;
            }
            Set(key, value, p);
            return false;
        }
        public virtual void Set(SettingsKey key, SettingsValue value, SettingsStorageParameters p) {
            lock(_lock) {
                _ensureInitialized();
                _data[key]=value;
                // Debug mode dumps this backend's whole cache on each write, unset and read.
                if(Settings.DEBUG) {
                    Log.RemoveLater($"{Storage} {Priority} "+_data.Select(t => $"{t.Key}=>{t.Value}").Join(";"));
                }
            }
        }
        public virtual void Unset(SettingsKey key) {
            lock(_lock) {
                _ensureInitialized();
                _data.Remove(key);
                if(Settings.DEBUG) {
                    Log.RemoveLater($"{Storage} {Priority} "+_data.Select(t => $"{t.Key}=>{t.Value}").Join(";"));
                }
            }
        }
        public virtual bool TryGet(SettingsKey key, out SettingsValue value) {
            lock(_lock) {
                _ensureInitialized();
                if(Settings.DEBUG) {
                    Log.RemoveLater($"{Storage} {Priority} "+_data.Select(t => $"{t.Key}=>{t.Value}").Join(";"));
                }
                {
                    string ret_value;
                    if(_data.TryGetValue(key, out ret_value)) {
                        value=ret_value;
                        return true;
                    }
                }
                value=SettingsValue.Empty;
                return false;
            }
        }
    }
    /// <summary>
    /// Adds file persistence beneath the in-memory cache: each key maps to one file, and keys
    /// confirmed to have no file are remembered so repeated misses skip the disk.
    /// </summary>
    public abstract class BaseDiskSettingsBackend : BaseSettingsBackend {
        protected string _base_path;

        readonly object _lock = new object();

        /// <summary>
        /// Negative cache; replaced as a whole immutable set on each change, with a key removed
        /// when it is set and added when it is unset or not found.
        /// </summary>
        ImmutableHashSet<string> _not_existing_keys = ImmutableHashSet<string>.Empty;

        public BaseDiskSettingsBackend(Wrapper wrapper) : base(wrapper) { }
        protected override void _initialize() {
            // Each backend gets its own folder named from storage and priority, e.g.
            // settings/LocalStandard under the internal app directory.
            _base_path=Path.Combine(_wrapper.Get<IStoragePathService>().GetInternalAppDirectory(), "settings", $"{Storage}{Priority}");
        }
        protected virtual string[] _getPaths(SettingsKey key) {
            string filename;
            using SHA256 sha = SHA256.Create();
            // The file name is the first eight bytes of the SHA-256 of the key's ASCII bytes, read
            // as a UInt64 in platform byte order and written in decimal.
            filename = BitConverter.ToUInt64(sha.ComputeHash(Encoding.ASCII.GetBytes(key.Key)), 0).ToString();
            return new string[] { Path.Combine(_base_path, filename) };
        }
        public override void Set(SettingsKey key, SettingsValue value, SettingsStorageParameters p) {
            if(Settings.DEBUG) {
                Log.Debug($"Set: {key} => {value} {Environment.StackTrace}");
            }
            bool value_has_changed;
            {
                // Compares with the current value, possibly loaded from disk, so writing an
                // unchanged value touches neither the cache nor the file.
                if(TryGet(key, out SettingsValue old_value)) {
                    value_has_changed=old_value!=value;
                }
                else {
                    value_has_changed=true;
                }
            }
            if(value_has_changed) {
                base.Set(key, value, p);
                _not_existing_keys=_not_existing_keys.Remove(key);
                string[] paths = _getPaths(key);
                bool success = false;
                // Up to 30 attempts; before attempt i (from 1) it sleeps 50*(i+1) ms, i.e. 100,
                // 150, … 1500 ms, about 23.2 s in total if all fail. The attempt index is passed
                // on to the save helper.
                for(int i = 0;!success && i<30;++i) {
                    if(i!=0)
                        Thread.Sleep(TimeSpan.FromMilliseconds(50*(i+1)));
                    lock(_lock) {
                        SettingsFileHelper.Save(_wrapper, key, value, paths, i, out success);
                    }
                }
            }
        }
        public override void Unset(SettingsKey key) {
            if(Settings.DEBUG) {
                Log.Debug($"Unset: {key} {Environment.StackTrace}");
            }
            // The key leaves the cache and is marked absent before any file is deleted, so reads
            // report it missing at once.
            base.Unset(key);
            _not_existing_keys=_not_existing_keys.Add(key);
            string[] _paths = _getPaths(key);
            bool success = false;
            for(int i = 0;!success && i<30;++i) {
                if(i!=0)
                    Thread.Sleep(TimeSpan.FromMilliseconds(50*(i+1)));
                lock(_lock) {
                    // An attempt succeeds only if no delete threw; failures retry with the same
                    // growing delay as Set.
                    success=true;
                    foreach(var path in _paths) {
                        try {
                            File.Delete(path);
                        }
                        catch(Exception ex) {
                            Log.Warning(ex);
                            success=false;
                        }
                    }
                }
            }
        }
        public override bool CheckExists(SettingsKey key) {
            if(Settings.DEBUG) {
                Log.Debug($"CheckExists: {key}");
            }
            // A cache miss falls through to TryGet, which may read the file and, when found, fills
            // the cache.
            if(base.CheckExists(key)) {
                return true;
            }
            if(TryGet(key, out _)) {
                return true;
            }
            return false;
        }
        public override bool TryGet(SettingsKey key, out SettingsValue ret_value) {
            if(Settings.DEBUG) {
                Log.Debug($"TryGet: {key}");
            }
            if(base.TryGet(key, out ret_value)) {
                return true;
            }
            // A key known to have no file is answered as absent without touching the disk.
            if(_not_existing_keys.Contains(key)) {
                ret_value=SettingsValue.Empty;
                return false;
            }
            string[] _paths = _getPaths(key);
            bool success = false;
            string value = null;
            for(int i = 0;!success && i<30;++i) {
                if(i!=0)
                    Thread.Sleep(TimeSpan.FromMilliseconds(50*(i+1)));
                lock(_lock) {
                    if(!success) {
                        try {
                            SettingsFileHelper.Load(_wrapper, _paths, i, out string value_, out SettingsFileHelper.LoadStringResult result);
                            // A read string or an empty file counts as found; an unknown error, a
                            // missing file or a corrupt file ends the retries as not found; any
                            // other result, or a thrown exception, retries after the delay.
                            switch(result) {
                            case SettingsFileHelper.LoadStringResult.STRING_SUCCESS:
                            case SettingsFileHelper.LoadStringResult.FILE_IS_EMPTY:
                                value=value_;
                                success=true;
                                break;
                            case SettingsFileHelper.LoadStringResult.UNKNOWN_ERROR:
                            case SettingsFileHelper.LoadStringResult.FILE_DOES_NOT_EXIST:
                            case SettingsFileHelper.LoadStringResult.STRING_DESERIALIZATION_FAILED_FILE_CORRUPTED:
                                value=null;
                                success=true;
                                break;
                            default:
                                break;
                            }
                        }
                        catch(Exception ex) {
                            Log.Fatal(ex);
                        }
                    }
                }
            }
            // Found values are cached through base.Set, bypassing this class's Set so nothing is
            // written back to disk; misses join the negative cache.
            ret_value=value;
            if(value!=null) {
                base.Set(key, ret_value, default); //default is okay, because we don't want parameter information from the caller.
            }
            else {
                _not_existing_keys=_not_existing_keys.Add(key);
            }
            return value!=null;
        }




    }

    public sealed class StandardDiskSettingsBackend : BaseDiskSettingsBackend {
        public override SettingsStorage Storage => SettingsStorage.Local;
        public override SettingsPriority Priority=> SettingsPriority.Standard;
        public StandardDiskSettingsBackend(Wrapper wrapper) : base(wrapper) { }
    }
    public sealed class FallbackDiskSettingsBackend : BaseDiskSettingsBackend {
        public override SettingsStorage Storage => SettingsStorage.Local;
        public override SettingsPriority Priority => SettingsPriority.Fallback;
        public FallbackDiskSettingsBackend(Wrapper wrapper) : base(wrapper) { }
    }
    public sealed class StandardDatabaseSettingsBackend : BaseDiskSettingsBackend {
        public override SettingsStorage Storage => SettingsStorage.Database;
        public override SettingsPriority Priority=> SettingsPriority.Standard;
        public StandardDatabaseSettingsBackend(Wrapper wrapper) : base(wrapper) { }
    }
    public sealed class FallbackDatabaseSettingsBackend : BaseDiskSettingsBackend {
        public override SettingsStorage Storage => SettingsStorage.Database;
        public override SettingsPriority Priority => SettingsPriority.Fallback;
        public FallbackDatabaseSettingsBackend(Wrapper wrapper) : base(wrapper) { }
        /// <summary>
        /// Acts like the base EnsureExists; when the key had to be created, it also logs at state
        /// level a config request with the app name, key and value, plus the manufacturer, model
        /// code, language, user company or role for each entry listed in p.Differentiated.
        /// </summary>
        public override bool EnsureExists(SettingsKey key, SettingsValue value, SettingsStorageParameters p) {
            bool result = base.EnsureExists(key, value, p);
            if(!result) {
                // User, language and hardware details are fetched for every newly created key,
                // even when p.Differentiated is null and none of them is logged.
                var user = _wrapper.GetCurrentUser();
                var user_company = user.user_companies.DefaultValue;
                var user_role = user.user_roles.DefaultValue;
                var app_name = Platform.ApplicationDetails.AppNameShort;
                var language = _wrapper.GetLanguage();
                var manufacturer = Platform.HardwareDetails.Manufacturer;
                var model_code = Platform.HardwareDetails.ModelCode;
                var add_params = new Dictionary<string, string> {
                    ["app_config_app_name"]=app_name,
                    ["app_config_key"]=key,
                    ["app_config_value"]=value,
                };
                if(p.Differentiated!=null) {
                    if(p.Differentiated.Contains(DifferentiatedParameters.Manufacturer)) {
                        add_params["app_config_manufacturer"]=manufacturer;
                    }
                    if(p.Differentiated.Contains(DifferentiatedParameters.ModelCode)) {
                        add_params["app_config_model_code"]=model_code;
                    }
                    if(p.Differentiated.Contains(DifferentiatedParameters.Language)) {
                        add_params["app_config_language"]=language;
                    }
                    if(p.Differentiated.Contains(DifferentiatedParameters.UserCompany)) {
                        add_params["app_config_user_company"]=user_company;
                    }
                    if(p.Differentiated.Contains(DifferentiatedParameters.UserRole)) {
                        add_params["app_config_user_role"]=user_role;
                    }
                }
                Log.State($"Require App Config: {add_params.Select(rp => $"{rp.Key} = {rp.Value}").Join(", ")}");
            }
            return result;
        }
    }
}
