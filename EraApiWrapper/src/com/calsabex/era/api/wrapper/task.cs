/*
 * Wraps the task functions of eraapi.dll for C#. The nested classes create, fill and free native
 * client lists, task parameters and per-platform scan parameters, each held only as an IntPtr
 * handle. Config, Update, UpdateAll and Scan pass such handles into one native call that creates a
 * task. Callers allocate with New, apply setters, make the task call, then release each handle
 * with the matching Delete. Every task call returns a UInt32 error code: success gives the new
 * task id as an int, and any other code throws an Exception built from errors.GetErrorMessage.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace com.calsabex.era.api.wrapper {
  /// <summary>
  /// The class has no fields, so the only state is whatever lives behind the native handles that
  /// callers pass in and out.
  /// </summary>
  public static class task {
    /// <summary>
    /// Every import uses StdCall and Unicode, but byte[] arguments are passed as a pointer to the
    /// array's bytes, so CharSet does not re-encode them; their encoding is whatever Utils.GetBytes
    /// or the caller produced.
    /// </summary>
    [DllImport("eraapi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = false)]
    static extern UInt32 era_Task_config(out UInt32 createTaskId, byte[] configFilePath, IntPtr clients, IntPtr parameters);
    /// <summary>
    /// Unlike the config import, this one carries four booleans, an optional byte[] name and a
    /// delay in addition to the client list and parameters handles.
    /// </summary>
    [DllImport("eraapi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = false)]
    static extern UInt32 era_Task_update(out UInt32 createTaskId, bool windows, byte[] windowsProfileName_orNull, bool linux3, bool linux, bool mobile, UInt32 randomDelay_maxSeconds, IntPtr clients, IntPtr parameters);
    /// <summary>
    /// Every argument except the out id and the delay is a raw pointer, so the scan call shares
    /// none of the byte[] marshalling used by config and update.
    /// </summary>
    [DllImport("eraapi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = false)]
    static extern UInt32 era_Task_scan(out UInt32 createdTaskId, IntPtr windowsProfileName_orNull, IntPtr linux3Params_orNull, IntPtr linuxParams_orNull, IntPtr mobileParams_orNull, UInt32 randomDelay_maxSeconds, IntPtr clients, IntPtr parameters);

    /// <summary>
    /// The native id arrives as a UInt32 and is narrowed with Convert.ToInt32, which throws
    /// OverflowException above Int32.MaxValue: an id of 3000000000 throws rather than becoming a
    /// negative int.
    /// </summary>
    public static int Config(byte[] configFilePath, IntPtr clients, IntPtr parameters) {
      UInt32 newTaskId = 0;
      UInt32 errValue = era_Task_config(out newTaskId, configFilePath, clients, parameters);
      if (errValue == errors.ErrorCodes.ERAERROR_SUCCESS) {
        return Convert.ToInt32(newTaskId);
      } else {
        // The generic Exception keeps only the message text, not the numeric code, so callers
        // cannot branch on which error occurred.
        throw new Exception(errors.GetErrorMessage(errValue));
      }
    }
    /// <summary>
    /// Converts the path with Utils.GetBytes and delegates, so this overload has the same id
    /// conversion and error handling as the byte[] overload.
    /// </summary>
    public static int Config(string configFilePath, IntPtr clients, IntPtr parameters) {
      return Config(Utils.GetBytes(configFilePath), clients, parameters);
    }

    /// <summary>
    /// The booleans and the delay go through unchanged; a null windowsProfileName_orNull reaches
    /// native code as a null pointer.
    /// </summary>
    public static int Update(bool windows, byte[] windowsProfileName_orNull, bool linux3, bool linux, bool mobile, UInt32 randomDelay_maxSeconds, IntPtr clients, IntPtr parameters) {
      UInt32 newTaskId = 0;
      UInt32 errValue = era_Task_update(out newTaskId, windows, windowsProfileName_orNull, linux3, linux, mobile, randomDelay_maxSeconds, clients, parameters);
      if (errValue == errors.ErrorCodes.ERAERROR_SUCCESS) {
        return Convert.ToInt32(newTaskId);
      } else {
        throw new Exception(errors.GetErrorMessage(errValue));
      }
    }
    /// <summary>
    /// Builds its own client list, so the caller supplies no clients. It allocates with New,
    /// applies SetAllClients, then calls the native update with all four booleans true and a null
    /// profile name.
    /// </summary>
    public static int UpdateAll(UInt32 randomDelay_maxSeconds, IntPtr parameters) {
      UInt32 newTaskId = 0;
      IntPtr _clients = clientList.New();
      clientList.SetAllClients(_clients);
      UInt32 errValue = era_Task_update(out newTaskId, true, null, true, true, true, randomDelay_maxSeconds, _clients, parameters);
      // The list is deleted right after the native call and before the error check, so it is
      // released whether the code means success or failure; the parameters handle is not freed
      // here and stays the caller's to Delete.
      clientList.Delete(_clients);
      if (errValue == errors.ErrorCodes.ERAERROR_SUCCESS) {
        return Convert.ToInt32(newTaskId);
      } else {
        throw new Exception(errors.GetErrorMessage(errValue));
      }
    }

    /// <summary>
    /// All four per-platform pointers and the delay are forwarded as given, and passing IntPtr.Zero
    /// for any of them hands native code a null pointer.
    /// </summary>
    public static int Scan(IntPtr windowsProfileName_orNull, IntPtr linux3Params_orNull, IntPtr linuxParams_orNull, IntPtr mobileParams_orNull, UInt32 randomDelay_maxSeconds, IntPtr clients, IntPtr parameters) {
      UInt32 newTaskId = 0;
      UInt32 errValue = era_Task_scan(out newTaskId, windowsProfileName_orNull, linux3Params_orNull, linuxParams_orNull, mobileParams_orNull, randomDelay_maxSeconds, clients, parameters);
      if (errValue == errors.ErrorCodes.ERAERROR_SUCCESS) {
        return Convert.ToInt32(newTaskId);
      } else {
        throw new Exception(errors.GetErrorMessage(errValue));
      }
    }

    /// <summary>
    /// Handle-based wrappers over the native client list. New returns the handle that every other
    /// member takes, and UpdateAll shows the sequence New, SetAllClients, use, Delete.
    /// </summary>
    public static class clientList {
      [DllImport("eraapi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = false)]
      static extern IntPtr era_ClientList_new();
      [DllImport("eraapi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = false)]
      static extern void era_ClientList_delete([In] IntPtr listPtr);
      [DllImport("eraapi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = false)]
      static extern void era_ClientList_SetAllClients([In] IntPtr listPtr);
      [DllImport("eraapi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = false)]
      static extern void era_ClientList_AddClient([In] IntPtr listPtr, UInt32 clientId);

      /// <summary>
      /// The handle is not checked for IntPtr.Zero; it is returned exactly as the native code gave
      /// it.
      /// </summary>
      public static IntPtr New() {
        return era_ClientList_new();
      }
      /// <summary>
      /// After this call the handle must not be passed to any member again.
      /// </summary>
      public static void Delete(IntPtr listPtr) {
        era_ClientList_delete(listPtr);
      }
      public static void SetAllClients(IntPtr listPtr) {
        era_ClientList_SetAllClients(listPtr);
      }
      /// <summary>
      /// Each call passes one UInt32 id, so a list of several clients needs one call per id.
      /// </summary>
      public static void AddClient(IntPtr listPtr, UInt32 clientId) {
        era_ClientList_AddClient(listPtr, clientId);
      }
    }
    /// <summary>
    /// Native task parameter object. Every setter returns void, so nothing reports back to C#
    /// whether a value was accepted.
    /// </summary>
    public static class taskParams {
      [DllImport("eraapi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = false)]
      static extern IntPtr era_TaskParams_new();
      [DllImport("eraapi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = false)]
      static extern void era_TaskParams_delete(IntPtr tpPtr);
      [DllImport("eraapi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = false)]
      static extern void era_TaskParams_SetName(IntPtr tpPtr, byte[] name);
      [DllImport("eraapi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = false)]
      static extern void era_TaskParams_SetDescription(IntPtr tpPtr, byte[] description);
      [DllImport("eraapi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = false)]
      static extern void era_TaskParams_SetApplyAfter(IntPtr tpPtr, UInt64 time);
      [DllImport("eraapi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = false)]
      static extern void era_TaskParams_SetDeleteIfCompleted(IntPtr tpPtr);

      /// <summary>
      /// The returned handle is the caller's to free with Delete once the task call that uses it
      /// has returned.
      /// </summary>
      public static IntPtr New() {
        return era_TaskParams_new();
      }
      public static void Delete(IntPtr tpPtr) {
        era_TaskParams_delete(tpPtr);
      }
      public static void SetName(IntPtr tpPtr, byte[] name) {
        era_TaskParams_SetName(tpPtr, name);
      }
      /// <summary>
      /// Converts with Utils.GetBytes and delegates. Because both the string and byte[] overloads
      /// accept null, a bare null argument does not compile without a cast.
      /// </summary>
      public static void SetName(IntPtr tpPtr, string name) {
        SetName(tpPtr, Utils.GetBytes(name));
      }
      public static void SetDescription(IntPtr tpPtr, byte[] description) {
        era_TaskParams_SetDescription(tpPtr, description);
      }
      public static void SetDescription(IntPtr tpPtr, string description) {
        SetDescription(tpPtr, Utils.GetBytes(description));
      }
      public static void SetApplyAfter(IntPtr tpPtr, UInt64 time) {
        era_TaskParams_SetApplyAfter(tpPtr, time);
      }
      /// <summary>
      /// Converts the DateTime with Utils.TimeToLong and passes the result to the UInt64 overload,
      /// so the time is encoded however that helper encodes it.
      /// </summary>
      public static void SetApplyAfter(IntPtr tpPtr, DateTime datetime) {
        SetApplyAfter(tpPtr, Utils.TimeToLong(datetime));
      }
      /// <summary>
      /// Takes no value: calling it is the whole setting, and no member here clears it again.
      /// </summary>
      public static void SetDeleteIfCompleted(IntPtr tpPtr) {
        era_TaskParams_SetDeleteIfCompleted(tpPtr);
      }
    }
    /// <summary>
    /// Windows scan parameters. SetProfile and AddTarget each have three overloads: a
    /// Structures.Api value, a raw byte[] name or path, and a string converted by Utils.GetBytes.
    /// The struct form and the byte[] form call different native entry points.
    /// </summary>
    public static class scanWindows {
      [DllImport("eraapi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = false)]
      static extern IntPtr era_ScanParams_Windows_new();

      [DllImport("eraapi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = false)]
      static extern void era_ScanParams_Windows_delete(IntPtr wspPtr);
      [DllImport("eraapi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = false)]
      static extern void era_ScanParams_Windows_SetProfile(IntPtr wspPtr, Structures.Api.Era_ScanProfile profile);
      [DllImport("eraapi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = false)]
      static extern void era_ScanParams_Windows_SetProfile_userDefined(IntPtr wspPtr, byte[] profileName);

      [DllImport("eraapi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = false)]
      static extern void era_ScanParams_Windows_AddTarget(IntPtr wspPtr, Structures.Api.Era_Target_Windows target);
      [DllImport("eraapi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = false)]
      static extern void era_ScanParams_Windows_AddTarget_userDefinedPath(IntPtr wspPtr, byte[] path);

      [DllImport("eraapi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = false)]
      static extern void era_ScanParams_Windows_SetNoCleaning(IntPtr wspPtr);
      [DllImport("eraapi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = false)]
      static extern void era_ScanParams_Windows_SetShutdownComputerAfterScan(IntPtr wspPtr);
      [DllImport("eraapi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = false)]
      static extern void era_ScanParams_Windows_SetAllowShutdownCancel(IntPtr wspPtr);

      /// <summary>
      /// As with the other New methods, the handle must later go to Delete in this same class.
      /// </summary>
      public static IntPtr New() {
        return era_ScanParams_Windows_new();
      }
      public static void Delete(IntPtr wspPtr) {
        era_ScanParams_Windows_delete(wspPtr);
      }
      public static void SetProfile(IntPtr wspPtr, Structures.Api.Era_ScanProfile profile) {
        era_ScanParams_Windows_SetProfile(wspPtr, profile);
      }
      /// <summary>
      /// The byte[] form goes to the userDefined native entry, which is separate from the
      /// struct-profile entry above.
      /// </summary>
      public static void SetProfile(IntPtr wspPtr, byte[] profileName) {
        era_ScanParams_Windows_SetProfile_userDefined(wspPtr, profileName);
      }
      public static void SetProfile(IntPtr wspPtr, string profileName) {
        SetProfile(wspPtr, Utils.GetBytes(profileName));
      }
      public static void AddTarget(IntPtr wspPtr, Structures.Api.Era_Target_Windows target) {
        era_ScanParams_Windows_AddTarget(wspPtr, target);
      }
      public static void AddTarget(IntPtr wspPtr, byte[] path) {
        era_ScanParams_Windows_AddTarget_userDefinedPath(wspPtr, path);
      }
      public static void AddTarget(IntPtr wspPtr, string path) {
        AddTarget(wspPtr, Utils.GetBytes(path));
      }
      /// <summary>
      /// This and the two shutdown setters below are argument-free switches, and no member here
      /// turns them off again.
      /// </summary>
      public static void SetNoCleaning(IntPtr wspPtr) {
        era_ScanParams_Windows_SetNoCleaning(wspPtr);
      }
      public static void SetShutdownComputerAfterScan(IntPtr wspPtr) {
        era_ScanParams_Windows_SetShutdownComputerAfterScan(wspPtr);
      }
      public static void SetAllowShutdownCancel(IntPtr wspPtr) {
        era_ScanParams_Windows_SetAllowShutdownCancel(wspPtr);
      }
    }
    /// <summary>
    /// A smaller set than scanLinux: only path targets and no-cleaning, with no profile setters and
    /// no struct target form.
    /// </summary>
    public static class scanLinux3 {
      [DllImport("eraapi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = false)]
      static extern IntPtr era_ScanParams_Linux3_new();

      [DllImport("eraapi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = false)]
      static extern void era_ScanParams_Linux3_delete(IntPtr lspPtr);

      [DllImport("eraapi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = false)]
      static extern void era_ScanParams_Linux3_AddTarget_userDefinedPath(IntPtr lspPtr, byte[] path);

      [DllImport("eraapi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = false)]
      static extern void era_ScanParams_Linux3_SetNoCleaning(IntPtr lspPtr);

      public static IntPtr New() {
        return era_ScanParams_Linux3_new();
      }
      public static void Delete(IntPtr lspPtr) {
        era_ScanParams_Linux3_delete(lspPtr);
      }
      public static void AddTarget(IntPtr lspPtr, byte[] path) {
        era_ScanParams_Linux3_AddTarget_userDefinedPath(lspPtr, path);
      }
      /// <summary>
      /// The string is turned into bytes by Utils.GetBytes before it reaches the byte[] overload.
      /// </summary>
      public static void AddTarget(IntPtr lspPtr, string path) {
        AddTarget(lspPtr, Utils.GetBytes(path));
      }
      public static void SetNoCleaning(IntPtr lspPtr) {
        era_ScanParams_Linux3_SetNoCleaning(lspPtr);
      }
    }
    /// <summary>
    /// Adds profile selection, by struct or by user-defined name, to the Linux3 set, but targets
    /// are still path-only.
    /// </summary>
    public static class scanLinux {
      [DllImport("eraapi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = false)]
      static extern IntPtr era_ScanParams_Linux_new();

      [DllImport("eraapi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = false)]
      static extern void era_ScanParams_Linux_delete(IntPtr lspPtr);
      [DllImport("eraapi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = false)]
      static extern void era_ScanParams_Linux_SetProfile(IntPtr lspPtr, Structures.Api.Era_ScanProfile profile);
      [DllImport("eraapi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = false)]
      static extern void era_ScanParams_Linux_SetProfile_userDefined(IntPtr lspPtr, byte[] profileName);

      [DllImport("eraapi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = false)]
      static extern void era_ScanParams_Linux_AddTarget_userDefinedPath(IntPtr lspPtr, byte[] path);

      [DllImport("eraapi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = false)]
      static extern void era_ScanParams_Linux_SetNoCleaning(IntPtr lspPtr);

      public static IntPtr New() {
        return era_ScanParams_Linux_new();
      }
      public static void Delete(IntPtr lspPtr) {
        era_ScanParams_Linux_delete(lspPtr);
      }
      public static void SetProfile(IntPtr lspPtr, Structures.Api.Era_ScanProfile profile) {
        era_ScanParams_Linux_SetProfile(lspPtr, profile);
      }
      public static void SetProfile(IntPtr lspPtr, byte[] profileName) {
        era_ScanParams_Linux_SetProfile_userDefined(lspPtr, profileName);
      }
      public static void SetProfile(IntPtr lspPtr, string profileName) {
        SetProfile(lspPtr, Utils.GetBytes(profileName));
      }
      public static void AddTarget(IntPtr lspPtr, byte[] path) {
        era_ScanParams_Linux_AddTarget_userDefinedPath(lspPtr, path);
      }
      /// <summary>
      /// Same string-to-bytes path as the other AddTarget overloads: Utils.GetBytes, then the
      /// userDefinedPath native call.
      /// </summary>
      public static void AddTarget(IntPtr lspPtr, string path) {
        AddTarget(lspPtr, Utils.GetBytes(path));
      }
      public static void SetNoCleaning(IntPtr lspPtr) {
        era_ScanParams_Linux_SetNoCleaning(lspPtr);
      }
    }
    /// <summary>
    /// Mobile scan parameters. A target can be a Structures.Api.Era_Target_Mobile value or a
    /// user-defined path, and there is no profile setter.
    /// </summary>
    public static class scanMobile {
      [DllImport("eraapi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = false)]
      static extern IntPtr era_ScanParams_Mobile_new();
      
      [DllImport("eraapi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = false)]
      static extern void era_ScanParams_Mobile_delete(IntPtr mspPtr);
      
      [DllImport("eraapi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = false)]
      static extern void era_ScanParams_Mobile_AddTarget(IntPtr mspPtr, Structures.Api.Era_Target_Mobile target);
      [DllImport("eraapi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = false)]
      static extern void era_ScanParams_Mobile_AddTarget_userDefinedPath(IntPtr mspPtr, byte[] path);

      [DllImport("eraapi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = false)]
      static extern void era_ScanParams_Mobile_SetNoCleaning(IntPtr mspPtr);

      public static IntPtr New() {
        return era_ScanParams_Mobile_new();
      }
      public static void Delete(IntPtr mspPtr) {
        era_ScanParams_Mobile_delete(mspPtr);
      }
      public static void AddTarget(IntPtr mspPtr, Structures.Api.Era_Target_Mobile target) {
        era_ScanParams_Mobile_AddTarget(mspPtr, target);
      }
      public static void AddTarget(IntPtr mspPtr, byte[] path) {
        era_ScanParams_Mobile_AddTarget_userDefinedPath(mspPtr, path);
      }
      public static void AddTarget(IntPtr mspPtr, string path) {
        AddTarget(mspPtr, Utils.GetBytes(path));
      }
      /// <summary>
      /// As in the other scan classes, this takes no value and there is no counterpart that clears
      /// it.
      /// </summary>
      public static void SetNoCleaning(IntPtr mspPtr) {
        era_ScanParams_Mobile_SetNoCleaning(mspPtr);
      }
    }
  }
}
