using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ValvoZa.DW.InstallHelper
{
    /// <summary>
    /// Runs a downloaded setup of the application on its behalf (AppUpdate extracts this program
    /// from its resources), or dumps its own constants for /DumpConstants.
    /// </summary>
    static class Program
    {
        private const string UpdateCommand = "updateValvoZa;setupPath=";
        private const string DumpCommand = "/DumpConstants";
        private const string DumpFileName = "DwHelper_dump.txt";

        static int Main(string[] args)
        {
            if (args.Length == 0)
                return 1;

            if (args[0] == DumpCommand)
            {
                File.WriteAllText(Path.Combine(Path.GetTempPath(), DumpFileName),
                    "DWInstallHelper version: " + Assembly.GetExecutingAssembly().GetName().Version + Environment.NewLine +
                    "Commands: " + UpdateCommand + "<setup file> <setup arguments>, " + DumpCommand + Environment.NewLine);
                return 0;
            }

            if (args[0].StartsWith(UpdateCommand))
            {
                // The setup path, which may hold spaces, runs up to the first argument that starts
                // with '/'; the setup's own arguments follow and are handed on as they came.
                int pathParts = args.TakeWhile(arg => !arg.StartsWith("/")).Count();
                string setupPath = string.Join(" ", args.Take(pathParts)).Substring(UpdateCommand.Length);
                using (Process setup = Process.Start(setupPath, string.Join(" ", args.Skip(pathParts))))
                {
                    setup.WaitForExit();
                    return setup.ExitCode;
                }
            }

            return 1;
        }
    }
}
