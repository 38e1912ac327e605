/*
 * Immutable, indexed collections of servers and of server clusters, each built once from a list
 * and then read by identifier, by position or by enumeration. Both constructors end the process on
 * a duplicate identifier, then snapshot the list into an array, an identifier dictionary and a
 * list of selectable options, and precompute count flags. A lookup by an unknown identifier falls
 * back to the first element, so callers get a usable value instead of null.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using ALVITIA.Logging;

namespace ALVITIA.Standard
{
    public sealed class ServerCollection : IReadOnlyList<Server>
    {
        private readonly ImmutableArray<Server> _list;
        private readonly ImmutableDictionary<ServerIdentifier, Server> _dict_by_id;
        private readonly ImmutableArray<Option> _options;
        private readonly bool _has_multiple_servers;
        private readonly bool _has_multiple_main_servers;

        public bool HasMultipleServers { get { return this._has_multiple_servers; } }
        public bool HasMultipleMainServers { get { return this._has_multiple_main_servers; } }


        public ServerCollection(params Server[] p)
            : this((IReadOnlyList<Server>)p)
        {
        }

        public ServerCollection(IReadOnlyList<Server> list)
        {
            // check for multiple servers with the same ID

            HashSet<ServerIdentifier> seen_ids = new HashSet<ServerIdentifier>();
            // The duplicate check runs before the dictionary is built, because
            // ToImmutableDictionary would otherwise throw on a repeated key. Example: IDs A, B, A
            // pass A and B, then the second A is found in seen_ids, a fatal log is written and
            // Environment.Exit(1) stops the process.
            foreach (var srvr in list)
            {
                if (seen_ids.Contains(srvr.ServerId))
                {
                    Log.Fatal("MULTIPLE SERVERS HAVE THE SAME ID! THIS CAN CAUSE UNFORESEEABLE CONSEQUENCES!!!");
                    Environment.Exit(1);
                }

                seen_ids.Add(srvr.ServerId);
            }

            _list = list.ToImmutableArray();
            _dict_by_id = list.ToImmutableDictionary(s => s.ServerId, s => s);
            // Each option pairs the server identifier, cast to OptionKey, with its DisplayName, in
            // list order; the array is built once and GetOptions returns this same instance.
            _options = list.Select(s => { return new Option() { Key = (OptionKey)s.ServerId, Title = s.DisplayName }; }).ToImmutableArray();

            _has_multiple_servers = list.Count >= 2;
            // Counts servers whose ParentServerId is ServerIdentifier.None; example: three servers
            // with parents None, None and A give 2, so the flag is true.
            _has_multiple_main_servers = list.Count(t => t.ParentServerId == ServerIdentifier.None) >= 2;
        }

        public Server GetBy(ServerIdentifier id, bool log_on_error = true)
        {
            Server s;
            if (_dict_by_id.TryGetValue(id, out s))
            {
                return s;
            }

            if (log_on_error == true)
            {
                Log.Fatal($"The invalid server id {id} could not be resolved. This is most likely a bug: {Environment.StackTrace}");
            }

            // An unknown identifier returns the first server rather than null, even when
            // log_on_error is false; on an empty collection this index throws.
            return _list[0];
        }



        public Server Default { get { return this._list[0]; } }

        public ImmutableArray<Option> GetOptions()
        {
            return this._options;
        }

        /// <summary>
        /// ImmutableArray's own enumerator is a struct, so the array is cast to
        /// IEnumerable&lt;Server&gt; to get the interface enumerator this signature requires.
        /// </summary>
        public IEnumerator<Server> GetEnumerator() { return ((IEnumerable<Server>)_list).GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return ((IEnumerable<Server>)_list).GetEnumerator(); }

        public int Length { get { return this._list.Length; } }
        /// <summary>
        /// Implemented explicitly so the class's own surface uses Length; both report the size of
        /// the snapshot taken in the constructor.
        /// </summary>
        int IReadOnlyCollection<Server>.Count { get { return this._list.Length; } }

        public Server this[int index] { get { return this._list[index]; } }
    }


    public class ServerClusterCollection : IReadOnlyList<ServerCluster>
    {
        private readonly ImmutableArray<ServerCluster> _list;
        private readonly ImmutableDictionary<ServerClusterIdentifier, ServerCluster> _dict_by_id;
        private readonly ImmutableArray<Option> _options;
        private readonly bool _has_multiple_serverclusters;

        public bool HasMultipleServerClusters { get { return this._has_multiple_serverclusters; } }


        public ServerClusterCollection(params ServerCluster[] p)
            : this((IReadOnlyList<ServerCluster>)p)
        {
        }

        public ServerClusterCollection(IReadOnlyList<ServerCluster> list)
        {
            // check for multiple serverclusters with the same ID

            HashSet<ServerClusterIdentifier> seen_ids = new HashSet<ServerClusterIdentifier>();
            foreach (var srvr in list)
            {
                if (seen_ids.Contains(srvr.ServerClusterId))
                {
                    Log.Fatal("MULTIPLE SERVER CLUSTERS HAVE THE SAME ID! THIS CAN CAUSE UNFORESEEABLE CONSEQUENCES!!!");
                    Environment.Exit(1);
                }

                seen_ids.Add(srvr.ServerClusterId);
            }

            _list = list.ToImmutableArray();
            _dict_by_id = list.ToImmutableDictionary(s => s.ServerClusterId, s => s);
            _options = list.Select(s => { return new Option() { Key = (OptionKey)s.ServerClusterId, Title = s.DisplayName }; }).ToImmutableArray();

            // Only the total is tracked here; unlike ServerCollection there is no flag for main
            // entries.
            _has_multiple_serverclusters = list.Count >= 2;
        }

        /// <summary>
        /// Pure existence test; calling it before GetBy avoids the first-cluster fallback and its
        /// fatal log.
        /// </summary>
        public bool Has(ServerClusterIdentifier id) {
            return _dict_by_id.ContainsKey(id);
        }

        public ServerCluster GetBy(ServerClusterIdentifier id, bool log_on_error = true)
        {
            ServerCluster s;
            if (_dict_by_id.TryGetValue(id, out s))
            {
                return s;
            }

            if (log_on_error == true)
            {
                Log.Fatal($"The invalid server cluster id {id} could not be resolved. This is most likely a bug: {Environment.StackTrace}");
            }

            return _list[0];
        }

        public ImmutableArray<Option> GetOptions()
        {
            return this._options;
        }

        public IEnumerator<ServerCluster> GetEnumerator() { return ((IEnumerable<ServerCluster>)_list).GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return ((IEnumerable<ServerCluster>)_list).GetEnumerator(); }

        public int Length { get { return this._list.Length; } }
        int IReadOnlyCollection<ServerCluster>.Count { get { return this._list.Length; } }

        public ServerCluster this[int index] { get { return this._list[index]; } }
    }
}
