using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using ALVITIA.Ioc.Attributes;
using ALVITIA.Standard;
using ALVITIA.Standard.Services;
using Xunit;

// The library keeps process-wide state (Platform, Wrappers, Log), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ALVITIA.Tests
{
    /// <summary>
    /// The app as the tests declare it to the library.
    /// </summary>
    public sealed class TestApp : IApplicationInfo
    {
        public string AppNameShort { get; set; } = "Scan-v3";
        public bool IsExtendedSupportRelease { get; set; }
        public ImmutableArray<Server> StaticServers { get; set; } = ImmutableArray<Server>.Empty;
        public IReadOnlyList<Server> GetStaticServers() => StaticServers;
        public ServerCollection GetServerCollection() => new ServerCollection(StaticServers);
    }

    /// <summary>
    /// The app's own translation: "#key" becomes "KEY", other texts stay. It replaces
    /// NullTranslationService for every wrapper unless a test excludes the scope below.
    /// </summary>
    [ServiceScope("tests", "translation")]
    public sealed class TestTranslationService : BaseService, ITranslationService
    {
        public bool CanTranslate(string text) => text != null && text.StartsWith("#");
        public string Translate(string text) => text.Substring(1).ToUpperInvariant();
    }

    /// <summary>
    /// Base of the tests: declares the app, and gives wrappers whose storage lies in a fresh
    /// folder; every wrapper made is shut down after the test.
    /// </summary>
    public abstract class TestBase : IDisposable
    {
        protected readonly TestApp App = new TestApp();
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "alvitia-tests", Guid.NewGuid().ToString("N"));
        readonly List<Wrapper> _wrappers = new List<Wrapper>();

        protected TestBase()
        {
            Platform.SetApplication(App);
        }

        protected Wrapper NewWrapper(string folder = null)
        {
            var wrapper = new Wrapper();
            wrapper.Get<StoragePathService>().SetInternalBaseDirectory(folder ?? Folder);
            _wrappers.Add(wrapper);
            return wrapper;
        }

        public virtual void Dispose()
        {
            foreach (var wrapper in _wrappers)
            {
                if (wrapper.IsAlive) { wrapper.Shutdown(); }
            }
            if (Directory.Exists(Folder)) { Directory.Delete(Folder, true); }
        }
    }
}
