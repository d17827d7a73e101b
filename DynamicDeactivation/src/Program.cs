/*
 * Reads an XML configuration, connects to an ERA server through G2_Server and selects the clients
 * whose rows pass every regex and relativetime rule under SearchParameters. In report mode it
 * prints each match to the console. With runmode=deactivate it logs the matches, deactivates them
 * in one batch and then removes their records. Arguments are parsed first, then the Connections
 * element supplies host, port, user and an encrypted password that Crypto decrypts with
 * passPhrase. The setpass= switch rewrites the stored password and exits before any connection,
 * and progress and connection errors go to dynamicdeactivation.log through writeLog.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Xml;
using EraApiWrapper;
using System.Text.RegularExpressions;

namespace DynamicDeactivation
{
    class Program
    {
        // Passphrase of the stored RAPassword: the environment variable DYNAMICDEACTIVATION_PASSPHRASE, else the built-in one
        private static readonly string passPhrase = Environment.GetEnvironmentVariable("DYNAMICDEACTIVATION_PASSPHRASE") ?? "PASSPHRASE_PLACEHOLDER";

        static void Main(string[] args)
        {
            // With no arguments the program returns at once without printing the help text.
            if (args.Length == 0) { return; }

            //command line arguments
            string arg_configFile = null;
            String args_decrypt = "";
            string runMode = "";
            string commandLineHelpText = @"
SOLVEREN Dynamic Deactivation Utility: Commandline help

config=            - Name of the configuration file. *REQUIRED*
runmode=deactivate - Enable deactivation. Without this switch the program is in report only mode.
setpass=           - Set a password for the ERA connection.";
            bool isSetPassword = false;
            string password = "";

            // Switch prefixes match case-insensitively, except runmode=deactivate, which must
            // match exactly. Any other argument prints the help and exits with -1, and a repeated
            // switch overwrites the earlier value.
            foreach (string arg in args)
            {
                if (arg.StartsWith("/?", true, CultureInfo.InvariantCulture) ||
                    arg.StartsWith("/h", true, CultureInfo.InvariantCulture))
                {
                    Console.Write(commandLineHelpText);
                    Environment.Exit(0);
                }
                else if (arg.StartsWith("config=", true, CultureInfo.InvariantCulture))
                {
                    // 7 is the length of "config=", so config="my.xml" yields my.xml once the
                    // quotes are stripped.
                    arg_configFile = arg.Substring(7);
                    arg_configFile = arg_configFile.Replace("\"", "");
                }
                else if (arg.StartsWith("decrypt=", true, CultureInfo.InvariantCulture))
                {
                    // 8 is the length of "decrypt=", and unlike config= and setpass= this value
                    // keeps any quotes.
                    args_decrypt = arg.Substring(8);
                }
                else if (arg.StartsWith("setpass=", true, CultureInfo.InvariantCulture))
                {
                    password = arg.Substring(8);
                    password = password.Replace("\"", "");
                    isSetPassword = true;
                }
                else if (arg == "runmode=deactivate")
                {
                    runMode = "deactivate";
                }
                else
                {
                    Console.Write("Invalid argument: " + arg);
                    Console.Write(commandLineHelpText);
                    Environment.Exit(-1);
                }
            }

            //decrypt a string
            if (!String.IsNullOrEmpty(args_decrypt))
            {
                // Decrypt mode prints the plaintext of a stored password and exits without reading
                // any configuration.
                Console.Write(Crypto.decryptString(args_decrypt, passPhrase));
                Environment.Exit(-1);
            }

            if (String.IsNullOrEmpty(arg_configFile))
            {
                Console.Write("Missing arguments.");
                Console.Write(commandLineHelpText);
                Environment.Exit(-1);
            }

            //Variables
            string ERAHostname = null;
            // 2223 is kept when RAPort is absent, and it is restored when VALUE is not a valid
            // UInt16 (0 to 65535).
            UInt16 ERAPort = 2223;
            string ERAUsername = null;
            string ERAPassword = null;
            bool ERAIsDomainUser = false;
            XmlNode searchParameters = null;
            List<string> deactivate = new List<string>();

            //Load the configuration file
            XmlDocument configFile = new XmlDocument();
            configFile.Load(arg_configFile);
            // Only direct children of the root element are read, so a later Connections element
            // overwrites earlier values and the last SearchParameters element wins.
            foreach (XmlNode xmlRoot in configFile.DocumentElement.ChildNodes)
            {
                if (xmlRoot.Name == "Connections") //Connection parameters
                {
                    foreach (XmlNode param in xmlRoot.ChildNodes)
                    {
                        // Comments and whitespace nodes are skipped, each element is read through
                        // its NAME and VALUE attributes, and NAMEs not listed below are ignored.
                        if (param.NodeType != XmlNodeType.Element) { continue; }
                        switch (param.Attributes["NAME"].Value)
                        {
                            case "RAServer":
                                ERAHostname = param.Attributes["VALUE"].Value;
                                break;
                            case "RAPort":
                                if (!UInt16.TryParse(param.Attributes["VALUE"].Value, out ERAPort))
                                {
                                    ERAPort = 2223;
                                }
                                break;
                            case "RAUser":
                                ERAUsername = param.Attributes["VALUE"].Value;
                                break;
                            case "RAPassword":
                                // setpass= takes effect here, so config= is still required and the
                                // file must contain a RAPassword element. The new password is
                                // encrypted into VALUE, the file is saved and the program exits.
                                if (isSetPassword)
                                {
                                    param.Attributes["VALUE"].Value = Crypto.encryptString(password, passPhrase);
                                    configFile.Save(arg_configFile);
                                    Environment.Exit(0);
                                }
                                // VALUE must be Base64 ciphertext made with the same passphrase,
                                // and an empty VALUE decrypts to an empty string that then fails
                                // the check for missing parameters.
                                ERAPassword = Crypto.decryptString(param.Attributes["VALUE"].Value, passPhrase);
                                break;
                            case "RAIsDomainUser":
                                if (!Boolean.TryParse(param.Attributes["VALUE"].Value, out ERAIsDomainUser))
                                {
                                    ERAIsDomainUser = false;
                                }
                                break;

                        }
                    }
                }
                if (xmlRoot.Name == "SearchParameters") //Search parameters
                {
                    searchParameters = xmlRoot;
                }
            }

            // Host, user and password must all be non-empty, otherwise only "Parameters Missing"
            // is printed to the console and nothing is logged.
            if (!string.IsNullOrEmpty(ERAHostname) && !string.IsNullOrEmpty(ERAUsername) && !string.IsNullOrEmpty(ERAPassword))
            {
                try
                {
                    G2_Server.Connection response = G2_Server.Connect(ERAHostname, ERAPort, ERAUsername, ERAPassword, ERAIsDomainUser);
                    if (response == G2_Server.Connection.Success)
                    {
                        // This finally runs only after a successful connect and disconnects
                        // whatever happens while querying or deactivating.
                        try
                        {
                            writeLog("Connected to ERA Server.");

                            if (runMode == "deactivate") { writeLog("Deactivation Enabled"); }
                            else { Console.WriteLine("Server Connection Sucessful"); }
                            //Connection Sucessful
                            DataTable clients = G2_Server.queryDatabaseTable("client", "", null);

                            // Every row of the client table is fetched, and the filtering happens
                            // locally in checkParams.
                            foreach (DataRow client in clients.Rows)
                            {
                                if (checkParams(client, ref searchParameters))
                                {
                                    DateTime lastConnected = new DateTime();
                                    // When last_connected does not parse, lastConnected stays
                                    // DateTime.MinValue and is still printed.
                                    DateTime.TryParse(client["last_connected"].ToString(), out lastConnected);
                                    if (runMode == "deactivate")
                                    {
                                        // IDs are collected lower-cased and acted on only after
                                        // the scan, so no client is deactivated while the table is
                                        // being read.
                                        deactivate.Add(client["id"].ToString().ToLower());
                                        writeLog("Found: " + client["client_name"].ToString() + " " + lastConnected.ToLocalTime().ToString());
                                    }
                                    else
                                    {
                                        Console.WriteLine("Found: " + client["client_name"].ToString() + " " + lastConnected.ToLocalTime().ToString());
                                    }
                                }                                                 
                            }

                            // An empty list skips both steps. The whole batch is deactivated
                            // first, and records are removed only if that call did not throw.
                            if (runMode == "deactivate" && deactivate.Count > 0) //Checking query to ensure we have enough data to request deactivation.
                            {
                                try
                                {
                                    writeLog("Deactivating clients.");
                                    G2_Server.Activation.deactivateClients(deactivate.ToArray());
                                    writeLog("Deactivating clients complete.");
                                    writeLog("Removing client records from ERA.");
                                    // Records are removed one request at a time, and an exception
                                    // stops the loop, leaving the remaining records in place.
                                    foreach (string computer_id in deactivate.ToArray()) { G2_Server.Client.removeComputerRequest(computer_id); }
                                    writeLog("Removing client records from ERA complete.");
                                }
                                catch (Exception ex)
                                {            
                                    writeLog("Error occurred while deactivating clients: " + ex.Message);
                                }
                            }
                        }
                        finally
                        {
                            //Disconnect from ERA
                            G2_Server.Disconnect();
                        }
                    }
                    else
                    {
                        // Outcomes of Connect other than these two are logged by their enum name.
                        if (response == G2_Server.Connection.ConnectionFailure)
                        {
                            writeLog("Connection failed. Please check ERA Hostname and Port and try again.");
                        }
                        else if (response == G2_Server.Connection.AuthFailure)
                        {
                            writeLog("Authentication Failed. Please check username and password and try again.");
                        }
                        else
                        {                            
                            writeLog("Connection failed (" + response.ToString() + ")");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from connecting, querying or anything outside the inner catch are
                    // logged by message only, and the program then ends normally.
                    writeLog(ex.Message);
                    
                }
            }
            else
            {
                Console.WriteLine("Parameters Missing");
            }
        }

        /// <summary>
        /// Returns true only when at least one regex or relativetime element exists and every one
        /// of them matches. The first failing rule returns false at once, and elements of any other
        /// TYPE are ignored. A null searchParameters, meaning no SearchParameters element, matches
        /// nothing, so no client is selected.
        /// </summary>
        private static bool checkParams(DataRow client, ref XmlNode searchParameters)
        {
            bool hasMatch = false;

            if (searchParameters == null)
            {
                return false;
            }

            foreach (XmlNode comparison in searchParameters.ChildNodes)
            {
                if (comparison.NodeType != XmlNodeType.Element) { continue; }
                string comparisonType = comparison.Attributes["TYPE"].Value;
                switch (comparisonType)
                {
                    case "regex": //regex string search
                        // FIELD names a column of the client row and VALUE is the pattern, which
                        // matches anywhere in the text unless anchored, so ^LAB- matches LAB-01.
                        if (Regex.IsMatch(client[comparison.Attributes["FIELD"].Value].ToString(), comparison.Attributes["VALUE"].Value))
                        {
                            hasMatch = true;
                            continue;
                        }
                        else
                        {
                            return false;
                        }                        
                    case "relativetime": //relative time search
                        DateTime normalTime = new DateTime();
                        int relativeTime = Int32.MinValue;
                        // A field that does not parse as a date, or a VALUE that is not an
                        // integer, fails the rule and so rejects the client.
                        if (!DateTime.TryParse(client[comparison.Attributes["FIELD"].Value].ToString(), out normalTime)) { return false; }
                        if (!Int32.TryParse(comparison.Attributes["VALUE"].Value, out relativeTime)) { return false; }
                        // VALUE is in minutes relative to the current UTC time, so -43200 selects
                        // rows whose field is at least 30 days old, while a positive value also
                        // admits times up to that far ahead.
                        if (normalTime <= DateTime.UtcNow.AddMinutes(relativeTime))
                        {
                            hasMatch = true;
                            continue;
                        }
                        else
                        {
                            return false;
                        }                        
                    default:
                        continue;
                }                
            }
            return hasMatch;
        }

        private static void writeLog(string message, params Object[] args)
        {
            // message is used as a format string only when args are given, so braces in a plain
            // message are written as they are.
            String log = args.Length == 0 ? message : String.Format(message, args);
            // Each entry is appended to a file in the current working directory, after a line
            // break and the local time.
            File.AppendAllText("dynamicdeactivation.log", "\r\n" + DateTime.Now.ToString() + ": " + log);
        }
    }
}
