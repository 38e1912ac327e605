/*
 * Immutable configuration records: ServerConfig holds per-server switches for uploading logs, rows
 * and files, downloading rows and files, plus a list of table names, and ServerClusterConfig holds
 * cluster-wide flags, passcodes and its own table-name list. Both take every value through the
 * constructor and expose it as readonly fields, so nothing is reassigned after construction.
 */
using System;
using System.Collections.Generic;

namespace ALVITIA.Standard
{
    public sealed class ServerConfig
    {
        public readonly bool UploadLogs;
        public readonly bool UploadRows;
        public readonly bool UploadFiles;
        public readonly bool DownloadRows;
        public readonly bool DownloadFiles;

        /// <summary>
        /// Stored as the reference passed in; readonly only stops reassignment, not changes made
        /// through a mutable list the caller still holds.
        /// </summary>
        public readonly IReadOnlyList<string> UnsynchronizedTables;

        public ServerConfig(
            bool upload_logs,
            bool upload_rows,
            bool upload_files,
            bool download_rows,
            bool download_files,
            IReadOnlyList<string> unsynchronized_tables)
        {
            this.UploadLogs = upload_logs;
            this.UploadRows = upload_rows;
            this.UploadFiles = upload_files;
            this.DownloadRows = download_rows;
            this.DownloadFiles = download_files;
            this.UnsynchronizedTables = unsynchronized_tables;
        }
    }

    public sealed class ServerClusterConfig
    {
        public readonly bool IsProduction;
        public readonly bool UseUnencryptedHttpForPing;
        public readonly bool AllowUnencryptedHttpPassword;

        /// <summary>
        /// Kept as given, like UnsynchronizedTables, with no null check and no copy.
        /// </summary>
        public readonly IReadOnlyList<String> Passcodes;
        public readonly IReadOnlyList<string> UnsynchronizedTables;

        public ServerClusterConfig(
            bool is_production,
            bool use_unencrypted_http_for_ping,
            bool allow_unencrypted_http_password,
            IReadOnlyList<String> passcodes,
            IReadOnlyList<string> unsynchronized_tables)
        {
            this.IsProduction = is_production;
            this.UseUnencryptedHttpForPing = use_unencrypted_http_for_ping;
            this.AllowUnencryptedHttpPassword = allow_unencrypted_http_password;

            this.Passcodes = passcodes;
            this.UnsynchronizedTables = unsynchronized_tables;
        }
    }
}
