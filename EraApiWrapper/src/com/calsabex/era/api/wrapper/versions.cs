/*
 * Reports two versions: the wrapper's own, from its assembly metadata, and the native library's,
 * from eraapi.dll, turning native errors into exceptions.
 */
using System;
using System.Runtime.InteropServices;

namespace com.calsabex.era.api.wrapper {
  public static class versions {
    [DllImport("eraapi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = false)]
    static extern UInt32 era_GetApiVersion(out UInt32 major, out UInt32 minor, out UInt32 build);

    public static Version GetWrapperVersion() {
      return typeof(versions).Assembly.GetName().Version;
    }
    public static Version GetApiVersion() {
      UInt32 major = 0;
      UInt32 minor = 0;
      UInt32 build = 0;
      UInt32 errValue = era_GetApiVersion(out major, out minor, out build);
      if (errValue == errors.ErrorCodes.ERAERROR_SUCCESS) {
        // Each UInt32 part goes through Convert.ToInt32, which throws OverflowException above
        // Int32.MaxValue. Only three parts are set, so Revision is -1.
        return new Version(Convert.ToInt32(major), Convert.ToInt32(minor), Convert.ToInt32(build));
      } else {
        throw new Exception(errors.GetErrorMessage(errValue));
      }
    }
  }
}
