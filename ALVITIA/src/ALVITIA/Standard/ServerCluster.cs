/*
 * Immutable description of one server cluster: its identifier, internal name, display name, member
 * servers and cluster-wide configuration, all fixed at construction and exposed through read-only
 * properties.
 */
using System;

namespace ALVITIA.Standard
{
    public sealed class ServerCluster
    {
        private readonly ServerClusterIdentifier _server_cluster_id;
        private readonly String _name;
        private readonly String _displayname;
        private readonly ServerCollection _servercollection;
        private readonly ServerClusterConfig _config;

        public ServerClusterIdentifier ServerClusterId { get { return this._server_cluster_id; } }
        public String Name { get { return this._name; } }
        public String DisplayName { get { return this._displayname; } }
        public ServerCollection ServerList { get { return this._servercollection; } }
        public ServerClusterConfig Config { get { return this._config; } }

        /// <summary>
        /// No argument is validated, so null collections or configs are stored as given;
        /// ServerClusterCollection reads ServerClusterId for its duplicate check and lookup, and
        /// DisplayName for option titles.
        /// </summary>
        public ServerCluster(ServerClusterIdentifier server_cluster_id, string name, string displayname, ServerCollection servercollection, ServerClusterConfig config)
        {
            this._server_cluster_id = server_cluster_id;
            this._name = name;
            this._displayname = displayname;
            this._servercollection = servercollection;
            this._config = config;
        }
    }
}
