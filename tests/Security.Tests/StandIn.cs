/*
 * Gives each test a temporary folder holding a server state file with three computers and a copy
 * of the sample config, and runs the DynamicDeactivation program in that folder with
 * ERA_SERVER_STATE pointing at that state. Run and RunWithLibraryPath start the program, record
 * its exit code and return its standard output, while Log, State and EditConfig read and change
 * the files it works on. UseInProcess and UnsetInProcess set and clear the same variable for
 * native code loaded in the test process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

// The native stand-ins keep one server state per process
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    /// <summary>
    /// A fresh stand-in server state and the shipped sample config in a folder of their own
    /// </summary>
    public class StandIn
    {
        /// <summary>
        /// The uuids mix upper and lower case, so tests can pass them in the other case and check
        /// that matching ignores case.
        /// </summary>
        public const string LabPc01 = "4F0C2A5E-1B6D-4C1E-9A57-0D3B8E2F6A11";
        public const string LabPc02 = "9b7e13d2-58a4-4f0b-8c26-7e41d5a9c302";
        public const string OfficePc01 = "c3d98f40-2e7a-4b55-b1c8-5a6f0e9d7b43";

        /// <summary>
        /// Created once per instance, so each test gets an empty folder of its own.
        /// </summary>
        public readonly string Folder = Directory.CreateTempSubdirectory("era-").FullName;
        public string StatePath => Path.Combine(Folder, "state.json");
        public string ConfigPath => Path.Combine(Folder, "dynamicdeactivation.config");
        /// <summary>
        /// Reads the file on each access, so it shows everything written so far and throws if no
        /// run has created the log yet.
        /// </summary>
        public string Log => File.ReadAllText(Path.Combine(Folder, "dynamicdeactivation.log"));
        public string State => File.ReadAllText(StatePath);

        /// <summary>
        /// Imported from libc, so these calls only resolve on a platform that provides it.
        /// </summary>
        [DllImport("libc")]
        private static extern int setenv(string name, string value, int overwrite);

        [DllImport("libc")]
        private static extern int unsetenv(string name);

        /// <summary>
        /// LAB-PC-01 and OFFICE-PC-01 last connected 60 days ago, LAB-PC-02 a day ago (times in UTC)
        /// </summary>
        public StandIn()
        {
            // Both times are taken at construction, so the ages are 60 days and one day whenever
            // the tests run.
            string old = DateTime.UtcNow.AddDays(-60).ToString("yyyy-MM-dd HH:mm:ss");
            string recent = DateTime.UtcNow.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss");
            // One user, Administrator with password secret, on localhost port 2223; these are the
            // values WithPassword and the connect helpers rely on.
            File.WriteAllText(StatePath, "{\"host\": \"localhost\", \"port\": 2223, \"users\": [{\"username\": \"Administrator\", \"password\": \"secret\"}], \"computers\": [" +
                "{\"uuid\": \"" + LabPc01 + "\", \"name\": \"LAB-PC-01\", \"lastConnected\": \"" + old + "\", \"activated\": true}," +
                "{\"uuid\": \"" + LabPc02 + "\", \"name\": \"LAB-PC-02\", \"lastConnected\": \"" + recent + "\", \"activated\": true}," +
                "{\"uuid\": \"" + OfficePc01 + "\", \"name\": \"OFFICE-PC-01\", \"lastConnected\": \"" + old + "\", \"activated\": true}]}");
            // The shipped sample config is copied unchanged from the repository's
            // DynamicDeactivation folder; only EditConfig alters the copy.
            File.Copy(Path.Combine(RepositoryRoot(), "DynamicDeactivation", "dynamicdeactivation.config"), ConfigPath);
        }

        /// <summary>
        /// Point the stand-in in this process at this state; native getenv does not see Environment.SetEnvironmentVariable
        /// </summary>
        public StandIn UseInProcess()
        {
            // The overwrite flag 1 replaces any value an earlier test left.
            setenv("ERA_SERVER_STATE", StatePath, 1);
            return this;
        }

        public static void UnsetInProcess()
        {
            // Afterwards the native code in this process has no state to connect to until another
            // StandIn calls UseInProcess.
            unsetenv("ERA_SERVER_STATE");
        }

        /// <summary>
        /// Run DynamicDeactivation in this folder as a user would, with LD_LIBRARY_PATH as given or inherited
        /// </summary>
        public string Run(params string[] args)
        {
            // Passing the inherited LD_LIBRARY_PATH keeps the library search as the test process
            // has it; RunWithLibraryPath lets a test replace it, for example with an empty string.
            return RunWithLibraryPath(Environment.GetEnvironmentVariable("LD_LIBRARY_PATH"), args);
        }

        public string RunWithLibraryPath(string libraryPath, params string[] args)
        {
            // Only standard output is redirected; the program is started through the dotnet host.
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { WorkingDirectory = Folder, RedirectStandardOutput = true };
            // DynamicDeactivation.dll is expected next to the test binaries.
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "DynamicDeactivation.dll"));
            foreach (string arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            // Set for the child only, so runs do not depend on UseInProcess.
            start.Environment["ERA_SERVER_STATE"] = StatePath;
            start.Environment["LD_LIBRARY_PATH"] = libraryPath;
            using (Process process = Process.Start(start))
            {
                // Output is read to the end before WaitForExit so a full pipe cannot block the
                // child.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // ExitCode keeps only the latest run's code.
                ExitCode = process.ExitCode;
                return output;
            }
        }

        public int ExitCode { get; private set; }

        public void EditConfig(string from, string to)
        {
            // Replaces every occurrence, not just the first; the ConfigRules row that appends a
            // comment after each entry relies on that.
            File.WriteAllText(ConfigPath, File.ReadAllText(ConfigPath).Replace(from, to));
        }

        private static string RepositoryRoot()
        {
            string folder = AppContext.BaseDirectory;
            // Walks up parent folders from the test binaries until one holds Security.slnx.
            while (!File.Exists(Path.Combine(folder, "Security.slnx")))
            {
                // TrimEnd drops the trailing separator BaseDirectory carries, so GetDirectoryName
                // yields the parent rather than the same folder.
                folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
            }
            return folder;
        }
    }
}
