/*
 * Locates a file by bare name by searching a fixed set of system and program folders, remembering
 * each match in a cache persisted as XML. SearchPath returns an absolute extracted name unchanged,
 * then consults the cache, then searches the roots either one after another or with one
 * thread-pool worker per root. All searches share static state: a start time checked against a 30
 * second limit, and a cancel flag that Stop sets and Reset clears. In the multithreaded path, the
 * first worker to succeed calls Stop to end the others, and the caller calls Reset after all
 * workers signal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml.Serialization;

namespace ValvoZa.DW.Utils
{
    public class FileSearcher
    {
        /// <summary>
        /// These are the search roots. The second entry replaces Program Files (x86) with Program
        /// Files, because a 32-bit process on 64-bit Windows receives the x86 folder for
        /// SpecialFolder.ProgramFiles.
        /// </summary>
        private static string[] defaultDirs = new string[]
        {
            Optimization.ProgramFilesx86(),
            Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).Replace(@"Program Files (x86)", "Program Files"),
            Environment.GetFolderPath(Environment.SpecialFolder.System),
            Environment.GetEnvironmentVariable("windir") + "\\System",
            Environment.GetEnvironmentVariable("windir")
        };

        private static DateTime start;
        /// <summary>
        /// Time budget in milliseconds, measured from start; once it is exceeded, SearchFiles
        /// returns null on entry, which also stops further recursion.
        /// </summary>
        private static int limitMs = 30 * 1000;

        #region found files
        [Serializable]
        public class FileAndPath
        {
            public string Name { get; set; }
            public string Path { get; set; }

            /// <summary>
            /// Parameterless constructor used by XmlSerializer when reading the cache back.
            /// </summary>
            public FileAndPath()
            {
                Name = "";
                Path = "";
            }

            public FileAndPath(string name, string path)
            {
                Name = name;
                Path = path;
            }

            public override string ToString()
            {
                if (String.IsNullOrEmpty(Name))
                    return "Empty";
                if (String.IsNullOrEmpty(Path))
                    return "Empty";

                // For example, Name a.dll with Path C:\Windows\System32\a.dll gives a.dll in
                // C:\Windows\System32.
                return String.Format("{0} in {1}", Name, System.IO.Path.GetDirectoryName(Path));
            }
        }

        private static List<FileAndPath> foundFiles;
        public static List<FileAndPath> FoundFiles
        {
            get
            {
                // The cache is loaded from disk on first access; after that, the in-memory list is
                // returned, including entries added by searches.
                if (foundFiles == null)
                {
                    LoadFoundFiles();
                    return foundFiles;
                }
                else return foundFiles;
            }
        }

        /// <summary>
        /// This is a relative path, so the cache file is resolved against the process's current
        /// directory.
        /// </summary>
        private static string foundFilesFileName = "ff.bin";

        public static void SaveFoundFiles(string fileName)
        {
            if (String.IsNullOrEmpty(fileName))
                return;

            // An empty or never-loaded cache is not written, so an existing file is not replaced
            // by an empty list; FileMode.Create below truncates any existing file.
            if (foundFiles == null || foundFiles.Count < 1)
                return;

            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<FileAndPath>));
                if (serializer != null)
                {
                    using (System.IO.FileStream stream = new System.IO.FileStream(fileName, FileMode.Create, FileAccess.Write))
                    {
                        serializer.Serialize(stream, foundFiles);
                    }
                }
            }
            catch (Exception ex)
            {
                Notifier.DebugError(ex);
            }
        }

        public static void SaveFoundFiles()
        {
            SaveFoundFiles(foundFilesFileName);
        }

        public static void LoadFoundFiles()
        {
            LoadFoundFiles(foundFilesFileName);
        }

        public static void LoadFoundFiles(string fileName)
        {
            // A fresh empty list is assigned before any check, so a missing file, a failed read or
            // a null deserialisation all leave an empty cache rather than null.
            foundFiles = new List<FileAndPath>();
            if (String.IsNullOrEmpty(fileName))
                return;

            if (!File.Exists(fileName))
                return;

            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<FileAndPath>));
                if (serializer != null)
                {
                    using (System.IO.FileStream stream = new System.IO.FileStream(fileName, FileMode.Open, FileAccess.Read))
                    {
                        foundFiles = serializer.Deserialize(stream) as List<FileAndPath>;
                    }

                    if (foundFiles == null)
                        foundFiles = new List<FileAndPath>();
                }
            }
            catch (Exception ex)
            {
                Notifier.DebugError(ex);
            }
        }
        #endregion

        #region Multithreaded search
        private static int currentHandleIndex = -1;
        private static ManualResetEvent[] WaitHandles;
        private static long threadBarrierCount;
        private static List<string> searchResult;

        /// <summary>
        /// Worker for one root. Payload is {index, root, pattern}. The first worker to find a
        /// match, or the last to finish, cancels the others and publishes its result in searchResult. Its
        /// handle is always signalled in finally so WaitAll returns.
        /// </summary>
        private static void SearchRoot(object data)
        {
            bool found = false;
            List<string> files = null;
            // Fallback index taken from a shared counter; it is replaced below by the index passed
            // in the payload when that index is within the handle array.
            int handleIndex = currentHandleIndex++;
            try
            {
                if (data == null)
                    return;
                object[] objects = data as object[];
                if (objects == null || objects.Length < 1)
                    return;

                int index;
                int.TryParse(objects[0].ToString(), out index);
                if (index >= 0 && index < WaitHandles.Length)
                    handleIndex = index;

                string root = objects[1].ToString();
                if (String.IsNullOrEmpty(root))
                    return;
                string pattern = objects[2].ToString();
                if (String.IsNullOrEmpty(pattern))
                    return;
                files = SearchFiles(root, pattern, true);
                if (files != null && files.Count > 0)
                    found = true;
            }
            catch(Exception ex)
            {
                Logger.Report_Error(ex, "FileSearcher\nThreadPoolCallback");
            }
            finally
            {
                // threadBarrierCount counts workers still running; the increment afterwards keeps
                // a later worker from also seeing zero and overwriting searchResult with an empty result.
                Interlocked.Decrement(ref threadBarrierCount);

                // Stop sets the shared cancel flag, so the remaining workers' SearchFiles calls
                // return null at their next check.
                if (found || Interlocked.Read(ref threadBarrierCount) <= 0)
                {
                    Interlocked.Increment(ref threadBarrierCount);
                    Stop();
                    searchResult = files;
                }

                WaitHandles[handleIndex].Set();
            }
        }

        private static string SearchPathMultithreaded(string complexFileName)
        {
            if (CancelRequested)
                return null;

            if (String.IsNullOrEmpty(complexFileName))
                return null;

            string fileName = FileUtils.ExtractPath(complexFileName);
            if (FileUtils.IsAbsolutePath(fileName))
                return fileName;

            // Reading FoundFiles here also loads the cache, which guarantees foundFiles is
            // non-null for the Add at the end.
            foreach (FileAndPath ff in FoundFiles)
            {
                if (ff.Name == fileName)
                    return ff.Path;
            }

            WaitHandles = new ManualResetEvent[defaultDirs.Length];
            // One outstanding worker per root; SearchRoot decrements this count and treats a value
            // at or below zero as the last worker.
            threadBarrierCount = defaultDirs.Length;
            currentHandleIndex = -1;

            // A single start time is shared by all workers, so the 30 second limit covers the
            // whole parallel search.
            start = DateTime.Now;
            for (int i = 0; i < defaultDirs.Length; i++)
            {
                WaitHandles[i] = new ManualResetEvent(false);
                ThreadPool.QueueUserWorkItem(new WaitCallback(SearchRoot), new object[] { i, defaultDirs[i], fileName });
            }

            // Blocks until every worker has signalled its handle, whether it found a match, was
            // cancelled or failed.
            WaitHandle.WaitAll(WaitHandles);
            foreach (ManualResetEvent handle in WaitHandles)
                handle.Close();

            // Clears the cancel flag set by the winning worker; without this, every later search
            // would return null at once.
            Reset();

            List<string> files = searchResult;
            if (files == null || files.Count < 1)
                return null;

            // Only the first path in the published list is cached under the bare name and
            // returned.
            string fullpath = files[0];
            foundFiles.Add(new FileAndPath(fileName, fullpath));
            return fullpath;
        }

        public static string SearchPath(string complexFileName, bool useMultithreading)
        {
            if (useMultithreading)
                return SearchPathMultithreaded(complexFileName);
            else
                return SearchPath(complexFileName);
        }

        private static string SearchPath(string complexFileName)
        {
            if (CancelRequested)
                return null;

            if (String.IsNullOrEmpty(complexFileName))
                return null;

            string fileName = FileUtils.ExtractPath(complexFileName);
            if (FileUtils.IsAbsolutePath(fileName))
                return fileName;

            foreach (FileAndPath ff in FoundFiles)
            {
                if (ff.Name == fileName)
                    return ff.Path;
            }

            foreach (string dir in defaultDirs)
            {
                if (CancelRequested)
                    return null;

                // Each root restarts the timer here, so, unlike the multithreaded path, every root
                // gets its own 30 second budget.
                start = DateTime.Now;
                List<string> files = SearchFiles(dir, fileName, true);
                if (files != null && files.Count >= 1)
                {
                    string fullpath = files[0];
                    // The match is cached, so a later lookup of the same name skips the disk
                    // search.
                    foundFiles.Add(new FileAndPath(fileName, fullpath));
                    return fullpath;
                }
            }
            return null;
        }

        public static List<string> SearchFiles(string root, string[] patterns, bool getFirstOnly)
        {
            if (CancelRequested)
                return null;

            // Cancellation and timeout return null, while finding nothing returns an empty list;
            // callers treat both as no match.
            if ((DateTime.Now - start).TotalMilliseconds > limitMs)
                return null;

            if (String.IsNullOrEmpty(root))
                return null;

            if (patterns == null || patterns.Length < 1)
                return null;

            List<string> list = new List<string>();
            try
            {
                foreach (string pattern in patterns)
                {
                    if (CancelRequested)
                        return null;

                    try
                    {
                        // Only this folder is listed for each pattern; subfolders are handled by
                        // the recursion below. Errors such as denied access are swallowed per
                        // pattern.
                        string[] files = Directory.GetFiles(root, pattern, SearchOption.TopDirectoryOnly);
                        if (files == null || files.Length < 1)
                            continue;

                        list.AddRange(files);
                        // With getFirstOnly, the search ends at the first pattern that matches
                        // anything here and returns every file that pattern matched in this
                        // folder.
                        if (getFirstOnly)
                            return list;
                    }
                    catch { }
                }

                string[] dirs = Directory.GetDirectories(root);
                if (dirs == null || dirs.Length < 1)
                    return list;

                foreach (string dir in dirs)
                {
                    if (CancelRequested)
                        return null;


                    bool shouldSkip = false;
                    // Subfolders that are themselves search roots are skipped, so that, for
                    // example, System32 is not searched a second time while walking the Windows
                    // folder.
                    foreach (string defaultDir in defaultDirs)
                    {
                        if (defaultDir.ToLower() == dir.ToLower())
                        {
                            shouldSkip = true;
                            break;
                        }
                    }
                    if (shouldSkip)
                        continue;

                    // A null result from cancellation or timeout is treated like no match. After a
                    // cancellation, the next loop iteration sees the cancel flag; after a timeout,
                    // each remaining call returns null on entry.
                    List<string> oneResult = SearchFiles(dir, patterns, getFirstOnly);
                    if (oneResult != null && oneResult.Count >= 1)
                    {
                        list.AddRange(oneResult.ToArray());

                        if (getFirstOnly)
                            return list;
                    }
                }
            }
            catch { }
            // If listing subfolders fails, the outer catch keeps the files already collected.
            return list;
        }

        public static List<string> SearchFiles(string root, string pattern, bool getFirstOnly = false)
        {
            return SearchFiles(root, new string[] { pattern }, getFirstOnly);
        }

        public static void Stop()
        {
            // The flag is static, so this stops every running search, sequential or parallel, at
            // its next check.
            CancelRequested = true;
        }


        public static bool CancelRequested { get; private set; }

        public static void Reset()
        {
            CancelRequested = false;
        }

        #endregion
    }
}
