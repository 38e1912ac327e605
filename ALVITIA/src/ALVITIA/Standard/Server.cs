using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Newtonsoft.Json;

namespace ALVITIA.Standard
{
	/// <summary>
	/// Wrapper around an individual server configuration change.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public sealed class ServerJson
	{
		[JsonProperty("server_id")]
		public ServerIdentifier server_id { get; set; }
		[JsonProperty("parent_server_id")]
		public ServerIdentifier parent_server_id { get; set; }
		[JsonProperty("tenant_id")]
		public TenantIdentifier tenant_id { get; set; }
		[JsonProperty("tenant_name")]
		public string tenant_name { get; set; }
		[JsonProperty("subtenant_name")]
		public string subtenant_name { get; set; }
		[JsonProperty("project_name")]
		public string project_name { get; set; }
		[JsonProperty("base_url")]
		public string base_url { get; set; }
		[JsonProperty("api_url")]
		public string api_url { get; set; }

		[JsonProperty("upload_logs")]
		public bool upload_logs { get; set; }
		[JsonProperty("upload_rows")]
		public bool upload_rows { get; set; }
		[JsonProperty("upload_files")]
		public bool upload_files { get; set; }
		[JsonProperty("download_rows")]
		public bool download_rows { get; set; }
		[JsonProperty("download_files")]
		public bool download_files { get; set; }
		[JsonProperty("unsynchronized_tables")]
		public List<string> unsynchronized_tables { get; set; }

		/// <summary>
		/// Builds an immutable Server from the parsed JSON. Either the server is null and the list
		/// names every missing required field, or the server is set and the list is empty; callers
		/// test the list.
		/// </summary>
		internal (Server server, IReadOnlyList<string> error) ToServer()
		{
			var errors = new List<string>();

			// Validate server id
			if (this.server_id == 0) {
				errors.Add("server_id is not set");
			}

			// Validate tenant id
			if (this.tenant_id == 0) {
				errors.Add("tenant_id is not set");
			}

			// Validate tenant name
			if (string.IsNullOrEmpty(this.tenant_name)) {
				errors.Add("tenant_name is not set");
			}

			// Validate project name
			if (string.IsNullOrEmpty(this.project_name)) {
				errors.Add("project_name is not set");
			}

			// Validate base URL
			if (string.IsNullOrEmpty(this.base_url)) {
				errors.Add("base_url is not set");
			}

			// All checks run before this return, so one bad entry reports every missing field at
			// once rather than only the first.
			if (errors.Count > 0) {
				// return reasons why we could not return a valid server
				return (null, errors);
			}

			// The lambda reads this.base_url when called, not now, so the Server keeps this
			// ServerJson alive and follows later changes to its base_url. The path hint is
			// ignored.
			var base_url_func = new UrlFunc(p => this.base_url);
			// With no api_url the base function itself is reused, so GetServerApiUrl returns the
			// base URL unchanged for such servers and never derives an "api." host.
			var api_url_func = (!string.IsNullOrEmpty(this.api_url)) ? new UrlFunc(p => this.api_url) : base_url_func;
			// A missing list becomes an empty array rather than a default ImmutableArray, which
			// would throw when enumerated.
			var unsynchronized_tables = this.unsynchronized_tables is null ? ImmutableArray<string>.Empty : this.unsynchronized_tables.ToImmutableArray();

			// Return a valid server
			return (new Server(
				this.server_id, 
				this.parent_server_id, 
				this.tenant_id, 
				this.tenant_name,
				this.subtenant_name, 
				this.project_name,
				base_url_func,
				api_url_func,
				upload_logs: this.upload_logs, 
				upload_rows: this.upload_rows, 
				upload_files: this.upload_files, 
				download_rows: this.download_rows, 
				download_files: this.download_files, 
				unsynchronized_tables: unsynchronized_tables), errors);
		}
	}

	/// <summary>
	/// A Server correlates with a server database. It provides the core for a connection to a database. 
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public sealed class Server : IComparable<Server>, IComparable, IEquatable<Server>
	{
		/// <summary>
		/// Overridable method to get server base URL. If this method doesn't exist or doesn't return a URL for the given server id, this falls back to the URL received at startup.
		/// </summary>
		public static Func<ServerIdentifier, UrlFunc> ServerBaseUrlFuncOverride { get; set; }

		readonly ServerIdentifier _server_id;
		readonly ServerIdentifier _parent_server_id;
		readonly TenantIdentifier _tenant_id;
		readonly string _tenant_name;
		readonly string _subtenant_name;
		readonly string _project_name;
		readonly string _tenant_displayname;
		readonly string _project_displayname;
		readonly string _displayname;
		readonly UrlFunc _base_url_func;
		readonly UrlFunc _api_url_func;

		readonly bool _upload_logs;
		readonly bool _upload_rows;
		readonly bool _upload_files;
		readonly bool _download_rows;
		readonly bool _download_files;
		readonly ImmutableArray<string> _unsynchronized_tables;

		public ServerIdentifier ServerId => this._server_id;
		public ServerIdentifier ParentServerId => this._parent_server_id;
		public TenantIdentifier TenantId => this._tenant_id;
		public string TenantName => this._tenant_name;
		public string SubtenantName => this._subtenant_name;
		public string ProjectName => this._project_name;
		public string TenantDisplayName => this._tenant_displayname;
		public string ProjectDisplayName => this._project_displayname;
		public string DisplayName => this._displayname;
		public UrlFunc BaseUrlFunc => this._base_url_func;
		public UrlFunc ApiUrlFunc => this._api_url_func;

		public bool UploadLogs => this._upload_logs;
		public bool UploadRows => this._upload_rows;
		public bool UploadFiles => this._upload_files;
		public bool DownloadRows => this._download_rows;
		public bool DownloadFiles => this._download_files;
		public ImmutableArray<string> UnsynchronizedTables => this._unsynchronized_tables;

		/// <summary>
		/// project_name must not be null, since it is uppercased here; tenant_name and
		/// subtenant_name may be null. Display names are computed once. Example: tenant "xyz",
		/// subtenant "ab", project "site" gives "XYZ AB" and "XYZ AB SITE".
		/// </summary>
		public Server(ServerIdentifier server_id, ServerIdentifier parent_server_id, TenantIdentifier tenant_id, string tenant_name, string subtenant_name, string project_name, UrlFunc base_url_func, UrlFunc api_url_func, bool upload_logs, bool upload_rows, bool upload_files, bool download_rows, bool download_files, ImmutableArray<string> unsynchronized_tables)
		{
			this._server_id = server_id;
			this._parent_server_id = parent_server_id;
			this._tenant_id = tenant_id;
			this._tenant_name = tenant_name;
			this._subtenant_name = subtenant_name;
			this._project_name = project_name;
			this._base_url_func = base_url_func;
			this._api_url_func = api_url_func;
			this._upload_logs = upload_logs;
			this._upload_rows = upload_rows;
			this._upload_files = upload_files;
			this._download_rows = download_rows;
			this._download_files = download_files;
			this._unsynchronized_tables = unsynchronized_tables;
			// With no subtenant the tenant part stands alone. A null tenant_name yields an empty
			// part, so DisplayName then starts with a space.
			this._tenant_displayname = (string.IsNullOrEmpty(subtenant_name)) 
				? _formatTenantName(tenant_name) 
				: _formatTenantName(tenant_name) + " " + _formatTenantName(subtenant_name);
			this._project_displayname = project_name.ToUpper();
			this._displayname = string.Concat(this._tenant_displayname, " ", this._project_displayname);
		}

		/// <summary>
		/// Convenience back-conversion to the <see cref="ServerIdentifier"/> of this <see cref="Server"/>.
		/// </summary>
		/// <param name="a">The <see cref="Server"/> instance.</param>
		/// <returns>The <see cref="ServerIdentifier"/>.</returns>
		public static implicit operator ServerIdentifier(Server a) => a.ServerId;

		static string _formatTenantName(string value)
		{
			if (!(value is null)) {
				if (value.Length > 3) {
					// If it's longer than three characters
					// it's probably a 
					// proper word, so uppercase first

					return value.UppercaseFirst();
				}
				else {
					// If it's three characters or less, it
					// is likely an acronym, so uppercase 
					// all

					return value.ToUpper();
				}
			}
			else {
				// Null becomes empty so the display name concatenation never sees null.
				return string.Empty;
			}
		}

		/// <summary>
		/// Gets the base URL for this server, fixed or dynamic. Always assumes trailing "/".
		/// </summary>
		/// <param name="path_hint">The hint regarding which URL the request might eventually go to. Defaults to <see cref="string.Empty"/>.</param>
		/// <returns>The API base URL.</returns>
		[return: NotNull]
		public string GetServerBaseUrl(string path_hint = null)
		{
			// A null hint is passed on as empty, so neither the override nor the stored function
			// receives null.
			if (path_hint is null) path_hint = string.Empty;

			// Attempt to use the server specific override, if it exists
			var dynamic_func = Server.ServerBaseUrlFuncOverride?.Invoke(this._server_id);
			// The static override is asked on every call and applies to all servers, so setting it
			// later takes effect at once. Null or empty from it falls through to the stored
			// function.
			if (!(dynamic_func is null)) {
				var dynamic_retval = dynamic_func(path_hint);
				if (!string.IsNullOrEmpty(dynamic_retval)) return dynamic_retval;
			}

			// Fall back to the URL received at startup if the 
			// server specific override doesn't exist or returns
			// an empty string
			return this._base_url_func(path_hint);
		}

		/// <summary>
		/// Gets the API URL for this server. Always assumes trailing "/".
		/// </summary>
		/// <param name="path_hint">The hint regarding which URL the request might eventually go to.</param>
		/// <returns>The API base URL.</returns>
		[return: NotNull]
		public string GetServerApiUrl(string path_hint)
		{
			if (path_hint is null) path_hint = string.Empty;

			// A Server built by the public constructor may carry no API function, so it is checked
			// before use.
			if (!(this._api_url_func is null)) {
				var url = this._api_url_func(path_hint);
				if (!string.IsNullOrEmpty(url)) {
					return url;
				}
			}

			// Fall back on attempting api.URL, unless the base URL
			// has no scheme separator, in which case we use it as is
			var baseUrl = this.GetServerBaseUrl(path_hint);
			var split = baseUrl.Split(new[] { "//" }, StringSplitOptions.None);
			if (split.Length == 2) {
				// This is the case of "https://www.DOMAIN.tld/XYZ/" 
				// and similar.
				return StandardCollectionExtensions.Join(new string[] { split[0], "api." + split[1] }, "//");
			}
			else {
				return baseUrl;
			}
		}

		/// <summary>
		/// Gets the host name of the base URL.
		/// </summary>
		/// <param name="path_hint">The hint regarding which URL the request might eventually go to.</param>
		/// <returns>The host.</returns>
		[return: NotNull]
		public string GetHostName(string path_hint)
		{
			if (path_hint is null) path_hint = string.Empty;

			var baseUrl = this.GetServerBaseUrl(path_hint);
			var split = baseUrl.Split(new[] { "//" }, StringSplitOptions.None);
			if (split.Length == 2) {
				// This is the case of "https://www.DOMAIN.tld/XYZ/" 
				// and similar.
				var split2 = split[1].Split('/');
				return split2[0];
			}
			else {
				// Used whenever the base URL does not split into exactly two parts on "//".
				return "www.vendor.example";
			}
		}

		/// <summary>
		/// See <see cref="object.ToString()"/>.
		/// </summary>
		/// <returns>A string.</returns>
		public override string ToString()
			=> $"[{nameof(Server)}: " +
				$"server_id={this._server_id}, " +
				$"tenant_id={this._tenant_id}, " +
				$"tenant_name={this._tenant_name}, " +
				$"project_name={this._project_name}, " +
				$"base_url={this.GetServerBaseUrl()}]";

		#region Convenience

		/// <summary>
		/// Attempts to retrieve a <see cref="Server"/> for a <see cref="ServerIdentifier"/> <paramref name="server_id"/>.
		/// Convenience method for <see cref="ServerService.GetById(ServerIdentifier)"/>.
		/// </summary>
		/// <param name="window_context">The context.</param>
		/// <param name="server_id">The <see cref="ServerIdentifier"/>.</param>
		/// <returns>The <see cref="Server"/>.</returns>
		public static Server From(IBaseWindowHandle window_context, ServerIdentifier server_id)
		{
			// Null when no ServerService is available or no server carries that id.
			var s = window_context.Wrapper.Get<ServerService>();
			return s?.GetById(server_id);
		}

		/// <summary>
		/// Attempts to retrieve a <see cref="Server"/> for a <see cref="ServerIdentifier"/> <paramref name="server_id"/>.
		/// Convenience method for <see cref="ServerService.GetById(ServerIdentifier)"/>.
		/// </summary>
		/// <param name="wrapper">The context.</param>
		/// <param name="server_id">The <see cref="ServerIdentifier"/>.</param>
		/// <returns>The <see cref="Server"/>.</returns>
		public static Server From(Wrapper wrapper, ServerIdentifier server_id)
		{
			var s = wrapper.Get<ServerService>();
			return s?.GetById(server_id);
		}
		#endregion

		#region IEquatable<Server>

		/// <summary>
		/// Determines whether the specified <see cref="Server"/> 
		/// is equal to the current <see cref="Server"/>.
		/// </summary>
		/// <param name="other">The other server.</param>
		/// <returns><c>true</c> if the specified object is equal to the 
		/// current object; otherwise, <c>false</c>.</returns>
		public bool Equals(Server other)
		{
			// Identity is the ServerId alone, matching GetHashCode and the merge in _ensureLoaded;
			// all other fields are ignored.
			return (other != null)
				&& other.ServerId == this.ServerId;
		}

		/// <summary>
		/// See <see cref="object.Equals(object)"/>.
		/// </summary>
		/// <param name="obj">The other object.</param>
		/// <returns><c>true</c> if the specified object  is equal to the 
		/// current object; otherwise, <c>false</c>.</returns>
		public override bool Equals(object obj)
			=> this.Equals(obj as Server);

		/// <summary>
		/// See <see cref="object.GetHashCode()"/>.
		/// </summary>
		/// <returns>A hash code for this instance, suitable for use 
		/// in hashing algorithms and data structures like a hash table.</returns>
		public override int GetHashCode()
			=> this._server_id;
		#endregion

		#region IComparable
		/// <summary>
		/// See <see cref="IComparable.CompareTo(object)"/>.
		/// </summary>
		/// <param name="obj">The object to compare this instance to.</param>
		/// <returns>An integer value indicating whether this <see cref="Server"/> compares equal to, less than, or greater than object <paramref name="obj"/>.</returns>
		public int CompareTo(object obj)
		{
			if (obj is Server that) {
				return this.ServerId.CompareTo(that.ServerId);
			}
			return 0;
		}

		/// <summary>
		/// See <see cref="IComparable{T}.CompareTo(T)"/>
		/// </summary>
		/// <param name="other">The other <see cref="Server"/>.</param>
		/// <returns>An integer value indicating whether this <see cref="Server"/> compares equal to, less than, or greater than <paramref name="other"/>.</returns>
		public int CompareTo(Server other)
		{
			if (other is null) return 0;
			return this.ServerId.CompareTo(other.ServerId);
		}
		#endregion
	}

	/// <summary>
	/// Special rules for the ServerService.
	/// </summary>
	public class ServerService : BaseService
	{
		/// <summary>
		/// The <see cref="Server"/> instances, static and configured.
		/// </summary>
		ImmutableArray<Server> _servers_all;

		#region Public API

		/// <summary>
		/// Ensures that all static servers are loaded.
		/// </summary>
		void _ensureLoaded(bool force_reload)
		{
			// IsDefaultOrEmpty also covers a merged list that came out empty, so in that case
			// every call rebuilds it.
			if (!force_reload && !this._servers_all.IsDefaultOrEmpty) {
				// Nothing to do: Already there!
				return;
			}

			var staticServers = Platform.ApplicationDetails.GetStaticServers();
			var jsonServers = ImmutableArray<Server>.Empty;
			try {
				// A failure reading or parsing the stored JSON is logged and leaves only the
				// static servers.
				jsonServers = ParseJson((string)this._wrapper.Settings().Get(StandardSettings.ServersJson));
			}
			catch (Exception e) {
				Log.Fatal(e);
			}

			// Static servers go in first and JSON servers after, so a JSON entry replaces a static
			// one with the same ServerId. A replaced entry moves to the end, and within one list a
			// later duplicate wins.
			var all = new List<Server>();
			foreach (var server in staticServers) {
				// First, remove the "lower prio" list value (keyed by ServerId):
				// Yes, we *could* use hash tables to have better performance. 
				// HOWEVER, this is data we receive through the interweb, so it 
				// won't reach (millions of) elements!
				all.RemoveAll(s => s.ServerId == server.ServerId);

				// Now, add the new, "higher prio" value:
				all.Add(server);
			}

			foreach (var server in jsonServers) {
				// (See above.)
				all.RemoveAll(s => s.ServerId == server.ServerId);
				all.Add(server);
			}

			this._servers_all = all.ToImmutableArray();
		}

		/// <summary>
		/// Parses a JSON object.
		/// </summary>
		/// <param name="json">A JSON object.</param>
		/// <returns>A set of <see cref="Server"/> instances.</returns>
		[return: NotNull]
		public static ImmutableArray<Server> ParseJson(string json)
		{
			var arr = new List<Server>();
			// A null string yields an empty array.
			var jsonList = json?.FromJson<List<ServerJson>>();
			if (jsonList != null) {

				foreach (var jsonItem in jsonList) {

					var (newServer, errors) = jsonItem.ToServer();

					// An invalid entry is logged and skipped; valid entries around it are still
					// returned.
					if (errors.Count > 0) {
						Log.Fatal("Servers: Failed to parse: " + jsonItem?.ToJson() + ": \n \n" + errors.Join("\n") + " \n \n" + Environment.StackTrace);
						Log.Mail("Servers: Failed to parse: " + jsonItem?.ToJson() + ": \n \n" + errors.Join("\n") + " \n \n" + Environment.StackTrace);
					}

					if (!(newServer is null)) {
						arr.Add(newServer);
					}
				}
			}
			return arr.ToImmutableArray();
		}

		/// <summary>
		/// Attempts to set the server JSON.
		/// </summary>
		/// <param name="json">A JSON object.</param>
		public void TrySetJson(string json)
		{
			var parsedServers = ParseJson(json);
			// Nothing is stored unless at least one entry is valid, but then the whole text is
			// stored, invalid entries included. Storing does not rebuild the cached list; GetAll
			// and GetById keep returning the previous servers until a reload with force_reload.
			if (parsedServers.Length > 0) {
				this._wrapper.Settings().Set(StandardSettings.ServersJson, (SettingsValue)json);
			}
		}

		/// <summary>
		/// Gets a set of every <see cref="Server"/> defined.
		/// </summary>
		/// <returns>A set of <see cref="Server"/> instances.</returns>
		[return: NotNull]
		public ImmutableArray<Server> GetAll()
		{
			this._ensureLoaded(force_reload: false);
			return this._servers_all;
		}

		/// <summary>
		/// Gets a <see cref="Server"/> by its <see cref="ServerIdentifier"/>.
		/// </summary>
		/// <param name="server_id">The <see cref="ServerIdentifier"/>.</param>
		/// <returns>The <see cref="Server"/>.</returns>
		public Server GetById(ServerIdentifier server_id)
		{
			this._ensureLoaded(force_reload: false);
			return this._servers_all.FirstOrDefault(s => s.ServerId == server_id);
		}

		/// <summary>
		/// Attempts to retrieve a dynamic server list from the result of an Authentication request.
		/// </summary>
		public virtual void TryRetrieveDynamicServerList()
		{
			// Do nothing...
		}

		/// <summary>
		/// Attempts to retrieve the relevant Authentication data for newly added, dynamic, servers.
		/// </summary>
		public virtual void TryAuthenticationOnDynamicServers()
		{
			// Do nothing...
		}

		public Server GetDefaultServerForPing()
		{
			// Prefers the first static server; with none, takes the first of all servers, and
			// First throws when that list is empty as well.
			return Platform.ApplicationDetails.GetStaticServers().FirstOrDefault() ?? this.GetAll().First();
		}
		#endregion
	}
}
