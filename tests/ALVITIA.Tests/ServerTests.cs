/*
 * Covers Server, ServerService parsing and storage of server JSON, ServerCollection and
 * ServerClusterCollection lookups, ServerClusterOption text form, and ServerSpecificUser
 * serialization and equality. S builds a Server directly with tenant id 1 and every flag false. J
 * writes one JSON entry holding the five fields that parsing requires. Lookups that miss are
 * expected to fall back to the first entry and log a Fatal message, which the tests read back with
 * PeekLogMessages.
 */
using System.Collections.Immutable;
using System.Linq;
using ALVITIA.Standard;
using Xunit;

namespace ALVITIA.Tests
{
    public sealed class ServerTests : TestBase
    {
        /// <summary>
        /// Both URLs are passed as functions that ignore their argument. A null api passes a null
        /// function, so the server has no API URL of its own.
        /// </summary>
        internal static Server S(int id, string tenant = "xyz", string sub = null, string project = "site", string url = "https://www.host.example/x/", string api = null, int parent = 0)
            => new Server((ServerIdentifier)id, (ServerIdentifier)parent, (TenantIdentifier)1, tenant, sub, project, p => url, api == null ? null : p => api,
                false, false, false, false, false, ImmutableArray<string>.Empty);

        /// <summary>
        /// Every entry shares tenant 1, "xyz" and, unless given, the same base URL; the project
        /// name "p" plus the id tells entries apart.
        /// </summary>
        static string J(int id, string url = "https://h.example/")
            => $"{{\"server_id\":{id},\"tenant_id\":1,\"tenant_name\":\"xyz\",\"project_name\":\"p{id}\",\"base_url\":\"{url}\"}}";

        /// <summary>
        /// Projects servers to their ids so that order can be compared.
        /// </summary>
        static int[] Ids(System.Collections.Generic.IEnumerable<Server> s) => s.Select(x => (int)x.ServerId).ToArray();

        [Fact]
        public void ParseJson_SkipsAndLogsInvalidEntries_NamingEveryMissingField()
        {
            var w = NewWrapper();
            // The empty object between two valid entries is dropped, and the entries around it
            // stay in order. A single Fatal message lists every field that is missing.
            Assert.Equal(new[] { 1, 2 }, Ids(ServerService.ParseJson($"[{J(1)},{{}},{J(2)}]")));
            var fatal = Assert.Single(w.PeekLogMessages(), m => m.Level == "Fatal").Text;
            foreach (var f in new[] { "server_id", "tenant_id", "tenant_name", "project_name", "base_url" })
                Assert.Contains(f + " is not set", fatal);
            // Null input gives an empty result rather than an exception.
            Assert.Empty(ServerService.ParseJson(null));
        }

        [Fact]
        public void ServerService_MergesStoredOverStatic_AndStoresOnlyValidJson()
        {
            App.StaticServers = ImmutableArray.Create(S(1), S(2));
            var svc = NewWrapper().Get<ServerService>();
            var json = $"[{J(1, "https://stored.example/")},{J(3)}]";
            // The first JSON is valid and is stored. "[{}]" parses to no server, so it does not
            // replace the stored setting.
            svc.TrySetJson(json);
            svc.TrySetJson("[{}]");
            Assert.Equal(json, (string)svc.Wrapper.Settings().Get(StandardSettings.ServersJson));
            // The expected order is 2, 1, 3: the static-only server comes first, then the stored
            // entries in their own order, with stored 1 taking the place of static 1.
            Assert.Equal(new[] { 2, 1, 3 }, Ids(svc.GetAll()));
            Assert.Equal("https://stored.example/", svc.GetById((ServerIdentifier)1).GetServerBaseUrl());
            Assert.Null(svc.GetById((ServerIdentifier)9));
            // The ping default is the first static server, by reference, even though stored JSON
            // overrides that id.
            Assert.Same(App.StaticServers[0], svc.GetDefaultServerForPing());
        }

        [Fact]
        public void DefaultServerForPing_WithoutStaticServers_IsFirstStored()
        {
            var svc = NewWrapper().Get<ServerService>();
            svc.TrySetJson($"[{J(3)}]");
            // With no static servers, the ping default is the first stored server.
            Assert.Equal(3, (int)svc.GetDefaultServerForPing().ServerId);
        }

        [Fact]
        public void Server_AnswersNamesAndUrls()
        {
            var s = S(1, sub: "ab", api: "https://api.example/");
            // The tenant, sub name and project are joined with spaces: "xyz", "ab", "site" give
            // "XYZ AB SITE". A tenant of "acme" is expected as "Acme".
            Assert.Equal("XYZ AB SITE", s.DisplayName);
            Assert.Equal("XYZ AB", s.TenantDisplayName);
            Assert.Equal("Acme SITE", S(2, tenant: "acme").DisplayName);
            Assert.Equal("https://api.example/", s.GetServerApiUrl(null));
            // The server built from J has no API URL, so the API URL falls back to its base_url.
            Assert.Equal("https://h.example/", ServerService.ParseJson($"[{J(2)}]")[0].GetServerApiUrl(""));
            Assert.Equal("www.host.example", s.GetHostName(null));
            try
            {
                // The override is static, so it is reset in finally to keep it from leaking into
                // later tests. For id 2 it returns "", and the server's own URL is used instead.
                Server.ServerBaseUrlFuncOverride = id => id == 1 ? p => "https://over.example/" : p => "";
                Assert.Equal("https://over.example/", s.GetServerBaseUrl());
                Assert.Equal("https://www.host.example/x/", S(2).GetServerBaseUrl());
            }
            finally { Server.ServerBaseUrlFuncOverride = null; }
        }

        [Fact]
        public void ServerCollection_FindsFallsBackAndOffersOptions()
        {
            var w = NewWrapper();
            var c = new ServerCollection(S(1), S(2, parent: 1), S(3, tenant: "acme"));
            Assert.Equal(2, (int)c.GetBy((ServerIdentifier)2).ServerId);
            // An unknown id 99 returns the first server instead of null and logs a Fatal message
            // naming 99.
            Assert.Same(c[0], c.GetBy((ServerIdentifier)99));
            Assert.Contains(w.PeekLogMessages(), m => m.Level == "Fatal" && m.Text.Contains("99"));
            Assert.Same(c[0], c.Default);
            // Each option has the server id as its key and the display name as its title.
            Assert.Equal(new[] { "1:XYZ SITE", "2:XYZ SITE", "3:Acme SITE" }, c.GetOptions().Select(o => $"{(string)o.Key}:{o.Title}"));
            Assert.True(c.HasMultipleServers && c.HasMultipleMainServers);
            var child = new ServerCollection(S(1), S(2, parent: 1));
            Assert.True(child.HasMultipleServers);
            // Server 2 has parent 1, so it counts toward HasMultipleServers but not toward the
            // main servers; only entries without a parent do.
            Assert.False(child.HasMultipleMainServers);
            Assert.False(new ServerCollection(S(1)).HasMultipleServers);
        }

        [Fact]
        public void ServerClusterCollection_FindsFallsBackAndOffersOptions()
        {
            var w = NewWrapper();
            // The third constructor argument becomes the option title, so cluster 1 is offered as
            // "C1".
            ServerCluster C(byte id) => new ServerCluster((ServerClusterIdentifier)id, "c" + id, "C" + id, new ServerCollection(S(id)), null);
            var c = new ServerClusterCollection(C(1), C(2));
            Assert.True(c.Has((ServerClusterIdentifier)2));
            Assert.False(c.Has((ServerClusterIdentifier)7));
            Assert.Same(c[1], c.GetBy((ServerClusterIdentifier)2));
            // A missing cluster id 7 falls back to the first cluster and logs a Fatal message
            // naming "cluster id 7".
            Assert.Same(c[0], c.GetBy((ServerClusterIdentifier)7));
            Assert.Contains(w.PeekLogMessages(), m => m.Level == "Fatal" && m.Text.Contains("cluster id 7"));
            Assert.Equal(new[] { "1:C1", "2:C2" }, c.GetOptions().Select(o => $"{(string)o.Key}:{o.Title}"));
            Assert.True(c.HasMultipleServerClusters);
            Assert.False(new ServerClusterCollection(C(1)).HasMultipleServerClusters);
        }

        [Fact]
        public void ServerClusterOption_RoundTripsThroughSerialize()
        {
            // A default option, with HasValue false, survives a round trip as having no value.
            Assert.False(ServerClusterOption.Deserialize(ServerClusterOption.Serialize(default)).HasValue);
            Assert.Equal("3", ServerClusterOption.Serialize(new ServerClusterOption { HasValue = true, ServerClusterId = (ServerClusterIdentifier)3 }));
            var three = ServerClusterOption.Deserialize("3");
            Assert.True(three.HasValue);
            Assert.Equal((ServerClusterIdentifier)3, three.ServerClusterId);
            Assert.True(ServerClusterOption.Deserialize("abc").HasValue);
        }

        /// <summary>
        /// Unwraps EquatableLists to their values, with row ids as long, so that Assert.Equal
        /// compares contents rather than list instances.
        /// </summary>
        static object V(object o) => o is EquatableList<string> s ? s.Values : o is EquatableList<RowIdentifier> r ? r.Values.Select(x => (long)x).ToArray() : o;

        [Fact]
        public void ServerSpecificUser_RoundTripsEveryField_AndIsEqualByGuid()
        {
            var w = NewWrapper();
            EquatableList<string> L(params string[] v) => new EquatableList<string>(v);
            EquatableList<RowIdentifier> R(params long[] v) => new EquatableList<RowIdentifier>(v.Select(x => (RowIdentifier)x));
            // Every field is filled, and one role holds a comma and quotes, so the round trip must
            // keep separators and quoting intact.
            var u = new ServerSpecificUser
            {
                server_id = (ServerIdentifier)4, user_id = (RowIdentifier)5, user_guid = "g-1",
                user_roles = L("admin", "a,\"b\""), user_companies = L("c1", "c2"), user_names = L("n1"), user_pass_hashes = L("h1", "h2"),
                user_email = "e@x", user_phone = "1", user_cellphone = "2", user_first = "Ann", user_last = "Lee", user_pseudonym = "al",
                user_groups = L("g1"), user_teams = L("t1", "t2"), user_inactivity_timeout_app = 300,
                user_addr_street = "Main 1", user_addr_zip = "123", user_addr_city = "Town",
                user_division_cluster_ids = R(7, 8), user_division_ids = R(9), user_division_sub_ids = R(10, 11, 12),
            };
            var back = (ServerSpecificUser)ServerSpecificUser.Deserialize(w, ServerSpecificUser.Serialize(u));
            // Each public field is compared through reflection, so a field added to
            // ServerSpecificUser is checked here as well.
            foreach (var f in typeof(ServerSpecificUser).GetFields())
                Assert.Equal(V(f.GetValue(u)), V(f.GetValue(back)));
            // List equality goes by contents, and an empty list equals the default value.
            Assert.NotEqual(L("a"), L("a", "b"));
            Assert.Equal(default, L());

            // When only the guid is set, the lists come back empty rather than null.
            var bare = (ServerSpecificUser)ServerSpecificUser.Deserialize(w, ServerSpecificUser.Serialize(new ServerSpecificUser { user_guid = "g-2" }));
            Assert.Empty(bare.user_roles.Values);
            Assert.Empty(bare.user_division_ids.Values);

            // A user without a guid serializes to "", and "" deserializes to null.
            Assert.Equal("", ServerSpecificUser.Serialize(new ServerSpecificUser { user_id = (RowIdentifier)1 }));
            Assert.Null(ServerSpecificUser.Deserialize(w, ""));
            // Equality uses only the guid, so the same "g-1" with another server id is equal. Two
            // users without a guid are equal too.
            Assert.True(u == new ServerSpecificUser { user_guid = "g-1", server_id = (ServerIdentifier)6 });
            Assert.False(u == bare);
            var nameless = new ServerSpecificUser();
            Assert.True(nameless.Equals((object)nameless) && nameless.Equals((object)new ServerSpecificUser()));
        }
    }
}
