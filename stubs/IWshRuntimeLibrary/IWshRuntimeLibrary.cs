// Stand-in for the Windows Script Host object model COM library (IWshRuntimeLibrary). It only
// lets this part build here: the real COM server exists only on Windows. Off Windows,
// Marshal.GetTypeFromCLSID gives null, so CreateShortcut cannot run.

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// The shell object that creates shortcuts.
    /// </summary>
    public interface WshShell
    {
        /// <summary>
        /// Returns an IWshShortcut for the link path; nothing is written until Save.
        /// </summary>
        object CreateShortcut(string path_link);
    }

    /// <summary>
    /// A shortcut file.
    /// </summary>
    public interface IWshShortcut
    {
        string Description { get; set; }
        string TargetPath { get; set; }
        string Arguments { get; set; }
        string IconLocation { get; set; }

        /// <summary>
        /// Writes the shortcut to disk.
        /// </summary>
        void Save();
    }
}
