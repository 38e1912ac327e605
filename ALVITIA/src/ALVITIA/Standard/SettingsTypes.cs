using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace ALVITIA.Standard
{
    /// <summary>
    /// A stored setting; null and empty text are the same empty value.
    /// </summary>
    public readonly struct SettingsValue : IEquatable<SettingsValue>
    {
        public static readonly SettingsValue Empty = new SettingsValue(string.Empty);

        readonly string _value;

        public SettingsValue(string value)
        {
            _value = value;
        }

        public static implicit operator SettingsValue(string value) => new SettingsValue(value);
        public static implicit operator string(SettingsValue value) => value._value ?? string.Empty;

        public static bool operator ==(SettingsValue left, SettingsValue right) => left.Equals(right);
        public static bool operator !=(SettingsValue left, SettingsValue right) => !left.Equals(right);

        public bool Equals(SettingsValue other) => (string)this == (string)other;
        public override bool Equals(object obj) => obj is SettingsValue other && Equals(other);
        public override int GetHashCode() => ((string)this).GetHashCode();
        public override string ToString() => this;
    }

    public enum SettingsStorage
    {
        Local,
        Database,
    }

    public enum SettingsPriority
    {
        Standard,
        Fallback,
    }

    /// <summary>
    /// The context values that a required app config entry is told apart by.
    /// </summary>
    public enum DifferentiatedParameters
    {
        Manufacturer,
        ModelCode,
        Language,
        UserCompany,
        UserRole,
    }

    /// <summary>
    /// Names the backend a value goes to; Differentiated may be null.
    /// </summary>
    public struct SettingsStorageParameters
    {
        public SettingsStorage Storage { get; set; }
        public SettingsPriority Priority { get; set; }
        public IReadOnlyCollection<DifferentiatedParameters> Differentiated { get; set; }

        public override string ToString() => $"{Storage}{Priority}";
    }

    public delegate bool SettingsModifyValueFunc(ref SettingsValue value);

    public static class Settings
    {
        /// <summary>
        /// Logs every settings access when set.
        /// </summary>
        public static bool DEBUG = false;
    }

    /// <summary>
    /// The settings of one wrapper, looked up through its backends in order.
    /// </summary>
    public interface ISettings
    {
        SettingsValue this[SettingsKey key] { get; set; }
        SettingsValue Get(SettingsKey key);
        void Set(SettingsKey key, SettingsValue value);
        void Set(SettingsKey key, SettingsValue value, SettingsStorageParameters p);
        bool TryGet(SettingsKey key, out SettingsValue value);
        void EnsureExists(SettingsKey key, Func<SettingsValue> value_func, SettingsStorageParameters p);
        SettingsValue GetOrEnsureExists(SettingsKey key, Func<SettingsValue> value_func, SettingsStorageParameters p);
        ImmutableArray<ISettingsBackend> GetBackends();
        void SetBackends(ImmutableArray<ISettingsBackend> value);
    }

    public interface ISettingsBackend
    {
        SettingsStorage Storage { get; }
        SettingsPriority Priority { get; }
        void EnsureInitialized();
        bool CheckExists(SettingsKey key);
        bool EnsureExists(SettingsKey key, SettingsValue value, SettingsStorageParameters p);
        void Set(SettingsKey key, SettingsValue value, SettingsStorageParameters p);
        void Unset(SettingsKey key);
        bool TryGet(SettingsKey key, out SettingsValue value);
    }

    /// <summary>
    /// The storage paths of a wrapper; see <see cref="Services.StoragePathService"/>.
    /// </summary>
    public interface IStoragePathService : IService
    {
        string GetInternalAppDirectory();
        string GetAppSubdirectory();
    }
}
