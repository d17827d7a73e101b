/*
 * Runs the DynamicDeactivation program as a separate process in a fresh StandIn folder per test
 * and checks its console output, log file, server state file and exit code. Most tests first store
 * a password with setpass through WithPassword, then run on the copied sample config, often after
 * EditConfig rewrites one value in it. Together they cover the report and deactivate run modes,
 * password storage and decryption, argument handling, connection failures and config parsing.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// DynamicDeactivation run as its users run it, on the shipped sample config and the stand-in server
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// Setpass writes the encrypted password into the folder's config, which later runs in that
        /// folder read; the default is the password the StandIn state accepts for Administrator.
        /// </summary>
        private static StandIn WithPassword(string password = "secret")
        {
            StandIn standIn = new StandIn();
            standIn.Run("config=" + standIn.ConfigPath, "setpass=" + password);
            return standIn;
        }

        [Fact]
        public void Report_FindsOnlyComputersMatchingEverySearchEntry()
        {
            // The bare file name works because Run starts the program with the StandIn folder as
            // its working directory.
            string output = WithPassword().Run("config=dynamicdeactivation.config");

            Assert.Contains("Server Connection Sucessful", output);
            // Of the three computers only LAB-PC-01 is found; LAB-PC-02 connected a day ago, and
            // OFFICE-PC-01 is as old as LAB-PC-01, so another entry of the sample config must rule
            // it out.
            Assert.Single(Regex.Matches(output, "Found: "));
            // The trailing space keeps the match to the whole name.
            Assert.Contains("Found: LAB-PC-01 ", output);
        }

        [Fact]
        public void Deactivate_DeactivatesAndRemovesFoundClients()
        {
            StandIn standIn = WithPassword();

            // The assertions read the log file this run leaves in the folder rather than its
            // console output.
            standIn.Run("config=dynamicdeactivation.config", "runmode=deactivate");

            Assert.Contains("Found: LAB-PC-01 ", standIn.Log);
            Assert.Contains("Deactivating clients complete.", standIn.Log);
            Assert.Contains("Removing client records from ERA complete.", standIn.Log);
            // LAB-PC-01 is gone from the state while LAB-PC-02 stays, and a second report run
            // finds nothing, so the removal persists in the state file.
            Assert.DoesNotContain(StandIn.LabPc01, standIn.State);
            Assert.Contains(StandIn.LabPc02, standIn.State);
            Assert.DoesNotContain("Found: ", standIn.Run("config=dynamicdeactivation.config"));
        }

        [Fact]
        public void SetpassThenDecrypt_GivesBackALongNonAsciiPassword()
        {
            // Long and full of non-ASCII characters, so a round trip that shortened the text or
            // mishandled multi-byte characters would not give it back.
            const string password = "Pässwörd-für-den-Server-ÆØÅ-ñandú-1234567890-ÿ";
            StandIn standIn = WithPassword(password);
            // Pulls the encrypted value setpass stored in the RAPassword entry of the config.
            string stored = Regex.Match(File.ReadAllText(standIn.ConfigPath), "RAPassword\" VALUE=\"([^\"]+)\"").Groups[1].Value;

            Assert.Equal(password, standIn.Run("decrypt=" + stored));
        }

        [Fact]
        public void SetpassWithOwnPassphrase_StoresWhatOnlyThatPassphraseDecrypts()
        {
            try
            {
                // Child processes started by Run inherit this variable, so both setpass and the
                // report run use the same passphrase.
                Environment.SetEnvironmentVariable("DYNAMICDEACTIVATION_PASSPHRASE", "own passphrase");
                StandIn standIn = WithPassword();
                string stored = Regex.Match(File.ReadAllText(standIn.ConfigPath), "RAPassword\" VALUE=\"([^\"]+)\"").Groups[1].Value;

                // Finding LAB-PC-01 shows the program decrypts with the passphrase it encrypted
                // with.
                Assert.Contains("Found: LAB-PC-01 ", standIn.Run("config=dynamicdeactivation.config"));
                Environment.SetEnvironmentVariable("DYNAMICDEACTIVATION_PASSPHRASE", null);
                // Without the variable, decrypt must not recover the password.
                Assert.NotEqual("secret", standIn.Run("decrypt=" + stored));
            }
            finally
            {
                // Cleared in finally so a failed assertion cannot leave the passphrase set for
                // later tests in this process.
                Environment.SetEnvironmentVariable("DYNAMICDEACTIVATION_PASSPHRASE", null);
            }
        }

        [Fact]
        public void HelpAndArguments()
        {
            StandIn standIn = new StandIn();

            Assert.Contains("config=            - Name of the configuration file.", standIn.Run("/?"));
            Assert.Equal(0, standIn.ExitCode);
            // An unsupported run mode is rejected with the help text and a non-zero exit code; a
            // run mode without a config gives the missing-arguments message.
            string invalid = standIn.Run("config=dynamicdeactivation.config", "runmode=report");
            Assert.StartsWith("Invalid argument: runmode=report", invalid);
            Assert.Contains("setpass=           - Set a password", invalid);
            Assert.NotEqual(0, standIn.ExitCode);
            Assert.StartsWith("Missing arguments.", standIn.Run("runmode=deactivate"));
        }

        /// <summary>
        /// Each row breaks the connection one way: a wrong password, a port other than the state's
        /// 2223, or an empty LD_LIBRARY_PATH so the native library is not found; a null libraryPath
        /// keeps the inherited path.
        /// </summary>
        [Theory]
        [InlineData("wrong", "2223", null, "Authentication Failed. Please check username and password and try again.")]
        [InlineData("secret", "2224", null, "Connection failed. Please check ERA Hostname and Port and try again.")]
        [InlineData("secret", "2223", "", "Connection failed (ServerApiLoadFailure)")]
        public void ConnectionFailures_AreLogged(string password, string port, string libraryPath, string expected)
        {
            StandIn standIn = WithPassword(password);
            // For rows whose port is 2223 this edit changes nothing.
            standIn.EditConfig("VALUE=\"2223\"", "VALUE=\"" + port + "\"");

            string output = libraryPath == null ? standIn.Run("config=dynamicdeactivation.config") : standIn.RunWithLibraryPath(libraryPath, "config=dynamicdeactivation.config");

            Assert.DoesNotContain("Server Connection Sucessful", output);
            Assert.Contains(expected, standIn.Log);
        }

        /// <summary>
        /// Each row edits one piece of the sample config: a non-numeric port, an empty user name, a
        /// non-numeric age, a regex entry turned into a wildcard entry, and a comment after each
        /// entry; it then gives the text the output must contain and how many computers are found.
        /// </summary>
        [Theory]
        [InlineData("VALUE=\"2223\"", "VALUE=\"port\"", "Found: LAB-PC-01 ", 1)]
        [InlineData("VALUE=\"Administrator\"", "VALUE=\"\"", "Parameters Missing", 0)]
        [InlineData("VALUE=\"-43200\"", "VALUE=\"a month\"", "Server Connection Sucessful", 0)]
        [InlineData("TYPE=\"regex\"", "TYPE=\"wildcard\"", "Found: OFFICE-PC-01 ", 2)]
        [InlineData("\" />", "\" /><!-- a comment after each entry -->", "Found: LAB-PC-01 ", 1)]
        public void ConfigRules(string from, string to, string expected, int found)
        {
            StandIn standIn = WithPassword();
            standIn.EditConfig(from, to);

            string output = standIn.Run("config=dynamicdeactivation.config");

            Assert.Contains(expected, output);
            // Counts every Found line, so an extra match fails the row as surely as a missing one.
            Assert.Equal(found, Regex.Matches(output, "Found: ").Count);
        }
    }
}
