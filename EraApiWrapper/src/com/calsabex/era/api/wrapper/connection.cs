/*
 * Opens and closes the native connection to the ERA server through eraapi.dll. Connect converts
 * host, user and password with Utils.GetBytes and passes port and both flags unchanged; Disconnect
 * takes no arguments. Both throw an Exception carrying the native message on any non-success code.
 */
using ErrorCodes = com.calsabex.era.api.wrapper.errors.ErrorCodes;
using System;
using System.Runtime.InteropServices;

namespace com.calsabex.era.api.wrapper
{
    public static class connection
    {
            
        
        /// <summary>
        /// The two Boolean flags marshal as 4-byte Win32 BOOL values by default.
        /// </summary>
        [DllImport("eraapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern UInt32 era_Connect(Byte[] host, UInt16 port, Byte[] user, 
            Byte[] password, Boolean domainAuthentication, Boolean useSessionCredentials);

        [DllImport("eraapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern UInt32 era_Disconnect();


        /// <summary>
        /// Connect to ERA Server
        /// </summary>
        /// <param name="host">Server Hostname</param>
        /// <param name="port">Server port</param>
        /// <param name="user">Account to use to connect</param>
        /// <param name="password">Account password</param>
        /// <param name="domainAuthentication">Use Windows Authentication</param>
        /// <param name="useSessionCredentials">Use existing connection credentials</param>
        public static void Connect(String host, UInt16 port, String user, String password, Boolean domainAuthentication, Boolean useSessionCredentials)
        {
            // Each string is converted separately; the Byte[] results are not kept after the call.
            UInt32 errCode = era_Connect(Utils.GetBytes(host), port, Utils.GetBytes(user),
                                         Utils.GetBytes(password), domainAuthentication, useSessionCredentials);

            if (errCode != ErrorCodes.ERAERROR_SUCCESS)
            {
                throw new Exception(errors.GetErrorMessage(errCode));
            }
        }

        /// <summary>
        /// Disconnect from ERA Server
        /// </summary>
        public static void Disconnect()
        {
            // A failed disconnect throws like Connect, with the message looked up for its code.
            UInt32 errCode = era_Disconnect();

            if (errCode != ErrorCodes.ERAERROR_SUCCESS)
            {
                throw new Exception(errors.GetErrorMessage(errCode));
            }
        }
    }
}
