using System;

namespace ValvoZa.DW.Utils
{
    public static class FileUtils
    {
        /// <summary>
        /// The file path out of a command line: the quoted part, or the text up to the first space,
        /// with environment variables expanded. E.g. "\"%windir%\\a b.exe\" /x" gives
        /// C:\Windows\a b.exe.
        /// </summary>
        public static string ExtractPath(string commandLine)
        {
            string text = Environment.ExpandEnvironmentVariables(commandLine).Trim();

            if (text.StartsWith("\""))
            {
                int end = text.IndexOf('"', 1);
                return end < 0 ? text.Substring(1) : text.Substring(1, end - 1);
            }

            int space = text.IndexOf(' ');
            return space < 0 ? text : text.Substring(0, space);
        }

        /// <summary>
        /// Rooted with a drive (C:\) or a UNC share (\\server).
        /// </summary>
        public static bool IsAbsolutePath(string path)
        {
            return (path.Length >= 3 && char.IsLetter(path[0]) && path[1] == ':' && (path[2] == '\\' || path[2] == '/'))
                || path.StartsWith("\\\\");
        }
    }
}
