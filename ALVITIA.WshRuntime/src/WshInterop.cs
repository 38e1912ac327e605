/*
 * Writes a shortcut file through the Windows Script Host shell COM object, setting its
 * description, target, arguments and optional icon.
 */
using IWshRuntimeLibrary;
using System;
using System.Runtime.InteropServices;

namespace ALVITIA.WshRuntime
{
    public static class WshInterop
    {
        public static void CreateShortcut(string path_shortcut, string description, string path_exe, string arguments, string path_icon)
        {
            // Creates the shell from a fixed COM class ID and casts it to WshShell.
            WshShell shell = (WshShell)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")));
            IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(path_shortcut);
            shortcut.Description = description;
            shortcut.TargetPath = path_exe;
            shortcut.Arguments = arguments;
            // A null or empty icon path leaves IconLocation unset.
            if (!string.IsNullOrEmpty(path_icon))
            {
                shortcut.IconLocation = path_icon;
            }
            // The shortcut file is written only here.
            shortcut.Save();
        }
    }
}
