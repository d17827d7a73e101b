using ErrorCodes = com.calsabex.era.api.wrapper.errors.ErrorCodes;
using System;
using System.Runtime.InteropServices;

namespace com.calsabex.era.api.wrapper
{
    public static class password
    {
        /// <summary>
        /// Password Encryption Types
        /// </summary>
        public enum PasswordEncryptionType
        {
            ERA_PASSWORD_ENCRYPTIONTYPE__SERVER,
            ERA_PASSWORD_ENCRYPTIONTYPE__OTHER
        }


        /// <summary>
        /// Password Types
        /// </summary>
        public enum PasswordType
        {
            ERA_PASSWORD_TYPE__INSTALLER,
            ERA_PASSWORD_TYPE__REPLICATION,
            ERA_PASSWORD_TYPE__CLIENT,
            ERA_PASSWORD_TYPE__CURRENTUSER
        }


        [DllImport("eraapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern UInt32 era_EncryptPassword(password.PasswordEncryptionType encryptionType, Byte[] password, ref IntPtr encryptedPassword);



        /// <summary>
        /// Encrypt a password using ERA Server
        /// </summary>
        /// <param name="encryptionType">Password Encryption Type</param>
        /// <param name="password">Existing Password to be Encrypted</param>
        /// <returns></returns>
        public static string EncryptPassword(password.PasswordEncryptionType encryptionType, string password)
        {
            // The native call fills in a pointer whose first pointer-sized slot points to the
            // encrypted string.
            IntPtr encrypted = new IntPtr();


            UInt32 errCode = era_EncryptPassword(encryptionType, Utils.GetBytes(password), ref encrypted);

            // Only a success code reads and returns the text; any other code throws with the
            // native message.
            if (errCode == ErrorCodes.ERAERROR_SUCCESS)
            {
                return Marshal.PtrToStringAuto(Marshal.ReadIntPtr(encrypted, 0));
            }
            else
            {
                throw new Exception(errors.GetErrorMessage(errCode));
            }
        }
    }
}
