// Stand-in for the outside ProcessHacker.Native library, which no registry here serves: only the
// members GlgpsRunDll calls, reading a live process's details from Linux's /proc.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace ProcessHacker.Native
{
    public static class FileUtils
    {
        /// <summary>
        /// Linux names a process's image by its file's path already, so only the full form is made.
        /// </summary>
        public static string GetFileName(string nativeName)
        {
            return Path.GetFullPath(nativeName);
        }
    }
}

namespace ProcessHacker.Native.Security
{
    [Flags]
    public enum ProcessAccess
    {
        VmRead = 0x10,
        QueryLimitedInformation = 0x1000
    }
}

namespace ProcessHacker.Native.Objects
{
    using ProcessHacker.Native.Security;

    public enum PebOffset
    {
        CurrentDirectoryPath
    }

    public class ProcessHandle : IDisposable
    {
        [DllImport("libc", SetLastError = true)]
        private static extern int readlink(string path, byte[] buffer, int size);

        [DllImport("libc")]
        private static extern long sysconf(int name);

        private const int _SC_CLK_TCK = 2;

        private readonly string procDir;

        /// <summary>
        /// Throws when no process has this id, as opening a handle to it would fail.
        /// </summary>
        public ProcessHandle(int pid, ProcessAccess access)
        {
            procDir = "/proc/" + pid + "/";

            if (pid <= 0 || !Directory.Exists(procDir))
            {
                throw new ArgumentException("No process has the id " + pid + ".");
            }
        }

        public string GetImageFileName()
        {
            return ReadLink("exe");
        }

        /// <summary>
        /// The start time in /proc/PID/stat counts clock ticks from boot; /proc/stat's btime is the
        /// boot time in seconds since 1970 (UTC).
        /// </summary>
        public DateTime GetCreateTime()
        {
            string stat = File.ReadAllText(procDir + "stat");
            // The fields after the name, which may hold spaces, start with the state, field 3.
            string[] fields = stat.Substring(stat.LastIndexOf(')') + 2).Split(' ');
            long startTicks = long.Parse(fields[22 - 3]);
            long bootTime = 0;

            foreach (string line in File.ReadAllLines("/proc/stat"))
            {
                if (line.StartsWith("btime "))
                {
                    bootTime = long.Parse(line.Substring(6));
                }
            }

            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)
                .AddSeconds(bootTime + (double)startTicks / sysconf(_SC_CLK_TCK)).ToLocalTime();
        }

        /// <summary>
        /// The sizes in bytes from /proc/PID/statm: total, resident, shared, text, (unused), data and
        /// stack, (unused).
        /// </summary>
        public long[] GetMemoryStatistics()
        {
            string[] pages = File.ReadAllText(procDir + "statm").Trim().Split(' ');
            long[] sizes = new long[pages.Length];

            for (int i = 0; i < pages.Length; i++)
            {
                sizes[i] = long.Parse(pages[i]) * Environment.SystemPageSize;
            }

            return sizes;
        }

        /// <summary>
        /// The arguments, each ended by a NUL in /proc/PID/cmdline, joined by spaces.
        /// </summary>
        public string GetCommandLine()
        {
            return File.ReadAllText(procDir + "cmdline").TrimEnd('\0').Replace('\0', ' ');
        }

        public string GetPebString(PebOffset offset)
        {
            return ReadLink("cwd");
        }

        private string ReadLink(string name)
        {
            byte[] buffer = new byte[4096];
            int length = readlink(procDir + name, buffer, buffer.Length);

            if (length < 0)
            {
                throw new IOException("Cannot read " + procDir + name + " (errno " + Marshal.GetLastWin32Error() + ").");
            }

            return Encoding.UTF8.GetString(buffer, 0, length);
        }

        /// <summary>
        /// Nothing is held open: each call reads /proc afresh.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
