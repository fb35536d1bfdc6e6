using System.Diagnostics;

namespace UacHelper
{
    public static class UAC
    {
        /// <summary>
        /// Kills every process of that name; with exceptCurrent the calling process is spared.
        /// </summary>
        public static void KillProcess(string processName, bool exceptCurrent)
        {
            int currentId = Process.GetCurrentProcess().Id;

            foreach (Process process in Process.GetProcessesByName(processName))
            {
                if (!exceptCurrent || process.Id != currentId)
                    process.Kill();
            }
        }
    }
}
