using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Text;

namespace DrillExplorer
{
    /// <summary>
    /// Wrapper for ODBC API's needed to query data sources and verify drivers
    /// </summary>
    public static class ODBCWrapper
    {
        /// <summary>
        /// Wrapper for SQLAllocEnv
        /// </summary>
        /// <param name="EnvHandle"></param>
        /// <returns></returns>
        [DllImport("odbc32.dll")]
        public static extern int SQLAllocEnv(out IntPtr EnvHandle);

        /// <summary>
        /// The ODBC functions return SQLRETURN codes: 0 for success, 1 for success with info, 100
        /// for no data, -1 for error.
        /// </summary>
        [DllImport("odbc32.dll")]
        public static extern int SQLAllocConnect(IntPtr EnvHandle, out IntPtr connHandle);

        /// <summary>
        /// Direction 2 is SQL_FETCH_FIRST and 1 is SQL_FETCH_NEXT, as passed by GetODBCDataSources.
        /// </summary>
        [DllImport("odbc32.dll")]
        public static extern int SQLDataSources(IntPtr EnvHandle,
                                                int Direction,
                                                System.Text.StringBuilder ServerName,
                                                int ServerNameBufferLenIn,
                                                ref int ServerNameBufferLenOut,
                                                System.Text.StringBuilder Driver,
                                                int DriverBufferLenIn,
                                                ref int DriverBufferLenOut);

        /// <summary>
        /// The ANSI entry point is used with a .NET string, so the string is marshalled as ANSI.
        /// </summary>
        [DllImport("odbc32.dll")]
        public static extern int SQLDriverConnect(IntPtr connHandle, 
                                                  IntPtr windowHandle,                                                               
                                                  string inConnStr,                                                 
                                                  Int32 inConnStrLen,                              
                                                  System.Text.StringBuilder outConnStr,
                                                  Int32 bufferLen,                      
                                                  ref Int32 outConnStrLen,   
                                                  UInt32 driverCompletion);

        [DllImport("odbc32.dll",CharSet = CharSet.Unicode, SetLastError=true)]
        public static extern int SQLGetDiagRecW(int HandleType,
                                                IntPtr connHandle,
                                                int RecNumber,
                                                System.Text.StringBuilder SQLState,
                                                ref int NativeErrorPtr,
                                                System.Text.StringBuilder MessageText,
                                                int BufferLength,
                                                ref int TextLengthPtr);

        [DllImport("odbc32.dll")]
        public static extern int SQLDisconnect(IntPtr ConnHandle);

        /// <summary>
        /// The handle type is 1 for an environment handle and 2 for a connection handle.
        /// </summary>
        [DllImport("odbc32.dll")]
        public static extern int SQLFreeHandle(int handleType, IntPtr Handle);        

        // Retrieves a character string from the odbc.ini
        [DllImport("odbccp32.dll",CharSet = CharSet.Unicode, SetLastError=true)]
        public static extern int SQLGetPrivateProfileStringW(char[] lpszSection,
                                                             char[] lpszEntry,
                                                             char[] lpszDefault,          
                                                             char[] RetBuffer,        
                                                             int cbRetBuffer,          
                                                             char[] lpszFilename);

        // Gets a string that specifies an installed ODBC driver
        // See the SQLGetInstalledDrivers!
        [DllImport("odbccp32.dll",CharSet = CharSet.Unicode, SetLastError=true)]
        static extern bool SQLGetInstalledDriversW(char[] lpszBuf,
                                                   System.UInt16 cbufMax,
                                                   out System.UInt16 pcbBufOut);

        /// <summary>
        /// Buffer size in characters for DSN, driver, connection and message strings.
        /// </summary>
        private static int MAX_BUFFER_LENGTH = 1024;

        /// <summary>
        ///  Struct returned by  GetODBCDataSources that returns all the DSN entries
        ///  (i.e. System and User) in the odbc.ini file, and each drivers associated with the 
        ///  DSN entry.
        /// </summary>
        public struct ODBCDataSources
        {
            internal ODBCDataSources(List<string> dsns, List<string> drivers)
            {
                this._dsns = dsns;
                this._drivers = drivers;
            }

            internal List<string> _dsns;
            internal List<string> _drivers;

            public List<string> DSNs
            {
                get { return this._dsns; }
            }

            public List<string> Drivers
            {
                get { return this._drivers; }
            }
        }

        /// <summary>
        /// Returns a list of odbc.ini DSNs and corresonding ODBC drivers
        /// </summary>
        /// <returns></returns>
        public static ODBCDataSources GetODBCDataSources()
        {
            // Create data sources list to be returned to the caller
            List<string> dataSources = new List<string>();
            List<string> drivers = new List<string>();

            IntPtr environmentHandle;

            // We may not have any data source and driver pairs to return
            if (SQLAllocEnv(out environmentHandle) == -1)
            {
                // A failed allocation returns null lists, not empty ones, so callers must check
                // both for null.
                return new ODBCDataSources(null, null);
            }

            // create a 1k char buffer to store the dsn string
            StringBuilder serverName = new StringBuilder(MAX_BUFFER_LENGTH);            
            StringBuilder driver = new StringBuilder(MAX_BUFFER_LENGTH);
            Int32 serverNameLen = 0, driverLen = 0;

            // zero means success
            int rc = SQLDataSources(environmentHandle, 2, serverName, MAX_BUFFER_LENGTH,  ref serverNameLen, driver, MAX_BUFFER_LENGTH, ref driverLen);

            // keep listing data sources until there aren't any
            while (rc == 0)
            {
                dataSources.Add(serverName.ToString());                
                drivers.Add(driver.ToString());

                rc = SQLDataSources(environmentHandle, 1, serverName, MAX_BUFFER_LENGTH, ref serverNameLen, driver, MAX_BUFFER_LENGTH, ref driverLen);
            }

            // Free the environment handle
            SQLFreeHandle(1, environmentHandle);
            
            // Returns the list of dsn and driver pairs represented as a struct
            return new ODBCDataSources(dataSources, drivers);
        }
        /// <summary>
        /// Gets a list of ODBCDrivers
        /// </summary>
        /// <returns>A list of ODBC Driver</returns>
        public static string[] GetODBCDrivers()
        {
            bool fResult;
            string[] drivers = null;
            Char[] buf = new Char[65535];
            UInt16 cbBufOut;

            // The buffer holds driver names, each ending in a null character, with one extra null
            // at the end of the list.
            fResult = SQLGetInstalledDriversW(buf, 65535, out cbBufOut);

            if (fResult)
            {
                // If cbBufOut is 0, the length is -1 and the array constructor throws.
                Char[] driverList = new Char[cbBufOut - 1];
                Array.Copy(buf, driverList, cbBufOut - 1);

                // The final null is cut off above, but the trailing separator still leaves one
                // empty entry at the end after Split.
                drivers = new string(driverList).Split(new Char[] { '\0' });

            }

            // Null when the call fails.
            return drivers;
        }

        /// <summary>
        /// Shows the driver's connection dialog and returns the finished connection string, or the
        /// first diagnostic message if none was produced.
        /// </summary>
        public static string showDataSourceDialog(IntPtr handle, string inConnStr)
        {              
            StringBuilder outStr = new StringBuilder(MAX_BUFFER_LENGTH);
            StringBuilder sqlStateString = new StringBuilder(6);
            StringBuilder messageString = new StringBuilder(MAX_BUFFER_LENGTH);

            // This is the only valid driver complete value to use with 
            // the this Dialog method
            UInt32 driverCompletion = 1;

            // We aren't using these parms...but this method requires 
            // values to be passed in.            
            Int32 outStrLen = 0;
            Int32 messageCharCount = 0;
            Int32 stateNativeError = 0;

            IntPtr connectionHandle;
            IntPtr environmentHandle;

            string messageStr = null;       

            // Allocate an environment handle
            if (SQLAllocEnv(out environmentHandle) != -1)
            {
                // Allocate a connection handle
                if (SQLAllocConnect(environmentHandle, out connectionHandle) != -1)
                {
                    SQLDriverConnect(connectionHandle,
                                     handle, // owner window handle
                                     inConnStr,
                                     inConnStr.Length,
                                     outStr,
                                     MAX_BUFFER_LENGTH,
                                     ref outStrLen,
                                     driverCompletion);                    

                    // Did the user hit ok or cancel on the driver dialog?
                    if (outStr.ToString() == "")
                    {                            
                        SQLGetDiagRecW(2,
                                       connectionHandle,
                                       1,
                                       sqlStateString,
                                       ref stateNativeError,
                                       messageString,
                                       MAX_BUFFER_LENGTH,
                                       ref messageCharCount);
                        messageStr = messageString.ToString();
                    }
                    else
                    {
                        messageStr = outStr.ToString();                            
                    }

                    // A connection was made - clean up
                    SQLDisconnect(connectionHandle);
                    SQLFreeHandle(2, connectionHandle);                        

                    // Free the environment handle
                    SQLFreeHandle(1, environmentHandle);                    
                }
            }

            // Return message string back to the caller
            return messageStr;
        }        

        /// <summary>
        /// Reads a single key of a DSN section from odbc.ini and returns "" when it is absent.
        /// </summary>
        public static string getConnectionProperties(string dsn, string property)
        {            
            int nSize;
            
            // Find the requested property for the data source specified
            Char[] szReturn = new Char[65535];            
            nSize = SQLGetPrivateProfileStringW((dsn + "\0").ToCharArray(), (property + "\0").ToCharArray(), "\0".ToCharArray(), szReturn, 65535, "odbc.ini\0".ToCharArray());

            if (nSize != 0)
            {                    
                // The buffer is not trimmed to nSize; removing the null characters and calling
                // Trim leaves just the value.
                return new string(szReturn).Replace("\0", string.Empty).Trim();
            }

            return "";
        }        
    } // END CLASS: ODBCWrapper
} // END NAMESPACE: DrillExplorer
