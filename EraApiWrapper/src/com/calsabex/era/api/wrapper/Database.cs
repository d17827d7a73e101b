using System;
using System.Data;
using System.Runtime.InteropServices;
using ErrorCodes = com.calsabex.era.api.wrapper.errors.ErrorCodes;
using com.calsabex.era.api.wrapper.Structures.Wrapper;
using com.calsabex.era.api.wrapper.Structures.Api;

namespace com.calsabex.era.api.wrapper
{
    /// <summary>
    /// Turns native query results into DataTables whose columns are all typed as string.
    /// </summary>
    public static class database
    {
        /// <summary>
        /// Query a table as DataTable
        /// </summary>
        /// <param name="tableName">Database table to query</param>
        /// <returns></returns>
        public static DataTable QueryTableAsDataTable(string tableName)
        {
            // Empty column list means all columns; see the Length check in the full overload.
            return QueryTableAsDataTable(tableName, new string[0]);
        }

        /// <summary>
        /// Query a table as DataTable
        /// </summary>
        /// <param name="tableName">Database table to query</param>
        /// <param name="columnNames">Columns which to return in the results</param>
        /// <returns></returns>
        public static DataTable QueryTableAsDataTable(string tableName, string[] columnNames)
        {
            // An empty AND list adds no conditions, so every row is returned.
            return QueryTableAsDataTable(tableName, columnNames, new DatabaseQuery_Condition[] { });
        }

        /// <summary>
        /// Query a Table as DataTable
        /// </summary>
        /// <param name="tableName">Database table to query</param>
        /// <param name="columnNames">Columns which to return in the results</param>
        /// <param name="conditions">The conditions used to determine if a row should be returned</param>
        /// <returns></returns>
        public static DataTable QueryTableAsDataTable(string tableName, string[] columnNames, DatabaseQuery_Condition[] conditions)
        {
            // No OR alternatives, so only the AND conditions filter rows.
            return QueryTableAsDataTable(tableName, columnNames, conditions, new DatabaseQuery_Condition[] { });
        }

        /// <summary>
        /// Query a Table as DataTable
        /// </summary>
        /// <param name="tableName">Database table to query</param>
        /// <param name="columnNames">Columns which to return in the results</param>
        /// <param name="conditionsAnd">The conditions used to determine if a row should be returned, all requirements must be met for a row to be returned</param>
        /// <param name="conditionsOr">The conditions used to determine if a row should be returned, this is a list of "alternatives" any matching this rule will cause a row to be returned</param>
        /// <returns></returns>
        public static DataTable QueryTableAsDataTable(string tableName, string[] columnNames, DatabaseQuery_Condition[] conditionsAnd, DatabaseQuery_Condition[] conditionsOr)
        {
            // Builds a query, counts the matching rows, reads them all, and throws if the number
            // read differs from that count.
            IntPtr OpenQuery_Ptr = new IntPtr();
            eraTableReader results_TableReader = new eraTableReader();
            eraTableRow results_TableRow = new eraTableRow();
            string headerName = "";
            string fieldContents = "";

            var finalTable = new DataTable(tableName);
            IntPtr qPtr = query.Query_New();

            // The handles are freed in the finally block, also when a step below throws.
            try
            {
                query.Query_SetTable(qPtr, tableName);

                // An empty columnNames array selects all columns; a single "*" also does, through
                // DatabaseQuery_SetColumns.
                if (columnNames.Length > 0)
                {
                    query.DatabaseQuery_SetColumns(qPtr, columnNames);
                }
                else
                {
                    query.Query_SetAllColumns(qPtr);
                }

                // Empty condition arrays are skipped, so the native query gets no filter of that kind.
                if (conditionsAnd.Length > 0)
                {
                    query.DatabaseQuery_SetConditionsAnd(qPtr, conditionsAnd);
                }

                if (conditionsOr.Length > 0)
                {
                    query.DatabaseQuery_SetConditionsOr(qPtr, conditionsOr);
                }



                // The count is taken before the query is opened and checked against the rows read at
                // the end.
                UInt32 expectedRecordCount = query.GetCount(qPtr);


                OpenQuery_Ptr = query.OpenQuery(qPtr);
                // The reader struct gives the column count and a pointer to the column array used for
                // the headers.
                results_TableReader = (eraTableReader)Marshal.PtrToStructure(OpenQuery_Ptr, typeof(eraTableReader));

                for (int i = 0; i < (Int64)results_TableReader.columns_count; i++)
                {
               
                    // Pointer entries are read with a pointer-sized stride. Each column entry holds its
                    // name pointer at offset IntPtr.Size, 4 in a 32-bit process and 8 in a 64-bit one;
                    // there, for column 2 the entry is read at columns+16, and the name pointer at entry+8.
                    headerName = Marshal.PtrToStringAuto(Marshal.ReadIntPtr(Marshal.ReadIntPtr(results_TableReader.columns, i*IntPtr.Size), IntPtr.Size));

                    DataColumn column = new DataColumn(headerName, typeof(string));
                    finalTable.Columns.Add(column);
                }

                // A NullReferenceException from the first ReadRow is taken to mean no rows, so the
                // handles are freed and an empty table with headers is returned.
                try
                {
                    results_TableRow = query.ReadRow(OpenQuery_Ptr);
                }
                catch (NullReferenceException)
                {
                    return finalTable;
                }

                // Reads rows until ReadRow throws NullReferenceException. Other exceptions leave the
                // loop and the method, and the finally block still calls CloseQuery and Query_Delete.
                for (;;)
                {
                    DataRow row = finalTable.NewRow();
                    for (int i = 0; i < (Int64)results_TableRow.prettyFields_count; i++)
                    {
                        // Field pointers use the same pointer-sized stride as the headers; in a 64-bit
                        // process field 3 is read at prettyFields+24.
                        fieldContents = Marshal.PtrToStringAuto(Marshal.ReadIntPtr(results_TableRow.prettyFields, i*IntPtr.Size));
                        // Fields are stored by position, so each row must not have more fields than
                        // there are header columns.
                        row[i] = fieldContents.ToString();
                    }

                    finalTable.Rows.Add(row);

                    try
                    {
                        results_TableRow = query.ReadRow(OpenQuery_Ptr);
                    }
                    catch (NullReferenceException)
                    {
                        break;
                    }
                }

                // A mismatch, such as 10 expected and 9 read, throws instead of returning a partial
                // table.
                if (expectedRecordCount == finalTable.Rows.Count)
                {
                    return finalTable;

                }
                else
                {
                    throw new Exception("Failed to get full data set from ERA Server. Number of rows expected: " + expectedRecordCount + " Number of rows returned: " + finalTable.Rows.Count);
                }
            }
            finally
            {
                // The reader is closed before the query it came from is deleted.
                if (OpenQuery_Ptr != IntPtr.Zero)
                {
                    query.CloseQuery(OpenQuery_Ptr);
                }
                query.Query_Delete(qPtr);
            }
        }

        /// <summary>
        /// Thin wrappers over the native query API. A query handle from Query_New must end with
        /// Query_Delete, and a reader from OpenQuery must end with CloseQuery.
        /// </summary>
        public static class query
        {
            [DllImport("eraapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
            private static extern IntPtr era_Query_new();

            [DllImport("eraapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
            private static extern void era_Query_SetTable(IntPtr query, Byte[] tablename);

            [DllImport("eraapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
            private static extern void era_Query_AddColumn(IntPtr qPtr, Byte[] columnname);

            [DllImport("eraapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
            private static extern void era_Query_SetAllColumns(IntPtr qPtr);

            [DllImport("eraapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
            private static extern void era_Query_AddCondition(IntPtr qPtr, Byte[] columnname, Era_Sign sign, Byte[] value);

            [DllImport("eraapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
            private static extern void era_Query_AddConditionAlternative(IntPtr qPtr, Byte[] columnname, Era_Sign sign, Byte[] value);

            [DllImport("eraapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
            private static extern void era_Query_AddGroupBy(IntPtr qPtr, Byte[] columnname);

            [DllImport("eraapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
            private static extern void era_Query_AddOrderBy(IntPtr qPtr, Byte[] columnname, Boolean descending);

            [DllImport("eraapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
            private static extern void era_Query_SetSkip(IntPtr qPtr, UInt64 skip);

            [DllImport("eraapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
            private static extern void era_Query_SetLimit(IntPtr qPtr, UInt64 limit);

            [DllImport("eraapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
            private static extern UInt32 era_GetCount(IntPtr qPtr, ref UInt32 count);

            [DllImport("eraapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
            private static extern void era_Query_delete(IntPtr qPtr);

            [DllImport("eraapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
            private static extern UInt32 era_OpenQuery(IntPtr query, ref IntPtr tableReader);

            [DllImport("eraapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
            private static extern void era_CloseQuery(IntPtr tablereader);

            [DllImport("eraapi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
            private static extern UInt32 era_ReadRow(IntPtr tableReader, ref IntPtr tableRow);


            public static IntPtr Query_New()
            {
                return era_Query_new();
            }

            
            public static void Query_SetTable(IntPtr qPtr, string tablename)
            {
                era_Query_SetTable(qPtr, Utils.GetBytes(tablename));
            }

         
            public static void Query_AddColumn(IntPtr qPtr, string columnname)
            {
                era_Query_AddColumn(qPtr, Utils.GetBytes(columnname));
            }

         
            public static void Query_SetAllColumns(IntPtr qPtr)
            {
                era_Query_SetAllColumns(qPtr);
            }

                
            public static void Query_AddCondition(IntPtr qPtr, string columnname, Era_Sign sign, string value)
            {
                era_Query_AddCondition(qPtr, Utils.GetBytes(columnname), sign, Utils.GetBytes(value));
            }

            
            public static void Query_AddConditionAlternative(IntPtr qPtr, string columnname, Era_Sign sign, string value)
            {
                era_Query_AddConditionAlternative(qPtr, Utils.GetBytes(columnname), sign, Utils.GetBytes(value));
            }

         
            public static void AddGroupBy(IntPtr qPtr, string columnname)
            {
                era_Query_AddGroupBy(qPtr, Utils.GetBytes(columnname));
            }

          
            public static void AddOrderBy(IntPtr qPtr, string columnname, bool descending)
            {
                era_Query_AddOrderBy(qPtr, Utils.GetBytes(columnname), descending);
            }


            public static void SetSkip(IntPtr qPtr, UInt64 skip)
            {
                era_Query_SetSkip(qPtr, skip);
            }


            public static void SetLimit(IntPtr qPtr, UInt64 limit)
            {
                era_Query_SetLimit(qPtr, limit);
            }

            /// <summary>
            /// Asks the server how many rows the query would return; a failure throws with the
            /// native text.
            /// </summary>
            public static UInt32 GetCount(IntPtr qPtr)
            {
                UInt32 count = 0;

                UInt32 errCode = era_GetCount(qPtr, ref count);

                if (errCode == ErrorCodes.ERAERROR_SUCCESS)
                {
                    return count;
                }
                else
                {
                    throw new Exception("Error: " + errors.GetErrorMessage(errCode));
                }
            }


            public static void Query_Delete(IntPtr qPtr)
            {
                era_Query_delete(qPtr);
            }

            /// <summary>
            /// Runs the query and returns the native reader handle; a failure throws instead of
            /// returning a zero handle.
            /// </summary>
            public static IntPtr OpenQuery(IntPtr qPtr)
            {
                IntPtr tableReader = new IntPtr();



                UInt32 errCode = era_OpenQuery(qPtr, ref tableReader);

                if (errCode == ErrorCodes.ERAERROR_SUCCESS)
                {
                    return tableReader;
                }
                else
                {
                    throw new Exception("Error: " + errors.GetErrorMessage(errCode));
                }
            }

            public static void CloseQuery(IntPtr tablereader)
            {
                era_CloseQuery(tablereader);
            }

            /// <summary>
            /// The row struct is marshalled before the error code is checked, so reading the row
            /// pointer happens even when the call fails.
            /// </summary>
            public static eraTableRow ReadRow(IntPtr tableReader)
            {

                IntPtr tablerow = new IntPtr();

                UInt32 errCode = era_ReadRow(tableReader, ref tablerow);

                eraTableRow row = (eraTableRow)Marshal.PtrToStructure(tablerow, typeof(eraTableRow));

                if (errCode == ErrorCodes.ERAERROR_SUCCESS)
                {
                    return row;
                }
                else
                {
                    throw new Exception("Error: " + errors.GetErrorMessage(errCode));
                }
            }

            /// <summary>
            /// Build a Database Query
            /// </summary>
            /// <param name="tablename">Database table to query</param>
            /// <returns></returns>
            public static IntPtr DatabaseQuery_Build(string tablename)
            {
                IntPtr qPtr = Query_New();
                Query_SetTable(qPtr, tablename);
                return qPtr;
            }

            /// <summary>
            /// Set the columns which will be returned in the results
            /// </summary>
            /// <param name="qPtr">Query Pointer (allocated by Database.query.Query_new)</param>
            /// <param name="columnname"></param>
            public static void DatabaseQuery_SetColumns(IntPtr qPtr, params string[] columnname)
            {
                // A single "*" selects all columns. Any other list, including one where "*" sits
                // among other names, adds each name as it stands.
                if (columnname.Length == 1 && columnname[0] == "*")
                {
                    Query_SetAllColumns(qPtr);
                }
                else
                {
                    for (int i = 0; i < columnname.Length; i++)
                    {
                        Query_AddColumn(qPtr, columnname[i]);
                    }
                }
            }

            /// <summary>
            /// Set the query conditions, all must be true for a row to be read
            /// </summary>
            /// <param name="qPtr">Query Pointer (allocated by Database.query.Query_new)</param>
            /// <param name="condition"></param>
            public static void DatabaseQuery_SetConditionsAnd(IntPtr qPtr, params DatabaseQuery_Condition[] condition)
            {
                // Each condition is added in array order; all of them must match.
                for (int i = 0; i < condition.Length; i++)
                {
                    Query_AddCondition(qPtr, condition[i].columnname, condition[i].sign, condition[i].value);
                }
            }
            /// <summary>
            /// Set the query conditions, only one must be true for a row to be read
            /// </summary>
            /// <param name="qPtr">Query Pointer (allocated by Database.query.Query_new)</param>
            /// <param name="condition"></param>
            public static void DatabaseQuery_SetConditionsOr(IntPtr qPtr, params DatabaseQuery_Condition[] condition)
            {
                // Each condition is added as an alternative; a row matching any one of them is
                // returned.
                for (int i = 0; i < condition.Length; i++)
                {
                    Query_AddConditionAlternative(qPtr, condition[i].columnname, condition[i].sign,
                        condition[i].value);
                }
            }
           
            /// <summary>
            /// Execute a databae query and build a datatable out of it
            /// </summary>
            /// <param name="qPtr">Query Pointer (allocated by Database.query.Query_new)</param>
            /// <param name="tablename">Datatable Tablename</param>
            /// <returns></returns>
            public static DataTable DatabaseQuery_Execute(IntPtr qPtr, string tablename = "Table1")
            {
                IntPtr OpenQuery_Ptr = new IntPtr();
                eraTableReader results_TableReader = new eraTableReader();
                eraTableRow results_TableRow = new eraTableRow();
                string headerName = "";
                string fieldContents = "";

                var finalTable = new DataTable(tablename);

                // The handles are freed in the finally block, also when a step below throws.
                try
                {
                    // The count is taken before the query is opened and checked against the rows
                    // read at the end, as in QueryTableAsDataTable.
                    UInt32 expectedRecordCount = GetCount(qPtr);

                    OpenQuery_Ptr = OpenQuery(qPtr);
                    results_TableReader = (eraTableReader)Marshal.PtrToStructure(OpenQuery_Ptr, typeof(eraTableReader));

                    for (int i = 0; i < (Int64)results_TableReader.columns_count; i++)
                    {

                        // Same pointer-sized stride and name offset as the header read in
                        // QueryTableAsDataTable.
                        headerName = Marshal.PtrToStringAuto(Marshal.ReadIntPtr(Marshal.ReadIntPtr(results_TableReader.columns, i * IntPtr.Size), IntPtr.Size));

                        DataColumn column = new DataColumn(headerName, typeof(string));
                        finalTable.Columns.Add(column);
                    }

                    // A NullReferenceException here means no rows; the headers alone are returned.
                    try
                    {
                        results_TableRow = ReadRow(OpenQuery_Ptr);
                    }
                    catch (NullReferenceException)
                    {
                        return finalTable;
                    }

                    // Same end-of-rows rule as QueryTableAsDataTable: the loop stops on
                    // NullReferenceException from ReadRow.
                    for (; ; )
                    {
                        DataRow row = finalTable.NewRow();
                        for (int i = 0; i < (Int64)results_TableRow.prettyFields_count; i++)
                        {
                            fieldContents = Marshal.PtrToStringAuto(Marshal.ReadIntPtr(results_TableRow.prettyFields, i*IntPtr.Size));
                            row[i] = fieldContents.ToString();
                        }

                        finalTable.Rows.Add(row);

                        try
                        {
                            results_TableRow = ReadRow(OpenQuery_Ptr);
                        }
                        catch (NullReferenceException)
                        {
                            break;
                        }
                    }

                    // A mismatch, such as a ReadRow that fails midway, throws instead of returning
                    // a partial table.
                    if (expectedRecordCount != finalTable.Rows.Count)
                    {
                        throw new Exception("Failed to get full data set from ERA Server. Number of rows expected: " + expectedRecordCount + " Number of rows returned: " + finalTable.Rows.Count);
                    }
                    return finalTable;
                }
                finally
                {
                    // Frees the reader, then the query.
                    if (OpenQuery_Ptr != IntPtr.Zero)
                    {
                        CloseQuery(OpenQuery_Ptr);
                    }
                    Query_Delete(qPtr);
                }
            }
        }
    }
}
