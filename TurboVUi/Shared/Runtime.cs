/*
 * Detects the host platform: Windows by the Win32 platform IDs, Linux as anything else, and WSL as
 * Linux with a /mnt/c/windows directory present.
 */
using System;
using System.IO;

namespace Shared
{
    public class Runtime
    {
        public static bool IsLinux()
        {
            // Any platform that isn't Windows, macOS included, counts as Linux here.
            return !IsWindows();
        }

        public static bool IsWindows()
        {
            return System.Environment.OSVersion.Platform == PlatformID.Win32S ||
                System.Environment.OSVersion.Platform == PlatformID.Win32Windows ||
                System.Environment.OSVersion.Platform == PlatformID.Win32NT;
        }

        public static bool IsWSL()
        {
            return Runtime.IsLinux() &&
                Directory.Exists(Path.Combine("/mnt", "c", "windows"));
        }
    }
}
