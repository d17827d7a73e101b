/*
 * Opens, keeps and closes a session with a remote management server through a native library, and
 * reads report tables from that server. Connect initializes the library, starts the server API,
 * opens the connection, answers the certificate check with acceptance and logs in, then starts a
 * shared static keep-alive timer that sends a keepalive request every minute. Disconnect stops
 * that timer, closes the connection, stops the API and deinitializes the library in a finally
 * block. queryDatabaseTable fetches every report symbol, keeps those labelled with the table name,
 * sends a report request with optional time and uuid filters and loads the CSV in the reply into a
 * DataTable. Query, FindTokens and replyMessage are the shared request and JSON-search helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Data;
using System.IO;
using Microsoft.VisualBasic.FileIO;

namespace EraApiWrapper
{
    public partial class G2_Server
    {
        /// <summary>
        /// Shared by every caller; null means no timer is running. KeepAlive sets and clears it,
        /// while TimerTask works on the instance it was handed as state, not on this field.
        /// </summary>
        private static KeepAliveTimer keepAliveTimer = null;

        /// <summary>
        /// What Connect returns
        /// </summary>
        public enum Connection
        {
            /// <summary>
            /// Exists is returned before the library is initialized again; ServerApiLoadFailure is
            /// the only era_init_lib error that is returned rather than thrown.
            /// </summary>
            Exists,
            ServerApiLoadFailure,
            ConnectionFailure,
            CertFailure,
            AuthFailure,
            Success
        }

        // Report symbol data types and filter operators of the server's reports
        private const int SymbolDataTypeUuid = 2;
        /// <summary>
        /// Compared with symbol_data_type to pick the column a filter applies to, and sent as
        /// used_operator, in queryDatabaseTable.
        /// </summary>
        private const int SymbolDataTypeTime = 3;
        private const int OperatorEqual = 1;
        private const int OperatorGreaterOrEqual = 2;
        
        /// <summary>
        /// Start or stop the keep alive timer
        /// </summary>
        /// <param name="active">True = If not already started, start. False = if not already stopped, end keep alive timer</param>
        public static void KeepAlive(Boolean active = true)
        {
            if (active)
            {
                // A second call with true while a timer runs does nothing, so at most one timer is
                // kept in the field.
                if (keepAliveTimer == null)
                {
                    KeepAliveTimer newTimerInfo = new KeepAliveTimer();
                    newTimerInfo.TimerCanceled = false;

                    // The first tick comes after 60000 ms, then one every 60000 ms; the state
                    // object is the KeepAliveTimer itself, so the callback sees the cancel flag
                    // set later.
                    newTimerInfo.TimerReference = new Timer(TimerTask, newTimerInfo, 60000, 60000);

                    keepAliveTimer = newTimerInfo;
                }  
            }
            else if (keepAliveTimer != null)
            {
                if (!keepAliveTimer.TimerCanceled)
                {
                    // The timer is not disposed here; the flag makes the next tick dispose it
                    // instead of sending a keepalive.
                    keepAliveTimer.TimerCanceled = true;
                }
                // Clearing the field lets a later KeepAlive(true) create a new timer even while
                // the old one is still waiting to dispose itself.
                keepAliveTimer = null;
            }
        }

        /// <summary>
        /// Timer callback: disposes a cancelled timer or sends one keepalive request.
        /// </summary>
        private static void TimerTask(object TimerObj)
        {
            KeepAliveTimer timerObj = (KeepAliveTimer)TimerObj;

            if (timerObj.TimerCanceled)
            {
                timerObj.TimerReference.Dispose();
            }
            else
            {
                // Don't use async of execute because the timer needs to know when to close
                using (ERARequest r = new ERARequest("Era.Common.NetworkMessage.ConsoleApi.SessionManagement.RpcKeepaliveRequest", false))
                {
                    // Processed synchronously, so the request is done before the using block
                    // disposes it and the callback returns.
                    r.Process();
                }
            }
        }


        /// <summary>
        /// Connect and authenticate to the server
        /// </summary>
        /// <param name="hostname"></param>
        /// <param name="port"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="isdomainuser"></param>
        /// <returns></returns>
        public static Connection Connect(string hostname, ushort port, string username, string password, Boolean isdomainuser = false)
        {
            // An existing connection is reused, skipping library init and login.
            if (isConnectionAlive()) return Connection.Exists;
            int status = G2_Native.era_init_lib();
            if (status != G2_Native.Errors.ErrorCodes.ERA_SUCCESS)
            {
                if (status == G2_Native.Errors.ErrorCodes.G2_SERVER_API_FAILED_TO_LOAD)
                {
                    return Connection.ServerApiLoadFailure;
                }
                else
                {
                    // Any other init error throws, with its text looked up in ErrorDescriptions by
                    // the status code.
                    throw new G2_Exception("Could not create connection: " + G2_Native.Errors.ErrorDescriptions[status]);
                }
            }

            // The server API must be started before a connection can be created.
            ERARequest.ProcessRequest("Era.ServerApi.StartRequest");

            using(ERARequest r = new ERARequest("Era.ServerApi.CreateConnectionRequest", false)) 
            {
                r.AddProperty("host", hostname);
                r.AddProperty("port", port);

                if (r.Process().ContainsFalse())
                {
                    // Each failure path calls Disconnect, which also deinitializes the library, so
                    // a retry starts again from era_init_lib.
                    Disconnect();
                    return Connection.ConnectionFailure;
                }
            }


            using (ERARequest r = new ERARequest("Era.ServerApi.VerifyUserResponse", false))
            {
                // VerifyResult true accepts the server's certificate; a reply without true is
                // reported as CertFailure.
                r.AddProperty("VerifyResult", true);

                if (!r.Process().ContainsTrue())
                {
                    Disconnect();
                    return Connection.CertFailure;
                }
            }

            using (ERARequest r = new ERARequest("Era.Common.NetworkMessage.ConsoleApi.SessionManagement.RpcAuthLoginRequest", false))
            {


                r.AddProperty("username", username);
                r.AddProperty("password", password);
                r.AddProperty("isDomainUser", isdomainuser);
                r.AddProperty("locale", "en-US");

                // Only a reply that mentions RpcAuthLoginException counts as a failed login; any
                // other reply is treated as success.
                if (r.Process().Contains("RpcAuthLoginException"))
                {
                    Disconnect();
                    return Connection.AuthFailure;
                }

        

                // The keep-alive timer starts only after login has gone through.
                KeepAlive(true);
                return Connection.Success;
            }
        }

        /// <summary>
        /// Check whether a connection to the server from this machine exists
        /// </summary>
        /// <returns></returns>
        public static Boolean isConnectionAlive()
        {
            // When the native library isn't loaded no request is sent and false is returned.
            if (!G2_LoadLibrary.loaded) return false;
            return ERARequest.ProcessRequest("Era.ServerApi.IsConnectionAliveRequest").ContainsTrue();
        }

        /// <summary>
        /// Close the connection to the server
        /// </summary>
        /// <returns></returns>
        public static void Disconnect()
        {
            // Exceptions from stopping the timer or the two stop requests are swallowed, and the
            // finally block deinitializes the library whatever happened.
            try
            {
                KeepAlive(false);
                ERARequest.ProcessRequest("Era.ServerApi.CloseConnectionRequest");
                ERARequest.ProcessRequest("Era.ServerApi.StopRequest");
            }
            catch (Exception)
            {
            }
            finally 
            {
                G2_Native.era_deinit_lib();
            }
        }

        /// <summary>
        /// Execute a G2 Server Query
        /// WARNING: Be careful when sending requests that relate to updating network information
        /// You can cause a loss of network connection and will have to restart the application
        /// </summary>
        /// <param name="s">String containing the .NET assembly name of the query object to be queried on the server</param>
        /// <returns></returns>
        public static string Query(string s)
        {
            // s names the request type; the reply comes back as its JSON text.
            return ERARequest.ProcessRequest(s).ToString();
        }

        /// <summary>
        /// Find all occurrences of specific token names and return them
        /// </summary>
        /// <param name="containerToken"></param>
        /// <param name="name"></param>
        /// <param name="matches"></param>
        /// <param name="arrayOnly">if true, match only children with the token retrieved from containerToken.Value List<JToken></JToken></param>
        private static void FindTokens(JToken containerToken, string name, List<JToken> matches, Boolean arrayOnly = false)
        {
            // Depth-first walk: in an object, a property whose name matches adds its value and the
            // walk then descends into that value, so outer matches come before nested ones; for
            // {"a":{"message":"x"}} and name "message" the list gets "x". Primitive tokens end the
            // walk.
            if (containerToken.Type == JTokenType.Object)
            {
                foreach (JProperty child in containerToken.Children<JProperty>())
                {
                    if (child.Name == name && !arrayOnly)
                    {
                        matches.Add(child.Value);
                    }

                    FindTokens(child.Value, name, matches, arrayOnly);
                }
            }

            else if (containerToken.Type == JTokenType.Array)
            {
                if (arrayOnly)
                {
                    // With arrayOnly, every array reached is added whole and its elements are not
                    // searched, while property names are never matched.
                    matches.Add(containerToken);
                }
                else
                {
                    foreach (JToken child in containerToken.Children())
                    {
                        FindTokens(child, name, matches, arrayOnly);
                    }
                }
            }
        }

        /// <summary>
        /// True for containers and false for primitives, so a reply whose response is a bare value
        /// is rejected by the caller.
        /// </summary>
        private static Boolean isObject (JToken o)
        {
            return o.Type == JTokenType.Property ||
                o.Type == JTokenType.Object ||
                o.Type == JTokenType.Array;
        }

        public static DataTable queryDatabaseTable(string tablename, string filterDate = "", string UUIDFilter = null)
        {
            DateTime parsedDate = new DateTime();

            // An empty or unparsable string leaves parsedDate at DateTime.MinValue, which the
            // overload below reads as no date filter.
            DateTime.TryParse(filterDate, out parsedDate);

            return queryDatabaseTable(tablename, parsedDate, UUIDFilter);
        }

        /// <summary>
        /// Read a table of the server's reports
        /// </summary>
        /// <param name="tablename">Table whose columns are read, such as client</param>
        /// <param name="filterDate">After DateTime.MinValue, keep rows whose time is at or after it</param>
        /// <param name="UUIDFilter">If set, keep the row of that uuid</param>
        /// <returns></returns>
        public static DataTable queryDatabaseTable(string tablename, DateTime filterDate, string UUIDFilter)
        {
            string reply = Query("Era.Common.NetworkMessage.ConsoleApi.Reports.RpcGetAllSymbolsRequest");
            G2_Native_Classes.Symbols.RpcGetAllSymbolsResponse allSymbols = JsonConvert.DeserializeObject<G2_Native_Classes.Symbols.RpcGetAllSymbolsResponseRoot>(reply).RpcGetAllSymbolsResponse;
            // Null when the reply has no RpcGetAllSymbolsResponse property, as with a refusal.
            if (allSymbols == null)
            {
                throw new G2_Exception("Could not read the report symbols: " + replyMessage(reply));
            }

            // The prefix keeps the dot, so for tablename "client" a label "client.name" matches
            // but "clients.name" does not.
            List<G2_Native_Classes.Symbols.Symbol> symbols = allSymbols.symbols.FindAll(s => s.default_label.literal.StartsWith(tablename + "."));
            if (symbols.Count == 0)
            {
                throw new G2_Exception("Unknown table: " + tablename);
            }

            DataTable table = new DataTable(tablename);
            G2_Native_Classes.JSON_RpcGenerateReportRequest.Data data = new G2_Native_Classes.JSON_RpcGenerateReportRequest.Data();
            data.used_symbol = new List<G2_Native_Classes.JSON_RpcGenerateReportRequest.UsedSymbol>();
            data.filter = new List<G2_Native_Classes.JSON_RpcGenerateReportRequest.Filter>();
            foreach (G2_Native_Classes.Symbols.Symbol symbol in symbols)
            {
                // column_id is the column count before the add, so report columns 0, 1, 2 line up
                // with DataTable columns in symbol order.
                data.used_symbol.Add(new G2_Native_Classes.JSON_RpcGenerateReportRequest.UsedSymbol { column_id = table.Columns.Count, symbol_id = symbol.symbol_id });
                // The column name drops the table prefix: "client.name" becomes "name".
                table.Columns.Add(symbol.default_label.literal.Substring(tablename.Length + 1));
            }

            if (filterDate > DateTime.MinValue)
            {
                // Only down to whole seconds; milliseconds are not sent. The filter uses the first
                // time-typed symbol of the table.
                G2_Native_Classes.JSON_RpcGenerateReportRequest.ValTimeDate date = new G2_Native_Classes.JSON_RpcGenerateReportRequest.ValTimeDate
                {
                    year = filterDate.Year, month = filterDate.Month, day = filterDate.Day,
                    hour = filterDate.Hour, minute = filterDate.Minute, second = filterDate.Second
                };
                data.filter.Add(new G2_Native_Classes.JSON_RpcGenerateReportRequest.Filter
                {
                    symbol_id = symbols.Find(s => s.symbol_data_type == SymbolDataTypeTime).symbol_id,
                    used_operator = OperatorGreaterOrEqual,
                    operand = new G2_Native_Classes.JSON_RpcGenerateReportRequest.Operand { val_time_date = new List<G2_Native_Classes.JSON_RpcGenerateReportRequest.ValTimeDate> { date } }
                });
            }

            // Null or empty means no uuid filter; both filters may be sent together.
            if (!String.IsNullOrEmpty(UUIDFilter))
            {
                data.filter.Add(new G2_Native_Classes.JSON_RpcGenerateReportRequest.Filter
                {
                    symbol_id = symbols.Find(s => s.symbol_data_type == SymbolDataTypeUuid).symbol_id,
                    used_operator = OperatorEqual,
                    operand = new G2_Native_Classes.JSON_RpcGenerateReportRequest.Operand { val_uuid = new List<G2_Native_Classes.JSON_RpcGenerateReportRequest.ValUuid> { new G2_Native_Classes.JSON_RpcGenerateReportRequest.ValUuid { uuid = UUIDFilter } } }
                });
            }

            using (ERARequest r = new ERARequest("Era.Common.NetworkMessage.ConsoleApi.Reports.RpcGenerateReportRequest", false))
            {
                r.AddProperty("reportTemplate", new G2_Native_Classes.JSON_RpcGenerateReportRequest.ReportTemplate { data = data });
                reply = r.Process().ToString();
            }

            List<JToken> matches = new List<JToken>();
            // The response is searched for anywhere in the reply rather than at a fixed path.
            FindTokens(JToken.Parse(reply), "RpcGenerateReportResponse", matches);
            // A missing or non-container response throws with the first message found in the
            // reply.
            if (matches.Count == 0 || !isObject(matches[0]))
            {
                throw new G2_Exception("Could not generate the report: " + replyMessage(reply));
            }

            string csv = matches[0].ToObject<G2_Native_Classes.JSON_RpcGenerateReportResponse.ReportCSVResponse>().reportCSV;
            using (TextFieldParser parser = new TextFieldParser(new StringReader(csv)))
            {
                parser.SetDelimiters(",");
                parser.HasFieldsEnclosedInQuotes = true;
                // The header is skipped because the columns were already named from the symbols;
                // each later line becomes a row whose fields fill the columns in order.
                parser.ReadFields(); // header row
                while (!parser.EndOfData)
                {
                    table.Rows.Add(parser.ReadFields());
                }
            }
            return table;
        }

        /// <summary>
        /// The message of a refusal, such as {"RpcRemoveComputerException": {"message": "..."}}
        /// </summary>
        private static string replyMessage(string reply)
        {
            List<JToken> matches = new List<JToken>();
            FindTokens(JToken.Parse(reply), "message", matches);
            // Gives the text of the first "message" value in document order, or "no message" when
            // there is none.
            return matches.Count > 0 ? matches[0].ToString() : "no message";
        }

    }

    /// <summary>
    /// State shared by KeepAlive, which sets TimerCanceled, and TimerTask, which reads it and
    /// disposes TimerReference.
    /// </summary>
    public class KeepAliveTimer
    {
        public Boolean TimerCanceled { get; set; }
        public Timer TimerReference { get; set; }
    }
}
