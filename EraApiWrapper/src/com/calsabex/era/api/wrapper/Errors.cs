/*
 * Turns native error codes into text: GetErrorMessage fills a 256-byte buffer through
 * era_GetErrorMessage, decodes it as UTF-16, and throws if the lookup itself fails, while
 * GetCurrentThreadLastErrorMessage reads the calling thread's last message the same way.
 * ErrorCodes holds the success value that the wrappers compare native results against.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using System.Text;

namespace com.calsabex.era.api.wrapper
{
    /// <summary>
    /// Manage errors received from the C++ Client
    /// </summary>
    public static class errors
    {
        [DllImport("eraapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern UInt32 era_GetErrorMessage(UInt32 errorCode, byte[] errorMessage, ref UInt32 bufferSize);

        [DllImport("eraapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern void era_GetCurrentThreadLastErrorMessage(byte[] message);

        /// <summary>
        /// Get an ERA Error Message
        /// </summary>
        /// <param name="errorCode">Error code to retrieve message for</param>
        /// <returns></returns>
        public static String GetErrorMessage(UInt32 errorCode)
        {
            // 256 bytes hold at most 128 UTF-16 code units; the size goes by ref, so the native
            // call may change it.
            UInt32 buffer = 256;
            Byte[] err = new Byte[buffer];
            string errMessage;
            UInt32 errCode;
        


            errCode = era_GetErrorMessage(errorCode, err, ref buffer);

            // Trim('\0') strips the zero padding left in the unused part of the buffer; a
            // 10-character message fills 20 bytes, and the other 236 decode to 118 '\0' characters
            // that are removed.
            errMessage = Encoding.Unicode.GetString(err).Trim('\0');

            if (errCode == ErrorCodes.ERAERROR_SUCCESS)
            {
                return errMessage;
            }
            else
            {
                // A failed lookup recurses with the lookup's own code, so the thrown text
                // describes that failure rather than errorCode.
                throw new Exception(GetErrorMessage(errCode));
            }
        }

        /// <summary>
        /// Get the last Error message classed for the thread
        /// </summary>
        /// <returns></returns>
        public static String GetCurrentThreadLastErrorMessage()
        {
            UInt32 buffer = 256;
            Byte[] err = new Byte[buffer];
            string errMessage;

            // No size is passed; the buffer is 256 bytes, decoded and trimmed as in
            // GetErrorMessage.
            era_GetCurrentThreadLastErrorMessage(err);

            errMessage = Encoding.Unicode.GetString(err).Trim('\0');

            return errMessage;
        }


        public static class ErrorCodes
        {
            public static readonly UInt32 ERAERROR_SUCCESS = 0;
            public static readonly UInt32 ERAERROR_BASE = 2000;
        }
    }
}
