/*
 * Tests for the Wrapper service container. Each test builds fresh wrappers through NewWrapper from
 * TestBase and checks service lookup, scope exclusion, shutdown and the per-wrapper log. Recorder
 * is a static log of events kept per wrapper. RecorderA and RecorderB write to it from Load and
 * Unload, so tests can assert how often and in what order those ran. Because the log is keyed by
 * wrapper instance and each test uses new wrappers, one test's entries never appear in another's.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using ALVITIA.Ioc.Attributes;
using ALVITIA.Standard;
using ALVITIA.Standard.Services;
using Xunit;

namespace ALVITIA.Tests;

/// <summary>What the recorder services saw, per wrapper.</summary>
public static class Recorder
{
    /// <summary>
    /// Lists are created on first use and each is locked on its own, because the concurrent
    /// dictionary guards only its keys, not the list contents.
    /// </summary>
    static readonly ConcurrentDictionary<Wrapper, List<string>> _events = new();
    public static void Add(Wrapper w, string e) { var l = _events.GetOrAdd(w, _ => new()); lock (l) { l.Add(e); } }
    /// <summary>
    /// Returns a copy taken under the lock; a wrapper with no events gets an empty list added and
    /// yields an empty array.
    /// </summary>
    public static string[] Of(Wrapper w) { var l = _events.GetOrAdd(w, _ => new()); lock (l) { return l.ToArray(); } }
}

/// <summary>
/// ExcludeServiceScope("tests", "wrapper") removes this type from a wrapper; RecorderB has no scope
/// and stays available.
/// </summary>
[ServiceScope("tests", "wrapper")]
public sealed class RecorderA : BaseService
{
    protected override void Load() => Recorder.Add(Wrapper, "load A");
    protected override void Unload() => Recorder.Add(Wrapper, "unload A");
}

public sealed class RecorderB : BaseService
{
    protected override void Load() => Recorder.Add(Wrapper, "load B");
    protected override void Unload() => Recorder.Add(Wrapper, "unload B");
}

/// <summary>
/// Nothing implements this interface, so it drives the missing-service paths.
/// </summary>
public interface INotImplemented : IService { }

public class WrapperTests : TestBase
{
    /// <summary>
    /// Filter passed to GetMultiple so that only the two recorder types are returned.
    /// </summary>
    static bool IsRecorder(Type t) => t == typeof(RecorderA) || t == typeof(RecorderB);

    [Fact]
    public void NewWrapperIsLatestListedAndHasHigherId()
    {
        var a = NewWrapper();
        var b = NewWrapper();
        Assert.Same(b, Wrappers.LatestInstance);
        Assert.Contains(a, Wrappers.Instances);
        Assert.Contains(b, Wrappers.Instances);
        // Ids compare in creation order, so the later wrapper's Id is greater.
        Assert.True(b.Id.CompareTo(a.Id) > 0);
        Assert.True(a.IsAlive && b.IsAlive);
    }

    [Fact]
    public void GetGivesOneLoadedInstancePerWrapper()
    {
        var a = NewWrapper();
        var b = NewWrapper();
        var storage = a.Get<IStoragePathService>();
        Assert.Same(storage, a.Get<StoragePathService>());
        Assert.Same(a, ((StoragePathService)storage).Wrapper);
        Assert.NotSame(storage, b.Get<IStoragePathService>());
        Assert.Same(b, b.Get<StoragePathService>().Wrapper);

        var servers = a.Get<ServerService>();
        Assert.Same(servers, a.Get<ServerService>());
        Assert.Same(a, servers.Wrapper);
        Assert.NotSame(servers, b.Get<ServerService>());

        var recorder = a.Get<RecorderA>();
        Assert.Same(recorder, a.Get<RecorderA>());
        Assert.Same(recorder, a.TryGet<RecorderA>());
        // A single "load A" after three lookups shows that Load runs once per wrapper.
        Assert.Equal(new[] { "load A" }, Recorder.Of(a));
    }

    [Fact]
    public void MissingServiceThrowsOrGivesNull()
    {
        var a = NewWrapper();
        Assert.ThrowsAny<Exception>(() => a.Get<INotImplemented>());
        Assert.Null(a.TryGet<INotImplemented>());
        Assert.False(a.TryGet(out INotImplemented result));
        Assert.Null(result);
    }

    [Fact]
    public void CallersImplementationReplacesDefaultUnlessScopeExcluded()
    {
        var a = NewWrapper();
        Assert.IsType<TestTranslationService>(a.Get<ITranslationService>());
        // Translate takes no wrapper argument and resolves through the newest one: once b exists
        // with translation excluded, the same call returns the key unchanged.
        Assert.Equal("KEY", "#key".Translate());

        var b = NewWrapper();
        // The exclusion applies to b only; a still resolves TestTranslationService, as the last
        // assertion shows.
        b.ExcludeServiceScope("tests", "translation");
        Assert.IsType<NullTranslationService>(b.Get<ITranslationService>());
        Assert.Equal("#key", "#key".Translate());
        Assert.IsType<TestTranslationService>(a.Get<ITranslationService>());
    }

    [Fact]
    public void ExcludeGetMultipleAndRegisteredAssemblies()
    {
        var a = NewWrapper();
        var both = a.GetMultiple(IsRecorder).ToArray();
        Assert.Equal(2, both.Length);
        Assert.Contains(a.Get<RecorderA>(), both);
        Assert.Contains(a.Get<RecorderB>(), both);

        var b = NewWrapper();
        b.ExcludeServiceScope("tests", "wrapper");
        // With the scope excluded, GetMultiple returns only the unscoped RecorderB.
        Assert.Equal(new IService[] { b.Get<RecorderB>() }, b.GetMultiple(IsRecorder).ToArray());
        Assert.Null(b.TryGet<RecorderA>());
        Assert.NotNull(a.TryGet<RecorderA>());

        var assemblies = a.GetRegisteredAssemblies().ToList();
        Assert.Contains(typeof(Wrapper).Assembly, assemblies);
        Assert.Contains(typeof(WrapperTests).Assembly, assemblies);
        // The test framework's assembly is not registered, so registration covers only some loaded
        // assemblies.
        Assert.DoesNotContain(typeof(Assert).Assembly, assemblies);
        Assert.Equal(assemblies.Count, a.GetRegisteredAssembliesCount());
    }

    [Fact]
    public void ShutdownRunsFunctionsUnloadsAndDropsEntries()
    {
        var older = NewWrapper();
        var w = NewWrapper();
        var calls = new List<string>();
        w.AddShutdownFunction(typeof(WrapperTests), "a", x => calls.Add(x == w ? "a" : "wrong wrapper"));
        // Because of this throwing function, the test can check that the others still run and that
        // the error is logged at Fatal level.
        w.AddShutdownFunction(typeof(WrapperTests), "throws", _ => throw new InvalidOperationException("boom-in-shutdown"));
        w.AddShutdownFunction(typeof(WrapperTests), "b", () => calls.Add("b"));
        w.AddShutdownFunction(typeof(WrapperTests), "removed", () => calls.Add("removed"));
        // Removed before Shutdown, so "removed" never appears in calls.
        w.RemoveShutdownFunction(typeof(WrapperTests), "removed");
        w.Get<RecorderA>();
        w.Get<RecorderB>();

        var auth = new AuthenticationInfo(w);
        Platform.SetAuthentication(auth);
        Assert.Same(auth, w.AuthenticationDetails);
        var text = ServerSpecificUser.Serialize(new ServerSpecificUser { user_guid = "guid-1" });
        var user = ServerSpecificUser.Deserialize(w, text);
        Assert.Same(user, ServerSpecificUser.Deserialize(w, text));

        w.Shutdown();

        // Sorted, since the test does not check the order in which shutdown functions run.
        Assert.Equal(new[] { "a", "b" }, calls.OrderBy(c => c));
        Assert.Contains(w.PeekLogMessages(), m => m.Level == "Fatal" && m.Text.Contains("boom-in-shutdown"));
        // Services unload in reverse order of loading: B before A.
        Assert.Equal(new[] { "load A", "load B", "unload B", "unload A" }, Recorder.Of(w));
        Assert.False(w.IsAlive);
        Assert.DoesNotContain(w, Wrappers.Instances);
        // Once w is dropped, LatestInstance falls back to the older wrapper.
        Assert.Same(older, Wrappers.LatestInstance);
        Assert.NotSame(auth, w.AuthenticationDetails);
        // Deserialize caches its result per wrapper, and Shutdown drops that cache, so a new
        // object comes back.
        Assert.NotSame(user, ServerSpecificUser.Deserialize(w, text));
    }

    [Fact]
    public void LogStoresPeeksDumpsAndNotifiesAfterStoring()
    {
        var w = NewWrapper();
        // Clears any messages logged while the wrapper was created, so the counts start from zero.
        w.DumpLogMessages();
        var seen = new List<int>();
        w.LogMessageReceived = () => seen.Add(w.PeekLogMessages().Length);
        w.Log("State", "first");
        w.Log("Mail", "second");
        // The callback sees 1 and then 2, so each message is stored before it fires.
        Assert.Equal(new[] { 1, 2 }, seen);

        var peeked = w.PeekLogMessages();
        Assert.Equal(new[] { ("State", "first"), ("Mail", "second") }, peeked.Select(m => (m.Level, m.Text)));
        Assert.Equal(2, w.PeekLogMessages().Length);
        // Dump returns what Peek showed and then empties the log, so a second Dump is empty.
        Assert.Equal(peeked, w.DumpLogMessages());
        Assert.Empty(w.PeekLogMessages());
        Assert.Empty(w.DumpLogMessages());
    }
}
