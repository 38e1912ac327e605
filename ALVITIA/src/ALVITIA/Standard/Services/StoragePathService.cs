/*
 * Resolves the directories where the app keeps its files, each built as a base directory joined
 * with a relative subdirectory. The relative part is a fixed company folder, then an app folder
 * and an optional session folder. The base part comes from an override delegate when one is set
 * and returns non-null, and otherwise from OS-specific special folders. Internal, external and
 * sdcard variants each pair one base with either the app or the shared subdirectory. Overrides and
 * the session name are plain fields read on every call, so setting them changes all later results.
 */
using System;
using ALVITIA.Logging;
using System.IO;
using Newtonsoft.Json.Linq;
using System.Collections.Immutable;
using ALVITIA;
using ALVITIA.Ioc;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Net.NetworkInformation;


namespace ALVITIA.Standard.Services {
    public sealed class StoragePathService : BaseService, IStoragePathService {

        /// <summary>
        /// Optional base providers, invoked anew on every lookup, so a delegate can return a
        /// different path over time; a null result falls back to the platform default.
        /// </summary>
        Func<string> _override_internal_base = null;
        Func<string> _override_external_base = null;
        Func<string[]> _override_sdcard_bases = null;

        bool _has_custom_directories = false;

        string _session_directory_name = null;






        public string GetCompanyDirectoryName() {
            return "syvonex";
        }
        public string GetSessionDirectoryName() {
            return _session_directory_name;
        }
        public void SetSessionDirectoryName(string value) {
            // The null-conditional call keeps a null input null; GetAppSubdirectory treats null
            // and empty alike anyway.
            _session_directory_name = value?.NullIfEmpty();
        }
        public string GetAppDirectoryName() {
            // Removes every "-v3" from the short app name, then lowercases it, e.g. "Scan-v3"
            // gives "scan", or "scan_esr" on an extended support release; the removal is
            // case-sensitive and runs first, so "-V3" would survive as "-v3".
            string str = Platform.ApplicationDetails.AppNameShort.Replace("-v3", "").ToLowerInvariant();
            if(Platform.ApplicationDetails.IsExtendedSupportRelease) {
                str += "_esr";
            }
            return str;
        }
        /// <summary>
        /// Example: "syvonex/scan", or "syvonex/scan/session/abc" when a session name is set.
        /// Null and empty session names both leave out the session part.
        /// </summary>
        public string GetAppSubdirectory() {
            string path = GetCompanyDirectoryName() + Path.DirectorySeparatorChar + GetAppDirectoryName();
            if(!string.IsNullOrEmpty(_session_directory_name)) {
                path = path + Path.DirectorySeparatorChar + "session" + Path.DirectorySeparatorChar + _session_directory_name;
            }
            return path;
        }
        public string GetSharedSubdirectory() {
            return GetCompanyDirectoryName();
        }

        public string GetInternalAppDirectory() {
            // On Android the internal app and shared directories are the Documents folder itself,
            // without company, app or session subfolders and without consulting the internal base
            // override.
            if(Platform.Is(OperatingSystem.Android)) {
                return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            }
            return Path.Combine(GetInternalBaseDirectory(), GetAppSubdirectory());
        }
        public string GetExternalAppDirectory() {
            return Path.Combine(GetExternalBaseDirectory(), GetAppSubdirectory());
        }
        public string GetSdcardAppDirectory() {
            return Path.Combine(GetSdcardBaseDirectory(), GetAppSubdirectory());
        }

        public string GetInternalSharedDirectory() {
            if(Platform.Is(OperatingSystem.Android)) {
                return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            }
            return Path.Combine(GetInternalBaseDirectory(), GetSharedSubdirectory());
        }
        public string GetExternalSharedDirectory() {
            return Path.Combine(GetExternalBaseDirectory(), GetSharedSubdirectory());
        }
        public string GetSdcardSharedDirectory() {
            return Path.Combine(GetSdcardBaseDirectory(), GetSharedSubdirectory());
        }

        public string GetInternalBaseDirectory() {
            {
                // The inner block only scopes the temporary; a non-null override result wins over
                // every platform default.
                string str = _override_internal_base?.Invoke();
                if(str!=null)
                	return str;
            }
            if(Platform.Is(OperatingSystem.Android)) {                
                return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            }
            if(Platform.Is(OperatingSystem.iOS)) {                
                // On iOS the base is the Library folder reached one level up from Documents; the
                // ".." segment stays in the returned path.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "..", "Library");
            }
            if(Platform.Is(OperatingSystem.Windows)) {                
                // Windows and Linux both use .apps/DATA under the user's home; Linux reads HOME
                // from the environment.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".apps", "DATA");
            }
            if(Platform.Is(OperatingSystem.Linux)) {                
                return Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".apps", "DATA");
            }
            // Other platforms use the local application data folder; this fallback is the only
            // point where the internal base differs from the external one, which uses
            // ApplicationData.
            return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        }
        public string GetExternalBaseDirectory() {
            {
                string str = _override_external_base?.Invoke();
                if(str!=null)
                	return str;
            }
            if(Platform.Is(OperatingSystem.Android)) {
                return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            }
            if(Platform.Is(OperatingSystem.iOS)) {                
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "..", "Library");
            }
            if(Platform.Is(OperatingSystem.Windows)) {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".apps", "DATA");
            }
            if(Platform.Is(OperatingSystem.Linux)) {
                return Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".apps", "DATA");
            }
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        }
        public string GetSdcardBaseDirectory() {
            {
                // Candidates are tried in order; the first that exists and already contains the
                // app subdirectory is returned, and a candidate whose check throws is printed to
                // the console and skipped.
                string[] sdcard_candidates = _override_sdcard_bases?.Invoke();
                if(sdcard_candidates!=null) {
                    foreach(var candidate in sdcard_candidates) {
                        try {
                            if(Directory.Exists(candidate) && Directory.Exists(Path.Combine(candidate, Wrapper.Get<IStoragePathService>().GetAppSubdirectory()))) {
                                return candidate;
                            }
                        }
                        catch(Exception ex) {
                            System.Console.WriteLine(ex);
                        }
                    }
                }
            }
            // With no provider, or no candidate passing the check, the sdcard base is the external
            // base.
            return GetExternalBaseDirectory();
        }
        public string[] GetPossibleSdcardBaseDirectories() {
            // Returns the raw candidate list without any existence check, or an empty array when
            // no provider is set or it returns null.
            return _override_sdcard_bases?.Invoke() ?? new string[] { };
        }

        public void SetInternalBaseDirectory(string path) {
            // The string overloads capture the path in a closure; passing null restores the
            // platform default, because lookups treat a null result as no override.
            _override_internal_base=() => path;
        }
        public void SetExternalBaseDirectory(string path) {
            _override_external_base=() => path;
        }

        public void SetInternalBaseDirectory(Func<string> path_func) {
            _override_internal_base=path_func;
        }
        public void SetExternalBaseDirectory(Func<string> path_func) {
            _override_external_base=path_func;
        }
        public void SetPossibleSdcardBaseDirectories(Func<string[]> path_func) {
            _override_sdcard_bases=path_func;
        }

        public bool HasCustomDirectories() {
            return _has_custom_directories;
        }
        public void SetHasCustomDirectories(bool value) {
            _has_custom_directories=value;
        }
    }
}
