using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Common
{
    /// <summary>
    /// Finds, looks up and starts the programs that the terminal runs beside it.
    /// </summary>
    public static class ProcessHelper
    {
        /// <summary>
        /// The assembly's folder first, then each folder relative to it; backslashes are read as
        /// folder separators. Null when the file is in none of them.
        /// </summary>
        public static string SearchFile(Assembly assembly, string fileName, string[] relativeFolders)
        {
            string folder = Path.GetDirectoryName(assembly.Location);
            if (File.Exists(Path.Combine(folder, fileName)))
            {
                return Path.Combine(folder, fileName);
            }
            foreach (string relative in relativeFolders)
            {
                string path = Path.GetFullPath(Path.Combine(folder, relative.Replace('\\', Path.DirectorySeparatorChar), fileName));
                if (File.Exists(path))
                {
                    return path;
                }
            }
            return null;
        }

        /// <summary>
        /// The running process whose program file has this name. A managed program run by Mono is
        /// listed as mono, so its command line tells: the first word that is not an option of the
        /// runtime.
        /// </summary>
        public static Process GetProcessByName(string fileName)
        {
            foreach (Process process in Process.GetProcesses())
            {
                try
                {
                    string[] words = File.ReadAllText("/proc/" + process.Id + "/cmdline").Split('\0');
                    int i = Path.GetFileName(words[0]).StartsWith("mono") ? 1 : 0;
                    while (i < words.Length - 1 && words[i].StartsWith("-"))
                    {
                        i++;
                    }
                    if (Path.GetFileName(words[i]) == fileName)
                    {
                        return process;
                    }
                }
                catch (Exception)
                {
                    // The process ended while it was being read.
                }
            }
            return null;
        }

        public static Process Execute(string path)
        {
            return Process.Start(path);
        }
    }
}
