using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Data;

namespace EraApiWrapper
{
    public partial class G2_Server
    {
        private static KeepAliveTimer keepAliveTimer = null;
        
        /// <summary>
        /// Start or stop the keep alive timer
        /// </summary>
        /// <param name="active">True = If not already started, start. False = if not already stopped, end keep alive timer</param>
        public static void KeepAlive(Boolean active = true)
        {
            if (active)
            {
                if (keepAliveTimer == null)
                {
                    KeepAliveTimer newTimerInfo = new KeepAliveTimer();
                    newTimerInfo.TimerCanceled = false;

                    newTimerInfo.TimerReference = new Timer(TimerTask, newTimerInfo, 60000, 60000);

                    keepAliveTimer = newTimerInfo;
                }  
            }
            else if (keepAliveTimer != null)
            {
                if (!keepAliveTimer.TimerCanceled)
                {
                    keepAliveTimer.TimerCanceled = true;
                }
                keepAliveTimer = null;
            }
        }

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
                    throw new G2_Exception("Could not create connection: " + G2_Native.Errors.ErrorDescriptions[status]);
                }
            }

            ERARequest.ProcessRequest("Era.ServerApi.StartRequest");

            using(ERARequest r = new ERARequest("Era.ServerApi.CreateConnectionRequest", false)) 
            {
                r.AddProperty("host", hostname);
                r.AddProperty("port", port);

                if (r.Process().ContainsFalse())
                {
                    return Connection.ConnectionFailure;
                }
            }


            using (ERARequest r = new ERARequest("Era.ServerApi.VerifyUserResponse", false))
            {
                r.AddProperty("VerifyResult", true);

                if (!r.Process().ContainsTrue())
                {
                    return Connection.CertFailure;
                }
            }

            using (ERARequest r = new ERARequest("Era.Common.NetworkMessage.ConsoleApi.SessionManagement.RpcAuthLoginRequest", false))
            {


                r.AddProperty("username", username);
                r.AddProperty("password", password);
                r.AddProperty("isDomainUser", isdomainuser);
                r.AddProperty("locale", "en-US");

                if (r.Process().Contains("RpcAuthLoginException"))
                {
                    return Connection.AuthFailure;
                }

        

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
            if (!G2_LoadLibrary.loaded) return false;
            return ERARequest.ProcessRequest("Era.ServerApi.IsConnectionAliveRequest").ContainsTrue();
        }

        /// <summary>
        /// Close the connection to the server
        /// </summary>
        /// <returns></returns>
        public static void Disconnect()
        {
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

        private static Boolean isObject (JToken o)
        {
            return o.Type == JTokenType.Property ||
                o.Type == JTokenType.Object ||
                o.Type == JTokenType.Array;
        }

        public static DataTable queryDatabaseTable(string tablename, string filterDate = "", string UUIDFilter = null)
        {
            DateTime parsedDate = new DateTime();

            DateTime.TryParse(filterDate, out parsedDate);

            return queryDatabaseTable(tablename, parsedDate, UUIDFilter);
        }

    }




}
