// Stand-in for the outside ShellLib library, which no registry here serves: only the members
// GlgpsRunDll calls. It hands the file to the Linux desktop's opener, xdg-open.
using System.Diagnostics;

namespace ShellLib
{
    public class ShellExecute
    {
        /// <summary>
        /// Kept for the caller: xdg-open has no verbs and opens the file with its usual program.
        /// </summary>
        public string Verb;
        public string Path;

        /// <summary>
        /// Mono's own shell-execute does not hand a file that is not executable to xdg-open, so the
        /// opener is started by name.
        /// </summary>
        public void Execute()
        {
            Process.Start("xdg-open", "\"" + Path + "\"");
        }
    }
}
