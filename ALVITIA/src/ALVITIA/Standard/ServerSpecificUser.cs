using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;

namespace ALVITIA.Standard
{
	/// <summary>
	/// <see cref="IUser"/> for an individual <see cref="Server"/>.
	/// </summary>
	public sealed class ServerSpecificUser : IServerSpecificUser, IEquatable<IServerSpecificUser>, IComparable<IServerSpecificUser>, IEquatable<ServerSpecificUser>
	{
		/// <summary>
		/// Equality and hash use user_guid alone, so the same GUID under two different server_id
		/// values compares equal, and two null GUIDs are equal too.
		/// </summary>
		public ServerIdentifier server_id;
		public RowIdentifier user_id;
		public string user_guid;
		public EquatableList<string> user_roles;
		public EquatableList<string> user_companies;
		public EquatableList<string> user_names;
		public EquatableList<string> user_pass_hashes;
		public string user_email;
		public string user_phone;
		public string user_cellphone;
		public string user_first;
		public string user_last;
		public string user_pseudonym;
		public EquatableList<string> user_groups;
		public EquatableList<string> user_teams;
		public long user_inactivity_timeout_app;
		public string user_addr_street;
		public string user_addr_zip;
		public string user_addr_city;
		public EquatableList<RowIdentifier> user_division_cluster_ids;
		public EquatableList<RowIdentifier> user_division_ids;
		public EquatableList<RowIdentifier> user_division_sub_ids;

		// Ignore in Serialization:
		public string user_name_default => user_names.DefaultValue;
		public string user_company_default => user_companies.DefaultValue;

		#region IServerSpecificUser

		ServerIdentifier IServerSpecificUser.server_id => this.server_id;
		RowIdentifier IServerSpecificUser.user_id => this.user_id;
		/// <summary>
		/// The interface view turns null strings into empty ones; list fields are passed through
		/// unchanged.
		/// </summary>
		string IServerSpecificUser.user_guid => this.user_guid ?? string.Empty;
		EquatableList<string> IServerSpecificUser.user_roles => this.user_roles;
		EquatableList<string> IServerSpecificUser.user_companies => this.user_companies;
		EquatableList<string> IServerSpecificUser.user_names => this.user_names;
		EquatableList<string> IServerSpecificUser.user_pass_hashes => this.user_pass_hashes;
		string IServerSpecificUser.user_email => this.user_email ?? string.Empty;
		string IServerSpecificUser.user_phone => this.user_phone ?? string.Empty;
		string IServerSpecificUser.user_cellphone => this.user_cellphone ?? string.Empty;
		string IServerSpecificUser.user_first => this.user_first ?? string.Empty;
		string IServerSpecificUser.user_last => this.user_last ?? string.Empty;
		string IServerSpecificUser.user_pseudonym => this.user_pseudonym ?? string.Empty;
		EquatableList<string> IServerSpecificUser.user_groups => this.user_groups;
		EquatableList<string> IServerSpecificUser.user_teams => this.user_teams;
		long IServerSpecificUser.user_inactivity_timeout_app => this.user_inactivity_timeout_app;
		string IServerSpecificUser.user_addr_street => this.user_addr_street ?? string.Empty;
		string IServerSpecificUser.user_addr_zip => this.user_addr_zip ?? string.Empty;
		string IServerSpecificUser.user_addr_city => this.user_addr_city ?? string.Empty;
		EquatableList<RowIdentifier> IServerSpecificUser.user_division_cluster_ids => this.user_division_cluster_ids;
		EquatableList<RowIdentifier> IServerSpecificUser.user_division_ids => this.user_division_ids;
		EquatableList<RowIdentifier> IServerSpecificUser.user_division_sub_ids => this.user_division_sub_ids;
		string IServerSpecificUser.user_company_default => this.user_company_default ?? string.Empty; // Ignore in Serialization
		string IServerSpecificUser.user_name_default => this.user_name_default ?? string.Empty; // Ignore in Serialization
		#endregion

		#region Serialization (See UserSerializationExtensions.cs)
		/// <summary>
		/// Fields are stored by position between copies of this separator, so no stored value may
		/// contain it; one that did would shift every later field on reading.
		/// </summary>
		static readonly string _serialization_separator = "/####/";

		/// <summary>
		/// Writes 28 fixed slots, each followed by the separator, the last one included. The order
		/// must match Deserialize slot for slot. Empty slots hold places for fields not stored here
		/// so that later fields keep their positions.
		/// </summary>
		public static string Serialize(IServerSpecificUser value)
		{
			// Shortcut: No user set
			if (value is null) return string.Empty;

			// Shortcut: No GUID set
			if (string.IsNullOrEmpty(value.user_guid)) return string.Empty;

			var sb = new StringBuilder();

			sb.Append(((long)value.server_id).ToString());
			sb.Append(_serialization_separator);

			sb.Append(((long)value.user_id).ToString());
			sb.Append(_serialization_separator);

			sb.Append(value.user_guid ?? string.Empty);
			sb.Append(_serialization_separator);

			sb.Append(UserSerializationExtensions.StoreStrings(value.user_roles.Values) ?? string.Empty);
			sb.Append(_serialization_separator);

			sb.Append(UserSerializationExtensions.StoreStrings(value.user_companies.Values) ?? string.Empty);
			sb.Append(_serialization_separator);

			sb.Append(UserSerializationExtensions.StoreStrings(value.user_names.Values) ?? string.Empty);
			sb.Append(_serialization_separator);

			sb.Append(UserSerializationExtensions.StoreStrings(value.user_pass_hashes.Values) ?? string.Empty);
			sb.Append(_serialization_separator);

			// Placeholder slot 8, skipped on reading.
			sb.Append(string.Empty);
			sb.Append(_serialization_separator);

			sb.Append(value.user_email ?? string.Empty);
			sb.Append(_serialization_separator);

			sb.Append(value.user_phone ?? string.Empty);
			sb.Append(_serialization_separator);

			sb.Append(value.user_cellphone ?? string.Empty);
			sb.Append(_serialization_separator);

			sb.Append(value.user_first ?? string.Empty);
			sb.Append(_serialization_separator);

			sb.Append(value.user_last ?? string.Empty);
			sb.Append(_serialization_separator);

			sb.Append(value.user_pseudonym ?? string.Empty);
			sb.Append(_serialization_separator);

			// Slots 15 and 16 are placeholders, skipped on reading.
			sb.Append(string.Empty);
			sb.Append(_serialization_separator);

			sb.Append(string.Empty);
			sb.Append(_serialization_separator);

			sb.Append(value.user_addr_street ?? string.Empty);
			sb.Append(_serialization_separator);

			sb.Append(value.user_addr_zip ?? string.Empty);
			sb.Append(_serialization_separator);

			sb.Append(value.user_addr_city ?? string.Empty);
			sb.Append(_serialization_separator);

			sb.Append(UserSerializationExtensions.StoreIds(value.user_division_cluster_ids.Values));
			sb.Append(_serialization_separator);

			sb.Append(UserSerializationExtensions.StoreIds(value.user_division_ids.Values));
			sb.Append(_serialization_separator);

			sb.Append(UserSerializationExtensions.StoreIds(value.user_division_sub_ids.Values));
			sb.Append(_serialization_separator);

			// Slots 23 to 25 are placeholders; groups, teams and the timeout follow them.
			sb.Append(string.Empty); // NOT PRESENT!
			sb.Append(_serialization_separator);

			sb.Append(string.Empty); // NOT PRESENT!
			sb.Append(_serialization_separator);

			sb.Append(string.Empty); // NOT PRESENT!
			sb.Append(_serialization_separator);

			sb.Append(UserSerializationExtensions.StoreStrings(value.user_groups.Values) ?? string.Empty);
			sb.Append(_serialization_separator);

			sb.Append(UserSerializationExtensions.StoreStrings(value.user_teams.Values) ?? string.Empty);
			sb.Append(_serialization_separator);

			sb.Append(value.user_inactivity_timeout_app.ToString());
			sb.Append(_serialization_separator);

			return sb.ToString();
		}

		static ConcurrentCache<string, IServerSpecificUser> _cache_deserialize
			= ConcurrentCache.Create<string, IServerSpecificUser>();

		public static IServerSpecificUser Deserialize(Wrapper wrapper, string value)
		{
			// Null or empty input gives null, the counterpart of the empty result Serialize
			// returns.
			if (string.IsNullOrEmpty(value)) return null;

			// The span overload does the parsing; this overload caches results keyed by the full
			// text.
			return _cache_deserialize.Get(wrapper, value, x => ServerSpecificUser.Deserialize(wrapper, x.AsSpan()));
		}

		/// <summary>
		/// Reads slots in the order Serialize wrote them. Each MoveNext advances exactly one slot,
		/// so adding or removing a field here without doing the same in Serialize shifts every
		/// later field.
		/// </summary>
		public static IServerSpecificUser Deserialize(Wrapper wrapper, ReadOnlySpan<char> value)
		{
			var sp = value.Split(_serialization_separator.AsSpan());

			var us = new ServerSpecificUser();

			sp.MoveNext();
			us.server_id = (ServerIdentifier)sp.Current.ToLong();

			sp.MoveNext();
			us.user_id = (RowIdentifier)sp.Current.ToLong();

			sp.MoveNext();
			us.user_guid = sp.Current.ToString();

			sp.MoveNext();
			us.user_roles = sp.Current.ParseStrings();

			sp.MoveNext();
			us.user_companies = sp.Current.ParseStrings();

			sp.MoveNext();
			us.user_names = sp.Current.ParseStrings();

			sp.MoveNext();
			us.user_pass_hashes = sp.Current.ParseStrings();

			// Skips placeholder slot 8.
			sp.MoveNext();

			sp.MoveNext();
			us.user_email = sp.Current.ToString();

			sp.MoveNext();
			us.user_phone = sp.Current.ToString();

			sp.MoveNext();
			us.user_cellphone = sp.Current.ToString();

			sp.MoveNext();
			us.user_first = sp.Current.ToString();

			sp.MoveNext();
			us.user_last = sp.Current.ToString();

			sp.MoveNext();
			us.user_pseudonym = sp.Current.ToString();

			// Skips placeholder slots 15 and 16.
			sp.MoveNext();

			sp.MoveNext();

			sp.MoveNext();
			us.user_addr_street = sp.Current.ToString();

			sp.MoveNext();
			us.user_addr_zip = sp.Current.ToString();

			sp.MoveNext();
			us.user_addr_city = sp.Current.ToString();

			sp.MoveNext();
			us.user_division_cluster_ids = sp.Current.ParseIds();

			sp.MoveNext();
			us.user_division_ids = sp.Current.ParseIds();

			sp.MoveNext();
			us.user_division_sub_ids = sp.Current.ParseIds();

			// Skips placeholder slots 23 to 25.
			sp.MoveNext();

			sp.MoveNext();

			sp.MoveNext();

			sp.MoveNext();
			us.user_groups = sp.Current.ParseStrings();

			sp.MoveNext();
			us.user_teams = sp.Current.ParseStrings();

			sp.MoveNext();
			us.user_inactivity_timeout_app = sp.Current.ToLong();

			sp.MoveNext();

			return us;
		}

		#endregion

		#region Object Override
		/// <summary>
		/// See <see cref="object.ToString()"/>.
		/// </summary>
		/// <returns>A string.</returns>
		public override string ToString()
			=> $"[{nameof(ServerSpecificUser)}: " +
			$"{nameof(user_id)}={this.user_id}, " +
			$"{nameof(user_roles)}={this.user_roles}, " +
			$"{nameof(user_companies)}={this.user_companies}, " +
			$"{nameof(user_names)}={this.user_names}, " +
			$"user_pass_hash={this.user_pass_hashes}, " +
			$"{nameof(user_groups)}={this.user_groups}, " +
			$"{nameof(user_teams)}={this.user_teams}, " +
			$"{nameof(user_email)}={this.user_email}, " +
			$"{nameof(user_phone)}={this.user_phone}, " +
			$"{nameof(user_cellphone)}={this.user_cellphone}, " +
			$"{nameof(user_first)}={this.user_first}, " +
			$"{nameof(user_last)}={this.user_last}, " +
			$"{nameof(user_pseudonym)}={this.user_pseudonym}, " +
			$"{nameof(user_division_cluster_ids)}={this.user_division_cluster_ids}, " +
			$"{nameof(user_division_ids)}={this.user_division_ids}, " +
			$"{nameof(user_division_sub_ids)}={this.user_division_sub_ids}, " +
			$"{nameof(server_id)}={this.server_id}]";

		/// <summary>
		/// See <see cref="object.Equals(object)"/>.
		/// </summary>
		/// <param name="obj">The other object.</param>
		/// <returns>Whether the object is equal to this instance.</returns>
		public override bool Equals(object obj)
			=> this.Equals(obj as IServerSpecificUser);

		/// <summary>
		/// See <see cref="IEquatable{T}.Equals(T)"/>.
		/// </summary>
		/// <param name="other">The other value.</param>
		/// <returns>Whether the object is equal to this instance.</returns>
		public bool Equals(IServerSpecificUser other)
			=> (other != null) && (((IServerSpecificUser)this).user_guid == other.user_guid);

		/// <summary>
		/// See <see cref="IEquatable{T}.Equals(T)"/>.
		/// </summary>
		/// <param name="other">The other value.</param>
		/// <returns>Whether the object is equal to this instance.</returns>
		public bool Equals(ServerSpecificUser other)
			=> (other != null) && (this.user_guid == other.user_guid);

		/// <summary>
		/// See <see cref="System.Object.GetHashCode"/>.
		/// </summary>
		/// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.</returns>
		public override int GetHashCode() => ((IServerSpecificUser)this).user_guid.GetHashCode();

		/// <summary>
		/// See <see cref="IComparable{T}.CompareTo(T)"/>.
		/// </summary>
		/// <param name="other">An object to compare with this <see cref="IServerSpecificUser"/>.</param>
		/// <returns>An integer value indicating whether this <see cref="IServerSpecificUser"/> compares equal to, less than, or greater than object <paramref name="other"/>.</returns>
		public int CompareTo([AllowNull] IServerSpecificUser other)
		{
			// A null GUID on either side, or a null other, counts as empty.
			var this_guid = this.user_guid;
			if (this_guid == null) {
				this_guid = string.Empty;
			}

			var other_guid = other?.user_guid ?? string.Empty;

			// string.CompareTo uses the current culture, so the order can differ with the device
			// locale.
			return this_guid.CompareTo(other_guid);
		}
		#endregion

		#region Comparison
		/// <summary>
		/// Determines whether <see cref="ServerSpecificUser"/> instance <paramref name="x"/> and <see cref="IServerSpecificUser"/> instance <paramref name="y"/> are equal.
		/// </summary>
		/// <param name="x">An object to compare.</param>
		/// <param name="y">An object to compare.</param>
		/// <returns>Whether the objects are equal to each other.</returns>
		public static bool operator ==(ServerSpecificUser x, IServerSpecificUser y)
		{
			if (x is null) {
				if (y is null) {
					// Same type with null value, or two typeless null values, are equal.
					return true;
				}
				else {
					// A typed null is not equal to a typeless null value.
					// This could be handled by Equals() also, but I like to see it explicit like this.
					return false;
				}
			}

			// This calls the Equals-method. If _x_ is not null, his Equals impl. will handle 
			// the comparison for us.
			return x.Equals(y);
		}

		/// <summary>
		/// Determines whether <see cref="ServerSpecificUser"/> instance <paramref name="x"/> and <see cref="ServerSpecificUser"/> instance <paramref name="y"/> are equal.
		/// </summary>
		/// <param name="x">An object to compare.</param>
		/// <param name="y">An object to compare.</param>
		/// <returns>Whether the objects are equal to each other.</returns>
		public static bool operator ==(ServerSpecificUser x, ServerSpecificUser y)
		{
			if (x is null) {
				if (y is null) {
					// Same type with null value, or two typeless null values, are equal.
					return true;
				}
				else {
					// A typed null is not equal to a typeless null value.
					// This could be handled by Equals() also, but I like to see it explicit like this.
					return false;
				}
			}

			// This calls the Equals-method. If _x_ is not null, his Equals impl. will handle 
			// the comparison for us.
			return x.Equals(y);
		}

		/// <summary>
		/// Determines whether <see cref="ServerSpecificUser"/> instance <paramref name="x"/> and <see cref="IServerSpecificUser"/> instance <paramref name="y"/> are not equal.
		/// </summary>
		/// <param name="x">An object to compare.</param>
		/// <param name="y">An object to compare.</param>
		/// <returns>Whether the objects are not equal to each other.</returns>
		public static bool operator !=(ServerSpecificUser x, IServerSpecificUser y) => !(x == y);

		/// <summary>
		/// Determines whether <see cref="ServerSpecificUser"/> instance <paramref name="x"/> and <see cref="ServerSpecificUser"/> instance <paramref name="y"/> are not equal.
		/// </summary>
		/// <param name="x">An object to compare.</param>
		/// <param name="y">An object to compare.</param>
		/// <returns>Whether the objects are not equal to each other.</returns>
		public static bool operator !=(ServerSpecificUser x, ServerSpecificUser y) => !(x == y);
		#endregion
	}
}
