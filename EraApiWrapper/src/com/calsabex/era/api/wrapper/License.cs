/*
 * Reads and installs licenses through eraapi.dll. GetLicenseInfo gets a pointer to a native
 * LicenseInfo, copies it into a managed struct, walks its licenses array one License-sized step at
 * a time, and writes one DataTable row per license into six columns before passing the struct to
 * LicenseInfo_Delete. AddLicense packs file names into a LicenseFiles struct and reports the
 * native result as a bool instead of throwing.
 */
using ErrorCodes = com.calsabex.era.api.wrapper.errors.ErrorCodes;
using System;
using System.Data;
using System.Runtime.InteropServices;
using com.calsabex.era.api.wrapper.Structures.Api;

namespace com.calsabex.era.api.wrapper
{
    public static class license
    {
        [DllImport("eraapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern UInt32 era_GetLicenseInfo(ref IntPtr licenseInfo);

        [DllImport("eraapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern UInt32 era_AddLicense(LicenseFiles fileList, Boolean replace);

        [DllImport("eraapi.dll", CharSet = CharSet.Unicode)]
        private static extern void era_LicenseInfo_delete(LicenseInfo licenseInfo);


        /// <summary>
        /// Get License Information as a datatable
        /// </summary>
        /// <returns></returns>
        public static DataTable GetLicenseInfo()
        {
            IntPtr LicenseInfo_Ptr = new IntPtr();
            LicenseInfo licenseInfo = new LicenseInfo();

            UInt32 iter = 0;

            DataTable results = new DataTable();

            // Columns are added without a type, so they default to string and each value assigned
            // below is stored as text.
            results.Columns.Add("licensed_to");
            results.Columns.Add("license_clients");
            results.Columns.Add("license_expires");
            results.Columns.Add("product_name");
            results.Columns.Add("license_id");
            results.Columns.Add("license_partnerid");

            UInt32 errCode = era_GetLicenseInfo(ref LicenseInfo_Ptr);

            if (errCode == ErrorCodes.ERAERROR_SUCCESS)
            {
                // Copies the native struct into managed memory; licenses stays a native pointer to
                // the array of entries.
                licenseInfo = (LicenseInfo) Marshal.PtrToStructure(LicenseInfo_Ptr, typeof (LicenseInfo));
                Convert.ToInt32(licenseInfo.licenses_count);
                for (iter = 0; iter < (Int64)licenseInfo.licenses_count; iter++)
                {
                    var licenseData = new License();
                    // Entry n starts n * Marshal.SizeOf(License) bytes past licenses; for n = 2
                    // that is two struct sizes in.
                    IntPtr PtrTemp = IntPtr.Add(licenseInfo.licenses, (int) iter*Marshal.SizeOf(typeof (License)));
                    licenseData = (License) Marshal.PtrToStructure(PtrTemp, typeof (License));
                    // Rows.Add() appends an empty row; because the table starts empty, row index
                    // iter is the row just added.
                    results.Rows.Add();
                    results.Rows[(int) iter]["licensed_to"] = licenseData.customerName;
                    results.Rows[(int) iter]["license_clients"] = licenseData.userCount;
                    // expirationTime is widened to UInt64 before Utils.ExpireDateConvert turns it
                    // into the stored value.
                    results.Rows[(int) iter]["license_expires"] =
                        Utils.ExpireDateConvert(Convert.ToUInt64(licenseData.expirationTime));
                    results.Rows[(int) iter]["product_name"] = licenseData.productName;
                    results.Rows[(int) iter]["license_id"] = licenseData.id;
                    results.Rows[(int) iter]["license_partnerid"] = licenseData.distGuid;
                }

                // Runs only on the success path, after every license has been copied into a row.
                LicenseInfo_Delete(licenseInfo);
                return results;
            }
            else
            {
                // Failure throws with the native message; on success the native info is passed to
                // LicenseInfo_Delete once its rows are read.
                throw new Exception(errors.GetErrorMessage(errCode));
            }
        }

        /// <summary>
        /// Add a licence or licences to the ERA Server
        /// </summary>
        /// <param name="fileList">Array of licence filenames, sent to server</param>
        /// <param name="replace">Update fields in database if existing license is found</param>
        /// <returns></returns>
        public static bool AddLicense(String[] fileList, Boolean replace)
        {
            LicenseFiles licFilelist;

            licFilelist = new LicenseFiles();

            licFilelist.fileNames = fileList;
            // The count is taken from the array, so fileNames_count always matches fileNames; a
            // null fileList throws NullReferenceException here.
            licFilelist.fileNames_count = (UInt32)fileList.Length;

            // Any non-success code yields false without looking up its message, so the cause is
            // not kept.
            UInt32 errCode = era_AddLicense(licFilelist, replace);

            if (errCode == ErrorCodes.ERAERROR_SUCCESS)
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        public static void LicenseInfo_Delete(LicenseInfo licenseInfo)
        {
            era_LicenseInfo_delete(licenseInfo);
        }
    }
}
