/*
 * Exposes native client operations from eraapi.dll to managed callers: each public method forwards
 * its arguments to one native function and turns any non-success return code into an Exception
 * whose text comes from errors.GetErrorMessage. String overloads first convert their text with
 * Utils.GetBytes and then make the same native call as their Byte[] twins. The nested clientList
 * manages a native list pointer that the caller creates with New, fills with SetAllClients or
 * AddClient, and releases with Delete; those calls report no errors.
 */
using ErrorCodes = com.calsabex.era.api.wrapper.errors.ErrorCodes;
using System;
using System.Data;
using System.Runtime.InteropServices;

namespace com.calsabex.era.api.wrapper
{
    public static class client
    {      
        /// <summary>
        /// Byte[] arguments are blittable and go to native code as a pointer to their first
        /// element, so the Unicode char set setting does not re-encode them.
        /// </summary>
        [DllImport("eraapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern UInt32 era_Client_rename(UInt32 clientId, Byte[] name);
        [DllImport("eraapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern UInt32 era_Client_comment(UInt32 clientId, Byte[] comment);
        [DllImport("eraapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern UInt32 era_Client_new(IntPtr clients, Boolean set);
        [DllImport("eraapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern UInt32 era_Client_roaming(IntPtr clients, Boolean set);

        [DllImport("eraapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern UInt32 era_GetData(UInt32 dataType, UInt32 dataID, Byte[] localFile);

        /// <summary>
        /// Sends the bytes exactly as given; no conversion or terminator is added here.
        /// </summary>
        public static void Rename(UInt32 clientId, Byte[] name)
        {
            UInt32 errCode = era_Client_rename(clientId, name);

            // Zero, ERAERROR_SUCCESS, is the only success code; the message lookup itself can
            // throw if the native lookup fails.
            if (errCode != ErrorCodes.ERAERROR_SUCCESS)
            {
                throw new Exception(errors.GetErrorMessage(errCode));
            }
        }
        /// <summary>
        /// Converts the name with Utils.GetBytes, then follows the same call and check as the
        /// Byte[] overload.
        /// </summary>
        public static void Rename(UInt32 clientId, String name)
        {
            UInt32 errCode = era_Client_rename(clientId, Utils.GetBytes(name));

            if (errCode != ErrorCodes.ERAERROR_SUCCESS)
            {
                throw new Exception(errors.GetErrorMessage(errCode));
            }
        }


        public static void Comment(UInt32 clientId, Byte[] comment)
        {
            UInt32 errCode = era_Client_comment(clientId, comment);

            if (errCode != ErrorCodes.ERAERROR_SUCCESS)
            {
                throw new Exception(errors.GetErrorMessage(errCode));
            }
        }
        public static void Comment(UInt32 clientId, String comment)
        {
            UInt32 errCode = era_Client_comment(clientId, Utils.GetBytes(comment));

            if (errCode != ErrorCodes.ERAERROR_SUCCESS)
            {
                throw new Exception(errors.GetErrorMessage(errCode));
            }
        }


        /// <summary>
        /// Passes the pointer and flag through unchanged and throws on any non-success code.
        /// </summary>
        public static void FlagNew(IntPtr clients, Boolean set)
        {
            UInt32 errCode = era_Client_new(clients, set);

            if (errCode != ErrorCodes.ERAERROR_SUCCESS)
            {
                throw new Exception(errors.GetErrorMessage(errCode));
            }
        }
        /// <summary>
        /// Private, so only code inside client can call it; otherwise it mirrors FlagNew with
        /// era_Client_roaming.
        /// </summary>
        private static void FlagRoaming(IntPtr clients, Boolean set)
        {
            UInt32 errCode = era_Client_roaming(clients, set);

            if (errCode != ErrorCodes.ERAERROR_SUCCESS)
            {
                throw new Exception(errors.GetErrorMessage(errCode));
            }
        }
        /// <summary>
        /// localFile reaches era_GetData as raw bytes; the String overload below builds them with
        /// Utils.GetBytes.
        /// </summary>
        public static void GetData(UInt32 dataType, UInt32 dataID, Byte[] localFile)
        {
            UInt32 errCode = era_GetData(dataType, dataID, localFile);

            if (errCode != ErrorCodes.ERAERROR_SUCCESS)
            {
                throw new Exception(errors.GetErrorMessage(errCode));
            }
        }
        public static void GetData(UInt32 dataType, UInt32 dataID, String localFile)
        {
            UInt32 errCode = era_GetData(dataType, dataID, Utils.GetBytes(localFile));

            if (errCode != ErrorCodes.ERAERROR_SUCCESS)
            {
                throw new Exception(errors.GetErrorMessage(errCode));
            }
        }

        /// <summary>
        /// Wraps a native list pointer; unlike the outer methods, these calls return nothing and
        /// check no error code, so failures are not reported here.
        /// </summary>
        public static class clientList
        { 
            [DllImport("eraapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
            private static extern IntPtr era_ClientList_new();

            [DllImport("eraapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
            private static extern void era_ClientList_delete(IntPtr listPtr);

            [DllImport("eraapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
            private static extern void era_ClientList_SetAllClients(IntPtr listPtr);

            [DllImport("eraapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
            public static extern void era_ClientList_AddClient(IntPtr listPtr, UInt32 clientId);

            
            /// <summary>
            /// Returns the native pointer without checking it for IntPtr.Zero.
            /// </summary>
            public static IntPtr New()
            {
                return era_ClientList_new();
            }

            /// <summary>
            /// Hands the pointer to era_ClientList_delete; no managed state tracks whether it was
            /// already freed.
            /// </summary>
            public static void Delete(IntPtr listPtr)
            {
                era_ClientList_delete(listPtr);
            }

            public static void SetAllClients(IntPtr listPtr)
            {
                era_ClientList_SetAllClients(listPtr);
            }

            public static void AddClient(IntPtr listPtr, UInt32 clientId)
            {
                era_ClientList_AddClient(listPtr, clientId);
            }

            
        }

    }
}
