using System;
using System.Collections.Immutable;
using Newtonsoft.Json;

namespace ALVITIA.Standard
{
    /// <summary>
    /// The default value has HasValue false, which Deserialize returns for null or empty input.
    /// </summary>
    public struct ServerClusterOption
    {
        [JsonProperty("has_value")]
        public bool HasValue { get; set; }

        // public members with _ should prevent writting via Store
        [JsonIgnore]
        public ServerClusterIdentifier ServerClusterId { get; set; }

        /// <summary>
        /// Serialized as a number; reading casts through byte, so only the low 8 bits of the stored
        /// value are kept.
        /// </summary>
        [JsonProperty("server_cluster_id")]
        private int _ServerClusterId
        {
            get { return (byte)this.ServerClusterId; }
            set { this.ServerClusterId = (ServerClusterIdentifier)(byte)value; }
        }

        /// <summary>
        /// Writes the cluster id as a number, or empty text when HasValue is false, as Deserialize reads it.
        /// </summary>
        public static String Serialize(ServerClusterOption value)
        {
            return value.HasValue ? ((byte)value.ServerClusterId).ToString() : string.Empty;
        }

        /// <summary>
        /// Any non-empty input yields HasValue true, even text that is not a number.
        /// </summary>
        public static ServerClusterOption Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value) == true)
            {
                return default(ServerClusterOption);
            }

#pragma warning disable CS0612 // Type or member is obsolete

            // Hint: this is a workaround for an Enum without a flags attribute.
            // Enum.TryParse may return true, but the cast still failed (so the return type doesn't represent that the enum value is really valid).

            return new ServerClusterOption()
            {
                HasValue = true,
                ServerClusterId = (ServerClusterIdentifier)(byte)value.ToInteger(0)
            };

#pragma warning restore CS0612 // Type or member is obsolete
        }
    }
}
