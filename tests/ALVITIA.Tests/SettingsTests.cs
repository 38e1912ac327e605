/*
 * Tests a wrapper's settings: four backends, database and local, each at standard and fallback
 * priority, every one kept as files under "settings/<backend>" in the app directory. P builds
 * storage parameters, Files lists one backend's files, and Logs picks log texts of a level.
 * Persistence is proven by reading through a new wrapper on the same Folder. The tests cover
 * unset, EnsureExists, Modify, awkward values, corrupt and locked files, backend replacement, and
 * the "Require App Config" state messages.
 */
using System;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using ALVITIA.Standard;
using ALVITIA.Standard.Services;
using Xunit;
using static ALVITIA.Standard.SettingsStorage;

namespace ALVITIA.Tests;

public sealed class SettingsTests : TestBase
{
    const SettingsPriority Standard = SettingsPriority.Standard, Fallback = SettingsPriority.Fallback;
    /// <summary>
    /// The start of each expected State message; "Scan-v3" is the AppNameShort that TestApp
    /// declares.
    /// </summary>
    const string Req = "Require App Config: app_config_app_name = Scan-v3, app_config_key = ";

    /// <summary>
    /// With no differentiators given, Differentiated is null, not an empty array.
    /// </summary>
    static SettingsStorageParameters P(SettingsStorage s, SettingsPriority p, params DifferentiatedParameters[] d)
        => new SettingsStorageParameters { Storage = s, Priority = p, Differentiated = d.Length == 0 ? null : d };

    static string[] Files(Wrapper w, string backend)
    {
        var dir = Path.Combine(w.Get<StoragePathService>().GetInternalAppDirectory(), "settings", backend);
        // A backend that has never written has no directory, so an empty array is returned and
        // tests can assert Empty.
        return Directory.Exists(dir) ? Directory.GetFiles(dir) : new string[0];
    }

    static void Is(string expected, SettingsValue actual) => Assert.Equal(expected, (string)actual);

    static string[] Logs(Wrapper w, string level) => w.PeekLogMessages().Where(m => m.Level == level).Select(m => m.Text.TrimStart()).ToArray();

    [Fact]
    public void SetGetAndReadBackFromDisk()
    {
        var w = NewWrapper();
        w.Settings().Set("color", "blue");
        Is("blue", w.Settings().Get("color"));
        // A plain Set lands as one file in the LocalStandard directory under Folder, and a new
        // wrapper reads it back from disk.
        Assert.StartsWith(Path.Combine(Folder, "syvonex", "scan", "settings", "LocalStandard") + "/", Assert.Single(Files(w, "LocalStandard")));
        Is("blue", NewWrapper().Settings().Get("color"));
    }

    [Fact]
    public void UnknownKeyAndUnset()
    {
        var w = NewWrapper();
        var s = w.Settings();
        Assert.False(s.TryGet("nothing", out _));
        // An unknown key yields SettingsValue.Empty rather than an exception.
        Assert.Equal(SettingsValue.Empty, s.Get("nothing"));
        s.Set("k", "v");
        // Index 1 is LocalStandard in the order asserted by PriorityOrder. Unsetting there also
        // deletes the file.
        s.GetBackends()[1].Unset("k");
        Assert.False(s.TryGet("k", out _));
        Assert.Empty(Files(w, "LocalStandard"));
        s.Set("k", "again");
        Is("again", s.Get("k"));
        Assert.Single(Files(w, "LocalStandard"));
    }

    [Fact]
    public void PriorityOrder()
    {
        var w = NewWrapper();
        var s = w.Settings();
        Assert.Equal(new[] { "DatabaseStandard", "LocalStandard", "DatabaseFallback", "LocalFallback" }, s.GetBackends().Select(b => $"{b.Storage}{b.Priority}"));
        // Writes go from lowest to highest priority, and each must win the next read. Get
        // therefore returns the value of the highest-priority backend holding the key, and each
        // backend keeps its own file.
        foreach (var (storage, priority) in new[] { (Local, Fallback), (Database, Fallback), (Local, Standard), (Database, Standard) })
        {
            s.Set("k", $"{storage}{priority}", P(storage, priority));
            Is($"{storage}{priority}", s.Get("k"));
            Assert.Single(Files(w, $"{storage}{priority}"));
        }
    }

    [Fact]
    public void EnsureExistsAndIndexer()
    {
        var w = NewWrapper();
        var s = w.Settings();
        int calls = 0;
        SettingsValue F(string v) { calls++; return v; }
        s.EnsureExists("e", () => F("fallback"), P(Local, Fallback));
        s.EnsureExists("e", () => F("other"), P(Local, Standard));
        // The second EnsureExists finds "e" already present in the fallback backend, so its
        // factory is not called and nothing is written to LocalStandard.
        Assert.Equal(1, calls);
        Assert.Single(Files(w, "LocalFallback"));
        Assert.Empty(Files(w, "LocalStandard"));
        Assert.True(s.GetBackends()[3].TryGet("e", out var stored));
        Is("fallback", stored);
        // The indexer's write outranks the fallback value, so "standard" is read back.
        s["e"] = "standard";
        Is("standard", s["e"]);
        // An existing value is returned without calling the factory. A missing key calls it once
        // and stores the result, so calls ends at 2 and a new wrapper sees "made".
        Is("standard", s.GetOrEnsureExists("e", () => F("x"), P(Local, Standard)));
        Is("made", s.GetOrEnsureExists("g", () => F("made"), P(Local, Standard)));
        Is("made", s.GetOrEnsureExists("g", () => F("x"), P(Local, Standard)));
        Assert.Equal(2, calls);
        Is("made", NewWrapper().Settings().Get("g"));
    }

    [Fact]
    public void SetBackendsAndNoMatchingBackend()
    {
        var w = NewWrapper();
        var s = w.Settings();
        var only = new FallbackDiskSettingsBackend(w);
        s.SetBackends(ImmutableArray.Create<ISettingsBackend>(only));
        Assert.Same(only, s.GetBackends().Single());
        // No Local/Standard backend: Set writes to every backend, EnsureExists drops the value.
        s.Set("n", "2");
        Is("2", s.Get("n"));
        Assert.Single(Files(w, "LocalFallback"));
        Assert.Empty(Files(w, "LocalStandard"));
        s.EnsureExists("z", () => "3", P(Database, Fallback));
        Assert.False(s.TryGet("z", out _));
        // The warning names the key that could not be stored.
        Assert.Contains(Logs(w, "Warning"), t => t.StartsWith("The existence of a setting could not be ensured: key = z"));
    }

    [Fact]
    public void ModifyWritesOnlyOnTrue()
    {
        var s = NewWrapper().Settings();
        s.Set("n", "1");
        // A delegate returning false discards its change. Returning true stores the new value,
        // which a new wrapper also reads.
        s.Modify("n", (ref SettingsValue v) => { v = "2"; return false; });
        Is("1", s.Get("n"));
        s.Modify("n", (ref SettingsValue v) => { v = (string)v + "2"; return true; });
        Is("12", s.Get("n"));
        Is("12", NewWrapper().Settings().Get("n"));
    }

    [Fact]
    public void AwkwardValuesRoundTrip()
    {
        // Line breaks, non-ASCII text, quotes and backslashes, the empty string, a date-like text
        // and the word "null" must all come back as the same strings. The empty string must also
        // report as present.
        var values = new[] { "a\nb\r\nc", "Grüße 日本 🙂 \"q\" \\", "", "2024-01-02T03:04:05Z", "null" };
        var s = NewWrapper().Settings();
        for (int i = 0; i < values.Length; i++) { s.Set($"v{i}", values[i]); }
        var fresh = NewWrapper().Settings();
        for (int i = 0; i < values.Length; i++)
        {
            Assert.Equal((true, values[i]), (fresh.TryGet($"v{i}", out var value), (string)value));
        }
    }

    [Fact]
    public void CorruptedFileIsMissing()
    {
        var w = NewWrapper();
        w.Settings().Set("c", "good");
        var file = Files(w, "LocalStandard").Single();
        // The file is overwritten with text that cannot be read. The loader reports it as
        // corrupted, and a new wrapper treats the key as missing.
        File.WriteAllText(file, "{not a stored value");
        SettingsFileHelper.Load(w, new[] { file }, 0, out _, out var result);
        Assert.Equal(SettingsFileHelper.LoadStringResult.STRING_DESERIALIZATION_FAILED_FILE_CORRUPTED, result);
        var fresh = NewWrapper().Settings();
        Assert.False(fresh.TryGet("c", out _));
        Assert.Equal(SettingsValue.Empty, fresh.Get("c"));
    }

    [Fact]
    public void LockedFileIsReadAgain()
    {
        var w = NewWrapper();
        w.Settings().Set("locked", "v1");
        // The file is held with FileShare.None and released after 400 ms. The read succeeding
        // means the loader tries again instead of giving up. Waiting for the release closes the
        // handle before Dispose deletes the folder.
        var held = new FileStream(Files(w, "LocalStandard").Single(), FileMode.Open, FileAccess.Read, FileShare.None);
        var release = System.Threading.Tasks.Task.Delay(400).ContinueWith(_ => held.Dispose());
        Assert.True(NewWrapper().Settings().TryGet("locked", out var v));
        Is("v1", v);
        release.Wait();
    }

    [Fact]
    public void RequireAppConfigLogged()
    {
        var w = NewWrapper();
        var s = w.Settings();
        // Before a current user is stored, its guid reads as "".
        Assert.Equal("", w.GetCurrentUser().user_guid);
        // Without differentiators, the message carries only the key and value, as the first
        // expected line shows.
        s.EnsureExists("plain", () => "p", P(Database, Fallback));
        Platform.SetHardware(new HardwareInfo("Acme", "M1"));
        try
        {
            // The user has company "Co" and roles "admin" and "x"; the expected message names only
            // "admin".
            var user = new ServerSpecificUser { user_guid = "g1", user_companies = new(new[] { "Co" }), user_roles = new(new[] { "admin", "x" }) };
            s.Set(StandardSettings.CurrentUser, ServerSpecificUser.Serialize(user));
            s.Set(StandardSettings.Language, "de");
            Assert.Equal(("de", "g1"), (w.GetLanguage(), w.GetCurrentUser().user_guid));
            var all = P(Database, Fallback, Enum.GetValues<DifferentiatedParameters>());
            s.EnsureExists("rk", () => "rv", all);
            // Ensuring "rk" again finds it present, so no second message is logged and exactly
            // three State lines are expected.
            s.EnsureExists("rk", () => "again", all);
            s.EnsureExists("lang", () => "l", P(Database, Fallback, DifferentiatedParameters.Language));
            // With every differentiator, the message adds the hardware manufacturer and model, the
            // language, and the user's company and role. With Language alone, it adds only the
            // language.
            Assert.Equal(new[] { Req + "plain, app_config_value = p",
                Req + "rk, app_config_value = rv, app_config_manufacturer = Acme, app_config_model_code = M1, app_config_language = de, app_config_user_company = Co, app_config_user_role = admin",
                Req + "lang, app_config_value = l, app_config_language = de" }, Logs(w, "State"));
        }
        finally { Platform.SetHardware(HardwareInfo.CreateEmpty()); }
    }
}
