/*
 * Exposes the native thread data cleanup as a parameterless static method that returns no result
 * or error code.
 */
using System.Runtime.InteropServices;

namespace com.calsabex.era.api.wrapper {
  public static class thread {
    [DllImport("eraapi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = false)]
    static extern void era_ThreadDataCleanup();

    public static void ThreadDataCleanup() {
      era_ThreadDataCleanup();
    }
  }
}
