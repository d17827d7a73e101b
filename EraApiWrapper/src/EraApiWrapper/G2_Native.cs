using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace EraApiWrapper
{
    /// <summary>
    /// Calls of the native ServerApi library, which talks JSON to the ERA server
    /// </summary>
    public static class G2_Native
    {
        private const string ServerApi = "ServerApi";

        [DllImport(ServerApi, EntryPoint = "era_init_lib", CallingConvention = CallingConvention.Cdecl)]
        private static extern int native_era_init_lib();

        [DllImport(ServerApi, EntryPoint = "era_deinit_lib", CallingConvention = CallingConvention.Cdecl)]
        private static extern void native_era_deinit_lib();

        /// <summary>
        /// Process one JSON request; the JSON reply is handed back in response and freed with era_free
        /// </summary>
        [DllImport(ServerApi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int era_process_request([MarshalAs(UnmanagedType.LPUTF8Str)] string request, out IntPtr response);

        [DllImport(ServerApi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void era_free(IntPtr response);

        /// <summary>
        /// Load and initialise the native library
        /// </summary>
        /// <returns>An Errors.ErrorCodes value; G2_SERVER_API_FAILED_TO_LOAD when the library can't be loaded</returns>
        public static int era_init_lib()
        {
            try
            {
                int status = native_era_init_lib();
                G2_LoadLibrary.loaded = status == Errors.ErrorCodes.ERA_SUCCESS;
                return status;
            }
            catch (DllNotFoundException)
            {
                return Errors.ErrorCodes.G2_SERVER_API_FAILED_TO_LOAD;
            }
        }

        public static void era_deinit_lib()
        {
            G2_LoadLibrary.loaded = false;
            native_era_deinit_lib();
        }

        public static class Errors
        {
            public static class ErrorCodes
            {
                public const int ERA_SUCCESS = 0;
                public const int ERA_INIT_FAILED = 1;
                public const int ERA_NOT_INITIALIZED = 2;
                public const int G2_SERVER_API_FAILED_TO_LOAD = -1;
            }

            public static readonly Dictionary<int, string> ErrorDescriptions = new Dictionary<int, string>
            {
                { ErrorCodes.ERA_SUCCESS, "Success" },
                { ErrorCodes.ERA_INIT_FAILED, "The ServerApi library could not be initialised" },
                { ErrorCodes.ERA_NOT_INITIALIZED, "The ServerApi library is not initialised" },
                { ErrorCodes.G2_SERVER_API_FAILED_TO_LOAD, "The ServerApi library could not be loaded" }
            };
        }
    }

    public static class G2_LoadLibrary
    {
        /// <summary>
        /// True while the native ServerApi library is loaded and initialised
        /// </summary>
        public static Boolean loaded = false;
    }
}
