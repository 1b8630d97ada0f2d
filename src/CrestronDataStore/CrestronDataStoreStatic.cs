namespace Crestron.SimplSharp.CrestronDataStore
{
    using Crestron.CedbDataStoreInterface;
    using Crestron.SimplSharp;
    using Crestron.Infrastructure;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Runtime.InteropServices;
    using System.Text;
    using NativeInterop;
    using Microsoft.Win32;
    using CDS_ERROR = CrestronDataStore.CDS_ERROR;
    using CDS_TYPE = CrestronDataStore.CDS_TYPE;
    using CDS_ACTION = CrestronDataStore.CDS_ACTION;
    using CSDAFLAGS = CrestronDataStore.CSDAFLAGS;
    using recInfo = CrestronDataStore.recInfo;

    /// <summary>
    /// Interface for access to SIMPLPlus CrestronDataStore functions.  The purpose of this DataBase
    /// is to expose a simple interface to SimplPlus programmer that permits both local and global variables.
    /// </summary>
    public static class CrestronDataStoreStatic
    {
        #region Private Fields (27)

        /// <summary>
        /// The db name
        /// </summary>
        private static string loc_dbName;

        /// <summary>
        /// Gets or sets the CDSA globals access.
        /// </summary>
        /// <value>CDSA globals access</value>
        private static CSDAFLAGS globalAccess = CSDAFLAGS.OTHERREADONLY;

        /// <summary>
        /// Is the creation of the mutex the first creation on this system?  This is used
        /// to initiate the instantiation of the database.
        /// </summary>
        private static bool createdNew;

        /// <summary>
        /// The name
        /// </summary>
        private const uint idName = 0x1001001F;

        /// <summary>
        /// The data string
        /// </summary>
        private const uint idDataStr = 0x1030001F;

        /// <summary>
        /// The data BOOL
        /// </summary>
        private const uint idDataBool = 0x1030000B;

        /// <summary>
        /// The data byte
        /// </summary>
        private const uint idDataByte = 0x10300008;

        /// <summary>
        /// The data ulong
        /// </summary>
        private const uint idDataUlong = 0x1060001F;

        /// <summary>
        /// The data long
        /// </summary>
        private const uint idDataLong = 0x1050001F;

        /// <summary>
        /// The data DBL
        /// </summary>
        private const uint idDataDbl = 0x10300005;

        /// <summary>
        /// The sm lp id
        /// </summary>
        private const uint idSMLPid = 0x1010001F;

        /// <summary>
        /// The access
        /// </summary>
        private const uint idAccess = 0x10200003;

        /// <summary>
        /// The time
        /// </summary>
        private const uint idTime = 0x10400040;
        private const int ERROR_ALREADY_EXISTS = 183;
        const int MAX_NAME = 64;
        const int MAX_STRING = 1600;
        const int MAX_FRIENDLY_RECORDS = 600;
        private class CedbSimplRecord : CedbDataStoreRecord
        {
            // Property identifiers of a record
            private const uint idName = 0x1001001F;
            private const uint idDataStr = 0x1030001F;
            private const uint idDataBool = 0x1030000B;
            private const uint idDataByte = 0x10300041;
            private const uint idDataUint = 0x10300013;
            private const uint idDataInt = 0x10300003;
            private const uint idDataUlong = 0x1060001F;
            private const uint idDataLong = 0x1050001F;
            private const uint idDataDbl = 0x10300005;
            private const uint idSMLPid = 0x1010001F;
            private const uint idAccess = 0x10200003;
            private const uint idTime = 0x10400040;

            #region Constructors (2)
            /// <summary>
            /// Lookup constructor
            /// </summary>
            /// <param name="appId">current programNumber</param>
            public CedbSimplRecord(string appId)
            {
                m_record = new CedbDataStoreRecord();
                m_owner = appId;
                this.setProp(idSMLPid, m_owner);
                this.setProp(idTime, m_date);
            }

            /// <summary>
            /// result constructor
            /// </summary>
            /// <param name="record">reference to the base database record</param>
            public CedbSimplRecord(Crestron.CedbDataStoreInterface.CedbDataStoreRecord record)
            {
                m_record = record;
                this.UpdateMembers();
            }

            #endregion Constructors

            #region Public Properties (16)
            /// <summary>
            /// Record
            /// </summary>
            public CedbDataStoreRecord Record
            {
                get
                {
                    return m_record;
                }
                set
                {
                    m_record = value;
                    UpdateMembers();
                }
            }
            /// <summary>
            /// Id
            /// </summary>
            public int Id { get { return m_record.Id; } }
            /// <summary>
            /// owner
            /// </summary>
            public string owner
            {
                get { return m_owner; }

                internal set
                {
                    m_owner = value; this.setProp(idSMLPid, m_owner);
                }
            }

            /// <summary>
            /// Date last saved
            /// </summary>
            public DateTime date
            {
                get
                {
                    return m_date;
                }

                set
                {
                    m_date = value;
                    this.setProp(idTime, value);
                }
            }

            /// <summary>
            /// Access privileges
            /// </summary>
            public CSDAFLAGS access
            {
                get
                {
                    return (CSDAFLAGS)m_access;
                }

                set
                {
                    m_access = (int)value;
                    this.setProp(idAccess, (int)value);
                }
            }

            /// <summary>
            /// Value type
            /// </summary>
            public CDS_TYPE ValueType
            {
                get { return m_type; }
            }

            /// <summary>
            /// Database tag
            /// </summary>
            public string Name
            {
                get { return m_name; }
                set
                {
                    m_name = value;
                    this.setProp(idName, value);
                }
            }

            /// <summary>
            /// Value as a string
            /// </summary>
            public string StringValue
            {
                get { return m_stringVal; }
                set
                {
                    m_stringVal = value;
                    this.setProp(idDataStr, value);
                }
            }

            /// <summary>
            /// Value as bool;
            /// </summary>
            public bool BoolValue
            {
                get { return m_boolVal; }
                set
                {
                    m_boolVal = value;
                    this.setProp(idDataBool, value);
                }
            }

            /// <summary>
            /// Value as Byte
            /// </summary>
            public byte[] ByteValue
            {
                get { return m_byteVal; }
                set { m_byteVal = value; this.setProp(idDataByte, value); }
            }

            /// <summary>
            /// Value as UInt32
            /// </summary>
            public uint UintValue
            {
                get { return m_uintVal; }
                set
                {
                    this.setProp(idDataUint, value);
                }
            }

            /// <summary>
            /// Value as Int32
            /// </summary>
            public int IntValue
            {
                get { return m_intVal; }
                set
                {
                    this.setProp(idDataInt, value);
                }
            }

            /// <summary>
            /// Value as UInt64 (use only if IsFirmware128Enabled is true!)
            /// </summary>
            public ulong UlongValue
            {
                get { return m_ulongVal; }

                set { this.setProp(idDataUlong, value.ToString()); }
            }

            /// <summary>
            /// Value as Int64 (use only if IsFirmware128Enabled is true!)
            /// </summary>
            public long LongValue
            {
                get { return m_longVal; }
                set { this.setProp(idDataLong, value.ToString()); }
            }

            /// <summary>
            /// Value as double
            /// </summary>
            public double DoubleValue
            {
                get { return m_doubleVal; }
                set { this.setProp(idDataDbl, value); }
            }

            /// <summary>
            /// Status from read
            /// </summary>
            public CDS_ERROR status
            {
                get
                {
                    return m_status;
                }

                set
                {
                    m_status = value;
                }
            }

            #endregion Public Properties

            #region Private Methods (2)

            private void setProp<T>(uint idProp, T Pvalue)
            {
                Crestron.CedbDataStoreInterface.CeDbProperty prop;
                Type theType = typeof(T);
                if (m_record.Properties.Contains(idProp))
                {
                    prop = m_record.Properties[idProp];
                }
                else
                {
                    prop = new CeDbProperty(idProp);
                    m_record.Properties.Add(prop);
                }

                if (theType == typeof(string))
                {
                    prop.SetValue(Convert.ChangeType(Pvalue, theType, CultureInfo.InvariantCulture) as string);
                    return;
                }
                if (theType == typeof(Int32))
                {
                    if (Pvalue == null)
                    {
                        prop.SetValue(0);
                        return;
                    }
                    prop.SetValue((int)Convert.ChangeType(Pvalue, theType, CultureInfo.InvariantCulture));
                    return;
                }
                if (theType == typeof(UInt32))
                {
                    if (Pvalue == null)
                    {
                        prop.SetValue((uint)0);
                        return;
                    }
                    prop.SetValue((uint)Convert.ChangeType(Pvalue, theType, CultureInfo.InvariantCulture));
                    return;
                }
                if (theType == typeof(bool))
                {
                    if (Pvalue == null)
                    {
                        prop.SetValue(false);
                        return;
                    }
                    prop.SetValue((bool)Convert.ChangeType(Pvalue, theType, CultureInfo.InvariantCulture));
                    return;
                }
                if (theType == typeof(byte[]))
                {
                    prop.SetValue(Convert.ChangeType(Pvalue, theType, CultureInfo.InvariantCulture) as byte[]);
                    return;
                }
                if (theType == typeof(double))
                {
                    if (Pvalue == null)
                    {
                        prop.SetValue(0.0);
                        return;
                    }
                    prop.SetValue((double)Convert.ChangeType(Pvalue, theType, CultureInfo.InvariantCulture));
                    return;
                }
                if (theType == typeof(DateTime))
                {
                    if (Pvalue == null)
                    {
                        prop.SetValue(DateTime.MinValue);
                        return;
                    }
                    prop.SetValue((DateTime)Convert.ChangeType(Pvalue, theType, CultureInfo.InvariantCulture));
                    return;
                }
                if (theType == typeof(Int64))
                {
                    if (Pvalue == null)
                    {
                        prop.SetValue((Int64)0);
                        return;
                    }
                    prop.SetValue((Int64)Convert.ChangeType(Pvalue, theType, CultureInfo.InvariantCulture));
                    return;
                }
                if (theType == typeof(UInt64))
                {
                    if (Pvalue == null)
                    {
                        prop.SetValue((UInt64)0);
                        return;
                    }
                    prop.SetValue((UInt64)Convert.ChangeType(Pvalue, theType, CultureInfo.InvariantCulture));
                    return;
                }
            }

            /// <summary>
            /// Update all internal variables when the database record is modified.
            /// </summary>
            private void UpdateMembers()
            {
                Crestron.CedbDataStoreInterface.CeDbProperty prop;
                if (m_record.Properties.Contains(idName))
                {
                    prop = m_record.Properties[idName];
                    m_name = (string)prop.GetValue();
                }

                if (m_record.Properties.Contains(idSMLPid))
                {
                    prop = m_record.Properties[idSMLPid];
                    m_owner = (string)prop.GetValue();
                }

                if (m_record.Properties.Contains(idTime))
                {
                    prop = m_record.Properties[idTime];
                    m_date = (DateTime)prop.GetValue();
                }

                if (m_record.Properties.Contains(idAccess))
                {
                    prop = m_record.Properties[idAccess];
                    m_access = (int)prop.GetValue();
                }

                if (m_record.Properties.Contains(idDataUint))
                {
                    prop = m_record.Properties[idDataUint];
                    m_type = CDS_TYPE.UInt16;
                    m_uintVal = (uint)prop.GetValue();
                }

                if (m_record.Properties.Contains(idDataBool))
                {
                    prop = m_record.Properties[idDataBool];
                    m_type = CDS_TYPE.Bool;
                    m_boolVal = (bool)prop.GetValue();
                }

                if (m_record.Properties.Contains(idDataByte))
                {
                    prop = m_record.Properties[idDataByte];
                    m_type = CDS_TYPE.Byte;
                    m_byteVal = (byte[])prop.GetValue();
                }

                if (m_record.Properties.Contains(idDataStr))
                {
                    prop = m_record.Properties[idDataStr];
                    m_type = CDS_TYPE.String;
                    m_stringVal = (string)prop.GetValue();
                }

                if (m_record.Properties.Contains(idDataInt))
                {
                    prop = m_record.Properties[idDataInt];
                    m_type = CDS_TYPE.Int16;
                    m_intVal = (int)prop.GetValue();
                }

                if (m_record.Properties.Contains(idDataDbl))
                {
                    prop = m_record.Properties[idDataDbl];
                    m_type = CDS_TYPE.Double;
                    m_doubleVal = (double)prop.GetValue();
                }

                if (m_record.Properties.Contains(idDataUlong))
                {
                    prop = m_record.Properties[idDataUlong];
                    m_type = CDS_TYPE.UInt32;
                    m_ulongVal = Convert.ToUInt64((string)prop.GetValue());
                }

                if (m_record.Properties.Contains(idDataLong))
                {
                    prop = m_record.Properties[idDataLong];
                    m_type = CDS_TYPE.Int32;
                    m_longVal = Convert.ToInt64((string)prop.GetValue());
                }
            }

            #endregion Private Methods

            /// <summary>
            /// Database record
            /// </summary>
            private Crestron.CedbDataStoreInterface.CedbDataStoreRecord m_record;

            /// <summary>
            /// Program number
            /// </summary>
            private string m_owner;

            /// <summary>
            /// Database key
            /// </summary>
            private string m_name;

            /// <summary>
            ///  data type of the entry
            /// </summary>
            private CDS_TYPE m_type;

            /// <summary>
            /// Access control of the entry.
            /// </summary>
            private int m_access;

            /// <summary>
            /// Stored string value (as a string)
            /// </summary>
            private string m_stringVal;

            /// <summary>
            /// Stored bool value
            /// </summary>
            private bool m_boolVal;

            /// <summary>
            /// Stored byte value
            /// </summary>
            private byte[] m_byteVal;

            private uint m_uintVal;

            private int m_intVal;

            /// <summary>
            /// Store value as UInt64
            /// </summary>
            private UInt64 m_ulongVal;

            /// <summary>
            /// Store value as Int64
            /// </summary>
            private Int64 m_longVal;

            /// <summary>
            /// Store value as double
            /// </summary>
            private double m_doubleVal;

            /// <summary>
            /// When was the value last saved
            /// </summary>
            private DateTime m_date = CrestronEnvironment.GetLocalTime();

            /// <summary>
            /// The m_status
            /// </summary>
            private CDS_ERROR m_status;
        }
        #endregion Private Classes
        #region Global Interface

        #region Public Methods (5)

        /// <summary>
        /// Initializes the Crestron Data Store for.  It is essentially visible only to those elements that
        /// have created the global data store.  Compiler or DMPS setup software sets part of the
        /// configuration, but each program must also add its own variables.  Big Note: If you are upgrading
        /// from firmware earlier than 2.00 you must call InitCrestronDataStore in the InitializationChanged
        /// event handler or the DataStore API will fail.
        /// </summary>
        /// <returns>status</returns>
        public static CDS_ERROR InitCrestronDataStore()
        {
            try
            {
                m_InitCriticalSection.Enter();
                if (gateKeeper != null)
                {
                    return CDS_ERROR.CDS_SUCCESS;
                }

                minDataStoreInsertReturnIdFirmware = new Version("1.501.0034");

                if (InitialParametersClass.IsRunningOnMonoOrDotNet())
                {
                    try
                    {
                        createdNew = CreateGlobalDataStoreFlowControl();
                    }
                    catch
                    {
                        if (InitialParametersClass.IsShowExtraDevEnabled)
                        {
                            Logger.Info("Global Datastore flow control - falling back.");
                        }
                        muxHan = CoreDLL.CreateMutex(0, false, MUTEX_NAME);
                        createdNew = true;
                    }
                }
                else
                {
                    muxHan = CoreDLL.CreateMutex(0, false, MUTEX_NAME);
                    createdNew = (Marshal.GetLastWin32Error() != ERROR_ALREADY_EXISTS);
                }

                gateKeeper = new CMutex();
                appNumber = (int)InitialParametersClass.ApplicationNumber;
                friendlyName = getFriendly();
                localDict = new List<Dictionary<string, int>>();
                globalDict = new List<Dictionary<string, int>>();
                if (createdNew)
                {
                    mountdatabase();
                }

                if (workVolume == null)
                {
                    workVolume = new CedbDataStoreVolume();
                }

                if (!workVolume.IsMounted)
                {
                    workVolume.Mount(@"\Application Data\simpldb.ext", FileFlags.O_Create);
                }

                if (local_db == null)
                {
                    local_db = new CedbDataStoreStore(workVolume, "SIMPLLOCAL", 0);
                }

                CeDbRecordSet openLocalDb = local_db.Open(CeDbOpenFlags.CompareName, 0);
                if (openLocalDb != null)
                {
                    CedbDataStoreOidInfo openLocalDbOidInfo = new CedbDataStoreOidInfo(workVolume.CeGuid, local_db.Id);

                    var localCdsInfo = openLocalDbOidInfo.GetCedbDataStoreInfo();
                    loc_dbName = localCdsInfo.Name;
                    loc_NumRecords = localCdsInfo.NumRecords;
                    openLocalDb.Dispose();
                }

                if (global_db == null)
                {
                    global_db = new CedbDataStoreStore(workVolume, "SIMPLGLOBAL", 0);
                }

                CeDbRecordSet openGlobalDb = global_db.Open(CeDbOpenFlags.None, 0);
                if (openGlobalDb != null)
                {
                    openGlobalDb.Dispose();
                }

                // create all the empty dictionaries we can access with APPNUMBER
                int maxAppNumber = 10;
                if (InitialParametersClass.IsPlatformPc())
                {
                    maxAppNumber = 500;
                }

                for (int i = 0; i <= maxAppNumber; i++)
                {
                    localDict.Add(new Dictionary<string, int>());
                    globalDict.Add(new Dictionary<string, int>());
                }
            }
            catch (Exception ex)
            {
                Logger.Exception("DataStore.Exception is ", ex);
                gateKeeper = null;
                return CDS_ERROR.CDS_DATABASE_ERROR;
            }
            finally
            {
                m_InitCriticalSection.Leave();
            }
            return CDS_ERROR.CDS_SUCCESS;
        }

        private static bool CreateGlobalDataStoreFlowControl()
        {
            try
            {
                int lastError = 0;
                muxHan = CoreDLL.CreateMutexWithErrorCode(0, false, MUTEX_NAME, ref lastError);

                // we weren't first, don't do anything
                if (lastError == -5)
                {
                    return false;
                }

            }
            catch (Exception e)
            {
                Logger.Exception("CreateGlobalDataStoreFlowControl", e);
                throw;
            }

            return true;
        }

        /// <summary>
        /// this MUST be called BEFORE finalizing the program AND databases.
        /// </summary>
        internal static void Shutdown()
        {
            if (muxHan != IntPtr.Zero)
            {
                CoreDLL.CloseHandle(muxHan);
                muxHan = IntPtr.Zero;
            }
        }
        /// <summary>
        /// Write buffered changes to disk.   This is normally done on programstop and when certain API's
        /// are called.  There is no need to call Flush in SIMPL+ when programstoppedevent is present.
        /// </summary>
        /// <returns>true if successful</returns>
        public static bool Flush()
        {
            if (workVolume != null)
            {
                if (workVolume.Flush())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets or sets the CDSA globals access.
        /// </summary>
        /// <value>CDSA globals access</value>
        public static CSDAFLAGS GlobalAccess
        {
            get
            {
                return globalAccess;
            }

            set
            {
                if (value == CSDAFLAGS.OTHERREADWRITE)
                {
                    globalAccess = value;
                    return;
                }

                if (value == CSDAFLAGS.OTHERHIDDEN)
                {
                    globalAccess = value;
                    return;
                }

                globalAccess = CSDAFLAGS.OTHERREADONLY;
            }
        }

        /// <summary>
        /// Gets the name of the next global tag.
        /// </summary>
        /// <param name="name">tag name</param>
        /// <param name="info">owner, date, type, access</param>
        /// <param name="flags">Action flags</param>
        /// <returns>Status of the call</returns>
        public static CDS_ERROR GetNextGlobalTag(ref string name, out recInfo info, CDS_ACTION flags)
        {
            return GetNextTag(ref name, out info, global_db, flags);
        }

        /// <summary>
        /// Gets the name of the next local tag.
        /// </summary>
        /// <param name="name">tag name</param>
        /// <param name="info">owner, date, type, access</param>
        /// <returns>Status of the call</returns>
        public static CDS_ERROR GetNextLocalTag(ref string name, out recInfo info)
        {
            return GetNextTag(ref name, out info, local_db, CDS_ACTION.CDS_NAMEONLY);
        }

        /// <summary>
        /// Gets the name and information of the tag following the given one.
        /// </summary>
        /// <param name="name">tag name, empty to start at the beginning</param>
        /// <param name="info">owner, date, type, access</param>
        /// <param name="db">database to browse</param>
        /// <param name="flags">Action flags</param>
        /// <returns>Status of the call</returns>
        private static CDS_ERROR GetNextTag(ref string name, out recInfo info, CedbDataStoreStore db, CDS_ACTION flags)
        {
            CedbSimplRecord record = null;
            bool found = false;
            SetAppId(false);
            CDS_ERROR status = CDS_ERROR.CDS_SUCCESS;
            info.owner = "";
            info.type = CDS_TYPE.Bool;
            info.date = CrestronEnvironment.GetLocalTime();
            info.access = CSDAFLAGS.OTHERREADONLY;
            CeDbRecordSet openDB = null;

            try
            {
                openDB = OpenDbSession(db, CeDbOpenFlags.None);
                if (openDB == null)
                {
                    status = CDS_ERROR.CDS_DATABASE_NOT_FOUND;
                }
                else
                {
                    if (!openDB.MoveFirst())
                    {
                        return CDS_ERROR.CDS_RECORD_NOT_FOUND;
                    }

                    if (!string.IsNullOrEmpty(name) && (flags & CDS_ACTION.CDS_RESET) == 0)
                    {
                        // continue after the given tag
                        record = SeekTag(openDB, name);
                        if (record == null)
                        {
                            return CDS_ERROR.CDS_RECORD_NOT_FOUND;
                        }

                        if (!openDB.MoveNext())
                        {
                            if (OkForAccess(db, record))
                            {
                                info.owner = record.owner;
                                info.type = record.ValueType;
                                info.access = record.access;
                                info.date = record.date;
                            }
                            else
                            {
                                name = "";
                            }

                            if ((flags & CDS_ACTION.CDS_EXT_NAME) == CDS_ACTION.CDS_EXT_NAME)
                            {
                                name = record.Name + "\\" + record.owner;
                            }
                            return CDS_ERROR.CDS_END_OF_TABLE;
                        }
                    }

                    do
                    {
                        record = new CedbSimplRecord(openDB.Read());
                        if (OkForAccess(db, record))
                        {
                            info.owner = record.owner;
                            info.type = record.ValueType;
                            info.access = record.access;
                            info.date = record.date;
                            if ((flags & CDS_ACTION.CDS_EXT_NAME) == CDS_ACTION.CDS_EXT_NAME)
                            {
                                name = record.Name + "\\" + record.owner;
                            }
                            else
                            {
                                name = record.Name;
                            }
                            found = true;
                        }
                        else
                        {
                            found = false;
                        }

                        if (!openDB.MoveNext())
                        {
                            status = CDS_ERROR.CDS_END_OF_TABLE;
                            if (found)
                            {
                                break;
                            }

                            name = "";
                            info.owner = "";
                            info.type = CDS_TYPE.Bool;
                            info.date = CrestronEnvironment.GetLocalTime();
                            info.access = CSDAFLAGS.OTHERREADONLY;
                            break;
                        }
                    } while (!found);
                }
            }
            catch (Exception ex)
            {
                Logger.Info("DataStore. ERROR (" + ex.Message + ")");
                status = CDS_ERROR.CDS_DATABASE_ERROR;
            }
            finally
            {
                if (openDB != null)
                {
                    openDB.Dispose();
                }
                ReleaseAppId();
            }
            return status;
        }

        /// <summary>
        /// Checks whether the current program may see the record.
        /// </summary>
        /// <param name="db">database the record belongs to</param>
        /// <param name="rec">the record</param>
        /// <returns>true if the record is visible</returns>
        private static bool OkForAccess(CedbDataStoreStore db, CedbSimplRecord rec)
        {
            bool ok = false;
            if (db == global_db)
            {
                if (rec.owner == friendlyName || rec.access != CSDAFLAGS.OTHERHIDDEN)
                {
                    ok = true;
                }
            }
            else
            {
                ok = true;
            }
            return ok;
        }

        /// <summary>
        /// Pulls a boolean value from the global database.  If the system does not find the object
        /// in the dictionary it goes to the data base and attempts to retrieve it from there.
        /// </summary>
        /// <param name="tag">key word that is used to find things in the database</param>
        /// <param name="value">Boolean value returned</param>
        /// <returns>zero (CDS_SUCCESS) on success.</returns>
        public static CDS_ERROR GetGlobalBoolValue(string tag, out bool value)  // A
        {
            SetAppId(true);
            CDS_ERROR status = GetValue(tag, out value, globalDict[appNumber]);
            ReleaseAppId();
            return status;
        }

        /// <summary>
        /// Pulls a byte value from the global database.  If the system does not find the object in
        /// the dictionary it goes to the data base and attempts to retrieve it from there.
        /// </summary>
        /// <param name="tag">key word that is used to find things in the database</param>
        /// <param name="value">value returned</param>
        /// <returns>zero (CDS_SUCCESS) on success.</returns>
        public static CDS_ERROR GetGlobalByteValue(string tag, out byte[] value)  // B
        {
            SetAppId(true);
            CDS_ERROR status = GetValue(tag, out value, globalDict[appNumber]);
            ReleaseAppId();
            return status;
        }

        /// <summary>
        /// Pulls a uint16 from the global database.  If the system does not find the object in
        /// the dictionary it goes to the data base and attempts to retrieve it from there.
        /// </summary>
        /// <param name="tag">key word that is used to find things in the database</param>
        /// <param name="value">value returned</param>
        /// <returns>zero (CDS_SUCCESS) on success.</returns>
        public static CDS_ERROR GetGlobalUintValue(string tag, out uint value) 
        {
            SetAppId(true);
            CDS_ERROR status = GetValue(tag, out value, globalDict[appNumber]);
            ReleaseAppId();
            return status;
        }

        /// <summary>
        /// Pulls a int16 from the global database.  If the system does not find the object in
        /// the dictionary it goes to the data base and attempts to retrieve it from there.
        /// </summary>
        /// <param name="tag">key word that is used to find things in the database</param>
        /// <param name="value">value returned</param>
        /// <returns>zero (CDS_SUCCESS) on success.</returns>
        public static CDS_ERROR GetGlobalIntValue(string tag, out int value) 
        {
            SetAppId(true);
            CDS_ERROR status = GetValue(tag, out value, globalDict[appNumber]);
            ReleaseAppId();
            return status;
        }

        /// <summary>
        /// Pulls a long from the global database.  If the system does not find the object in
        /// the dictionary it goes to the data base and attempts to retrieve it from there.
        /// </summary>
        /// <param name="tag">key word that is used to find things in the database</param>
        /// <param name="value">value returned</param>
        /// <returns>zero (CDS_SUCCESS) on success.</returns>
        public static CDS_ERROR GetGlobalLongValue(string tag, out long value)  // l
        {
            SetAppId(true);
            CDS_ERROR status = GetValue(tag, out value, globalDict[appNumber]);
            ReleaseAppId();
            return status;
        }

        /// <summary>
        /// Pulls a ulong from the global database.  If the system does not find the object in
        /// the dictionary it goes to the data base and attempts to retrieve it from there.
        /// </summary>
        /// <param name="tag">key word that is used to find things in the database</param>
        /// <param name="value">value returned</param>
        /// <returns>zero (CDS_SUCCESS) on success.</returns>
        public static CDS_ERROR GetGlobalULongValue(string tag, out ulong value)  // L 
        {
            SetAppId(true);
            CDS_ERROR status = GetValue(tag, out value, globalDict[appNumber]);
            ReleaseAppId();
            return status;
        }

        /// <summary>
        /// Pulls a double value from the global database.  If the system does not find the
        /// object in the dictionary it goes to the data base and attempts to retrieve it
        /// from there.
        /// </summary>
        /// <param name="tag">key word that is used to find things in the database</param>
        /// <param name="value">value returned</param>
        /// <returns>zero (CDS_SUCCESS) on success.</returns>
        public static CDS_ERROR GetGlobalDoubleValue(string tag, out double value)  // F
        {
            SetAppId(true);
            CDS_ERROR status = GetValue(tag, out value, globalDict[appNumber]);
            ReleaseAppId();
            return status;
        }

        /// <summary>
        /// Pulls a string value from the global database.  If the system does not find the
        /// object in the dictionary it goes to the data base and attempts to retrieve it
        /// from there.
        /// </summary>
        /// <param name="tag">key word that is used to find things in the database</param>
        /// <param name="value">value returned</param>
        /// <returns>zero (CDS_SUCCESS) on success.</returns>
        public static CDS_ERROR GetGlobalStringValue(string tag, out string value)  // S
        {
            SetAppId(true);
            CDS_ERROR status = GetValue(tag, out value, globalDict[appNumber]);
            ReleaseAppId();
            return status;
        }

        /// <summary>
        /// Pulls a boolean value from the local database.  If the system does not find the object
        /// in the dictionary it goes to the data base and attempts to retrieve it from there.
        /// </summary>
        /// <param name="tag">key word that is used to find things in the database</param>
        /// <param name="value">Boolean value returned</param>
        /// <returns>zero (CDS_SUCCESS) on success.</returns>
        public static CDS_ERROR GetLocalBoolValue(string tag, out bool value)  // A
        {
            SetAppId(false);
            CDS_ERROR status = GetValue(tag, out value, localDict[appNumber]);
            ReleaseAppId();
            return status;
        }

        /// <summary>
        /// Pulls a byte value from the local database.  If the system does not find the object
        /// in the dictionary it goes to the data base and attempts to retrieve it from there.
        /// </summary>
        /// <param name="tag">key word that is used to find things in the database</param>
        /// <param name="value">value returned</param>
        /// <returns>zero (CDS_SUCCESS) on success.</returns>
        public static CDS_ERROR GetLocalByteValue(string tag, out byte[] value)  // B
        {
            SetAppId(false);
            CDS_ERROR status = GetValue(tag, out value, localDict[appNumber]);
            ReleaseAppId();
            return status;
        }

        /// <summary>
        /// Pulls a uint16 value from the local database.  If the system does not find the
        /// object in the dictionary it goes to the data base and attempts to retrieve it
        /// from there.
        /// </summary>
        /// <param name="tag">key word that is used to find things in the database</param>
        /// <param name="value">value returned</param>
        /// <returns>zero (CDS_SUCCESS) on success.</returns>
        public static CDS_ERROR GetLocalUintValue(string tag, out uint value)  // i 
        {
            SetAppId(false);
            CDS_ERROR status = GetValue(tag, out value, localDict[appNumber]);
            ReleaseAppId();
            return status;
        }

        /// <summary>
        /// Pulls a int16 value from the local database.  If the system does not find the
        /// object in the dictionary it goes to the data base and attempts to retrieve it
        /// from there.
        /// </summary>
        /// <param name="tag">key word that is used to find things in the database</param>
        /// <param name="value">value returned</param>
        /// <returns>zero (CDS_SUCCESS) on success.</returns>
        public static CDS_ERROR GetLocalIntValue(string tag, out int value)  // I  
        {
            SetAppId(false);
            CDS_ERROR status = GetValue(tag, out value, localDict[appNumber]);
            ReleaseAppId();
            return status;
        }

        /// <summary>
        /// Pulls a long value from the local database.  If the system does not find the
        /// object in the dictionary it goes to the data base and attempts to retrieve it from there.
        /// </summary>
        /// <param name="tag">key word that is used to find things in the database</param>
        /// <param name="value">value returned</param>
        /// <returns>zero (CDS_SUCCESS) on success.</returns>
        public static CDS_ERROR GetLocalLongValue(string tag, out long value)  // l
        {
            SetAppId(false);
            CDS_ERROR status = GetValue(tag, out value, localDict[appNumber]);
            ReleaseAppId();
            return status;
        }

        /// <summary>
        /// Pulls a ulong value from the local database.  If the system does not find the
        /// object in the dictionary it goes to the data base and attempts to retrieve it
        /// from there.
        /// </summary>
        /// <param name="tag">key word that is used to find things in the database</param>
        /// <param name="value">value returned</param>
        /// <returns>zero (CDS_SUCCESS) on success.</returns>
        public static CDS_ERROR GetLocalULongValue(string tag, out ulong value)  // L 
        {
            SetAppId(false);
            CDS_ERROR status = GetValue(tag, out value, localDict[appNumber]);
            ReleaseAppId();
            return status;
        }

        /// <summary>
        /// Pulls a double value from the local database.  If the system does not find the
        /// object in the dictionary it goes to the data base and attempts to retrieve
        /// from there.
        /// </summary>
        /// <param name="tag">key word that is used to find things in the database</param>
        /// <param name="value">value returned</param>
        /// <returns>zero (CDS_SUCCESS) on success.</returns>
        public static CDS_ERROR GetLocalDoubleValue(string tag, out double value)  // F
        {
            SetAppId(false);
            CDS_ERROR status = GetValue(tag, out value, localDict[appNumber]);
            ReleaseAppId();
            return status;
        }

        /// <summary>
        /// Pulls a string value from the local database.  If the system does not find the
        /// object in the dictionary it goes to the data base and attempts to retrieve it
        /// from there.
        /// </summary>
        /// <param name="tag">key word that is used to find things in the database</param>
        /// <param name="value">value returned</param>
        /// <returns>zero (CDS_SUCCESS) on success.</returns>
        public static CDS_ERROR GetLocalStringValue(string tag, out string value)  // S
        {
            SetAppId(false);
            CDS_ERROR status = GetValue(tag, out value, localDict[appNumber]);
            ReleaseAppId();
            return status;
        }

        /// <summary>
        /// Modifies the boolean global value associated with the "tag".  Checks Dictionary
        /// to see if the "Key" already exists.  If it does it modifies the associated field
        /// in the database.  If not, it creates a new entry in the database
        /// and modifies the value.
        /// </summary>
        /// <param name="tag">key word that is used to find things in the database</param>
        /// <param name="value">value</param>
        /// <returns>zero (CDS_SUCCESS) on success.</returns>
        public static CDS_ERROR SetGlobalBoolValue(string tag, bool value)  // A 
        {
            SetAppId(true);
            CDS_ERROR status = SetValue(tag, value, globalDict[appNumber]);
            ReleaseAppId();
            return status;
        }

        /// <summary>
        /// Modifies the byte global value associated with the "tag".  Checks Dictionary
        /// to see if the "Key" already exists.  If it does it modifies the associated
        /// field in the database.  If not, it creates a new entry in the database and
        /// modifies the value.
        /// </summary>
        /// <param name="tag">key word that is used to find things in the database</param>
        /// <param name="value">value</param>
        /// <returns>zero (CDS_SUCCESS) on success.</returns>
        public static CDS_ERROR SetGlobalByteValue(string tag, byte[] value)  // B
        {
            SetAppId(true);
            CDS_ERROR status = SetValue(tag, value, globalDict[appNumber]);
            ReleaseAppId();
            return status;
        }

        /// <summary>
        /// Modifies the uint16 global value associated with the "tag".  Checks Dictionary
        /// to see if the "Key" already exists.  If it does it modifies the associated
        /// field in the database.  If not, it creates a new entry in the database and
        /// modifies the value.
        /// </summary>
        /// <param name="tag">key word that is used to find things in the database</param>
        /// <param name="value">value</param>
        /// <returns>zero (CDS_SUCCESS) on success.</returns>
        public static CDS_ERROR SetGlobalUintValue(string tag, uint value) 
        {
            SetAppId(true);
            CDS_ERROR status = SetValue(tag, value, globalDict[appNumber]);
            ReleaseAppId();
            return status;
        }

        /// <summary>
        /// Modifies the int16 global value associated with the "tag".  Checks Dictionary
        /// to see if the "Key" already exists.  If it does it modifies the associated
        /// field in the database.  If not, it creates a new entry in the database and
        /// modifies the value.
        /// </summary>
        /// <param name="tag">key word that is used to find things in the database</param>
        /// <param name="value">value</param>
        /// <returns>zero (CDS_SUCCESS) on success.</returns>
        public static CDS_ERROR SetGlobalIntValue(string tag, int value)  // I
        {
            SetAppId(true);
            CDS_ERROR status = SetValue(tag, value, globalDict[appNumber]);
            ReleaseAppId();
            return status;
        }

        /// <summary>
        /// Modifies the long global value associated with the "tag".  Checks Dictionary
        /// to see if the "Key" already exists.  If it does it modifies the associated
        /// field in the database.  If not, it creates a new entry in the database and
        /// modifies the value.
        /// </summary>
        /// <param name="tag">key word that is used to find things in the database</param>
        /// <param name="value">value</param>
        /// <returns>zero (CDS_SUCCESS) on success.</returns>
        public static CDS_ERROR SetGlobalLongValue(string tag, long value)  // l
        {
            SetAppId(true);
            CDS_ERROR status = SetValue(tag, value, globalDict[appNumber]);
            ReleaseAppId();
            return status;
        }

        /// <summary>
        /// Modifies the ulong global value associated with the "tag".  Checks Dictionary
        /// to see if the "Key" already exists.  If it does it modifies the associated
        /// field in the database.  If not, it creates a new entry in the database and
        /// modifies the value.
        /// </summary>
        /// <param name="tag">key word that is used to find things in the database</param>
        /// <param name="value">value</param>
        /// <returns>zero (CDS_SUCCESS) on success.</returns>
        public static CDS_ERROR SetGlobalLongValue(string tag, ulong value)  // L
        {
            SetAppId(true);
            CDS_ERROR status = SetValue(tag, value, globalDict[appNumber]);
            ReleaseAppId();
            return status;
        }

        /// <summary>
        /// Modifies the double global value associated with the "tag".  Checks Dictionary
        /// to see if the "Key" already exists.  If it does it modifies the associated
        /// field in the database.  If not, it creates a new entry in the database and
        /// modifies the value.
        /// </summary>
        /// <param name="tag">key word that is used to find things in the database</param>
        /// <param name="value">value</param>
        /// <returns>zero (CDS_SUCCESS) on success.</returns>
        public static CDS_ERROR SetGlobalDoubleValue(string tag, double value)  // F
        {
            SetAppId(true);
            CDS_ERROR status = SetValue(tag, value, globalDict[appNumber]);
            ReleaseAppId();
            return status;
        }

        /// <summary>
        /// Modifies the string global value associated with the "tag".  Checks Dictionary
        /// to see if the "Key" already exists.  If it does it modifies the associated
        /// field in the database.  If not, it creates a new entry in the database and
        /// modifies the value.
        /// </summary>
        /// <param name="tag">key word that is used to find things in the database</param>
        /// <param name="value">value</param>
        /// <returns>zero (CDS_SUCCESS) on success.</returns>
        public static CDS_ERROR SetGlobalStringValue(string tag, string value)  // S
        {
            SetAppId(true);
            CDS_ERROR status = SetValue(tag, value, globalDict[appNumber]);
            ReleaseAppId();
            return status;
        }

        /// <summary>
        /// Modifies the boolean local value associated with the "tag".  Checks Dictionary
        /// to see if the "Key" already exists.  If it does it modifies the associated
        /// field in the database.  If not, it creates a new entry in the database and
        /// modifies the value.
        /// </summary>
        /// <param name="tag">key word that is used to find things in the database</param>
        /// <param name="value">value</param>
        /// <returns>zero (CDS_SUCCESS) on success.</returns>
        public static CDS_ERROR SetLocalBoolValue(string tag, bool value)  // A
        {
            SetAppId(false);
            CDS_ERROR status = SetValue(tag, value, localDict[appNumber]);
            ReleaseAppId();
            return status;
        }

        /// <summary>
        /// Modifies the byte local value associated with the "tag".  Checks Dictionary
        /// to see if the "Key" already exists.  If it does it modifies the associated
        /// field in the database.  If not, it creates a new entry in the database and
        /// modifies the value.
        /// </summary>
        /// <param name="tag">key word that is used to find things in the database</param>
        /// <param name="value">value</param>
        /// <returns>zero (CDS_SUCCESS) on success.</returns>
        public static CDS_ERROR SetLocalByteValue(string tag, byte[] value)  // B
        {
            SetAppId(false);
            CDS_ERROR status = SetValue(tag, value, localDict[appNumber]);
            ReleaseAppId();
            return status;
        }

        /// <summary>
        /// Modifies the uint16 local value associated with the "tag".  Checks Dictionary
        /// to see if the "Key" already exists.  If it does it modifies the associated
        /// field in the database.  If not, it creates a new entry in the database and
        /// modifies the value.
        /// </summary>
        /// <param name="tag">key word that is used to find things in the database</param>
        /// <param name="value">value</param>
        /// <returns>zero (CDS_SUCCESS) on success.</returns>
        public static CDS_ERROR SetLocalUintValue(string tag, uint value)  // i
        {
            SetAppId(false);
            CDS_ERROR status = SetValue(tag, value, localDict[appNumber]);
            ReleaseAppId();
            return status;
        }

        /// <summary>
        /// Modifies the int16 local value associated with the "tag".  Checks Dictionary
        /// to see if the "Key" already exists.  If it does it modifies the associated
        /// field in the database.  If not, it creates a new entry in the database and
        /// modifies the value.
        /// </summary>
        /// <param name="tag">key word that is used to find things in the database</param>
        /// <param name="value">value</param>
        /// <returns>zero (CDS_SUCCESS) on success.</returns>
        public static CDS_ERROR SetLocalIntValue(string tag, int value)  // I
        {
            SetAppId(false);
            CDS_ERROR status = SetValue(tag, value, localDict[appNumber]);
            ReleaseAppId();
            return status;
        }

        /// <summary>
        /// Modifies the long local value associated with the "tag".  Checks Dictionary
        /// to see if the "Key" already exists.  If it does it modifies the associated
        /// field in the database.  If not, it creates a new entry in the database and
        /// modifies the value.
        /// </summary>
        /// <param name="tag">key word that is used to find things in the database</param>
        /// <param name="value">value</param>
        /// <returns>zero (CDS_SUCCESS) on success.</returns>
        public static CDS_ERROR SetLocalLongValue(string tag, long value)  // l
        {
            SetAppId(false);
            CDS_ERROR status = SetValue(tag, value, localDict[appNumber]);
            ReleaseAppId();
            return status;
        }

        /// <summary>
        /// Modifies the ulong local value associated with the "tag".  Checks Dictionary
        /// to see if the "Key" already exists.  If it does it modifies the associated
        /// field in the database.  If not, it creates a new entry in the database and
        /// modifies the value.
        /// </summary>
        /// <param name="tag">key word that is used to find things in the database</param>
        /// <param name="value">value</param>
        /// <returns>zero (CDS_SUCCESS) on success.</returns>
        public static CDS_ERROR SetLocalULongValue(string tag, ulong value)  // L
        {
            SetAppId(false);
            CDS_ERROR status = SetValue(tag, value, localDict[appNumber]);
            ReleaseAppId();
            return status;
        }

        /// <summary>
        /// Modifies the double local value associated with the "tag".  Checks Dictionary
        /// to see if the "Key" already exists.  If it does it modifies the associated
        /// field in the database.  If not, it creates a new entry in the database and
        /// modifies the value.
        /// </summary>
        /// <param name="tag">key word that is used to find things in the database</param>
        /// <param name="value">value</param>
        /// <returns>zero (CDS_SUCCESS) on success.</returns>
        public static CDS_ERROR SetLocalDoubleValue(string tag, double value)  // F
        {
            SetAppId(false);
            CDS_ERROR status = SetValue(tag, value, localDict[appNumber]);
            ReleaseAppId();
            return status;
        }

        /// <summary>
        /// Modifies the string local value associated with the "tag".  Checks Dictionary
        /// to see if the "Key" already exists.  If it does it modifies the associated
        /// field in the database.  If not, it creates a new entry in the database and
        /// modifies the value.
        /// </summary>
        /// <param name="tag">key word that is used to find things in the database</param>
        /// <param name="value">value</param>
        /// <returns>zero (CDS_SUCCESS) on success.</returns>
        public static CDS_ERROR SetLocalStringValue(string tag, string value)  // S
        {
            SetAppId(false);
            CDS_ERROR status = SetValue(tag, value, localDict[appNumber]);
            ReleaseAppId();
            return status;
        }

        #endregion Public Methods

        #region Private Methods (16)

        /// <summary>
        /// Gets the value from the object associated with the tag.
        /// </summary>
        /// <typeparam name="T">Generic type</typeparam>
        /// <param name="tag">The tag</param>
        /// <param name="value">The value.</param>
        /// <param name="dict">The dict.</param>
        /// <returns>status</returns>
        private static CDS_ERROR GetValue<T>(string tag, out T value, Dictionary<string, int> dict)
        {
            CeDbRecordSet openDB = null;
            value = default(T);
            CedbSimplRecord record = null;

            if (string.IsNullOrEmpty(tag))
            {
                return CDS_ERROR.CDS_RECORD_NOT_FOUND;
            }

            try
            {
                if (dict == localDict[appNumber])
                {
                    openDB = OpenDbSession(local_db, CeDbOpenFlags.None);
                }
                else
                {
                    openDB = OpenDbSession(global_db, CeDbOpenFlags.None);
                }

                if (openDB == null)
                {
                    return CDS_ERROR.CDS_DATABASE_NOT_FOUND;
                }

                if ((record = openRecord(openDB, tag, dict)) == null)
                {
                    return CDS_ERROR.CDS_RECORD_NOT_FOUND;
                }

                if (dict == globalDict[appNumber])
                {
                    if (!globalDict[appNumber].ContainsKey(record.Name + "\\" + record.owner))
                    {
                        globalDict[appNumber].Add(record.Name + "\\" + record.owner, record.Id);
                    }

                    if (record.owner == friendlyName || record.access != CSDAFLAGS.OTHERHIDDEN)
                    {
                        // readonly is NOTHIDDEN
                    }
                    else
                    {
                        return CDS_ERROR.CDS_ACCESS_DENIED;
                    }
                }

                Type convertType = typeof(T);
                if (convertType == typeof(string))
                {
                    value = (T)Convert.ChangeType(record.StringValue, convertType, CultureInfo.InvariantCulture);
                }
                else if (convertType == typeof(int))
                {
                    value = (T)Convert.ChangeType(record.IntValue, convertType, CultureInfo.InvariantCulture);
                }
                else if (convertType == typeof(UInt32))
                {
                    value = (T)Convert.ChangeType(record.UintValue, convertType, CultureInfo.InvariantCulture);

                }
                else if (convertType == typeof(bool))
                {
                    value = (T)Convert.ChangeType(record.BoolValue, convertType, CultureInfo.InvariantCulture);
                }
                else if (convertType == typeof(byte[]))
                {
                    value = (T)Convert.ChangeType(record.ByteValue, convertType, CultureInfo.InvariantCulture);
                }
                else if (convertType == typeof(double))
                {
                    value = (T)Convert.ChangeType(record.DoubleValue, convertType, CultureInfo.InvariantCulture);
                }
                else if (convertType == typeof(Int64))
                {
                    value = (T)Convert.ChangeType(record.LongValue, convertType, CultureInfo.InvariantCulture);
                }
                else if (convertType == typeof(UInt64))
                {
                    value = (T)Convert.ChangeType(record.UlongValue, convertType, CultureInfo.InvariantCulture);
                }
                return CDS_ERROR.CDS_SUCCESS;
            }
            catch (Exception ex)
            {
                Logger.Error("CrestronDataStore: (" + ex.Message + ")");
                return CDS_ERROR.CDS_DATABASE_ERROR;
            }
            finally
            {
                if (openDB != null)
                {
                    openDB.Dispose();
                }
            }
        }
        /// <summary>
        /// Sets the value of the object in the database.
        /// </summary>
        /// <typeparam name="T">Generic type</typeparam>
        /// <param name="tag">The tag</param>
        /// <param name="value">The value.</param>
        /// <param name="dict">The dict.</param>
        /// <returns>status</returns>
        private static CDS_ERROR SetValue<T>(string tag, T value, Dictionary<string, int> dict)
        {
            CeDbRecordSet openDB = null;
            CedbSimplRecord record = null;

            if (string.IsNullOrEmpty(tag))
            {
                return CDS_ERROR.CDS_RECORD_NOT_FOUND;
            }

            if (value == null)
            {
                return CDS_ERROR.CDS_WRONG_DATA_TYPE;
            }
            string[] elements = tag.Split('\\');
            string name = elements[0];

            //Check that tag has no more than 64 characters for the name
            if (tag.Length > MAX_NAME)
            {
                return CDS_ERROR.CDS_NAME_TOO_BIG;
            }

            try
            {
                if (dict == localDict[appNumber])
                {
                    openDB = OpenDbSession(local_db, CeDbOpenFlags.None);
                }
                else
                {
                    openDB = OpenDbSession(global_db, CeDbOpenFlags.None);
                }
                if (openDB == null)
                {
                    return CDS_ERROR.CDS_DATABASE_NOT_FOUND;
                }

                if ((record = openRecord(openDB, tag, dict)) == null)
                {
                    // it is a new variable and we must add the owner and date
                    // to the record that is saved into the database
                    // save the name and the value.
                    record = new CedbSimplRecord(friendlyName);
                    record.Name = name;
                    Type theType = typeof(T);
                    if (theType == typeof(string))
                    {
                        string stringValue = (string)Convert.ChangeType(value, theType, CultureInfo.InvariantCulture);

                        //Check that value has no more than 1600 characters for the value        
                        if (stringValue.Length > MAX_STRING)
                        {
                            openDB.Close();
                            return CDS_ERROR.CDS_STRING_TOO_BIG;
                        }
                        record.StringValue = stringValue;
                    }
                    else if (theType == typeof(int))
                    {
                        record.IntValue = (int)Convert.ChangeType(value, theType, CultureInfo.InvariantCulture);
                    }
                    else if (theType == typeof(UInt32))
                    {
                        record.UintValue = (uint)Convert.ChangeType(value, theType, CultureInfo.InvariantCulture);
                    }
                    else if (theType == typeof(bool))
                    {
                        record.BoolValue = (bool)Convert.ChangeType(value, theType, CultureInfo.InvariantCulture);
                    }
                    else if (theType == typeof(byte[]))
                    {
                        record.ByteValue = (byte[])Convert.ChangeType(value, theType, CultureInfo.InvariantCulture);
                    }
                    else if (theType == typeof(double))
                    {
                        record.DoubleValue = (double)Convert.ChangeType(value, theType, CultureInfo.InvariantCulture);
                    }
                    else if (theType == typeof(Int64))
                    {
                        record.LongValue = (Int64)Convert.ChangeType(value, theType, CultureInfo.InvariantCulture);
                    }
                    else if (theType == typeof(UInt64))
                    {
                        record.UlongValue = (UInt64)Convert.ChangeType(value, theType, CultureInfo.InvariantCulture);
                    }
                    record.date = CrestronEnvironment.GetLocalTime();
                    if (dict == localDict[appNumber])
                    {
                        record.access = CSDAFLAGS.OWNERREADWRITE;
                    }
                    else
                    {
                        record.access = globalAccess;
                    }
                    int insertedId;
                    if (InitialParametersClass.m_FirmwareVersionAsVersion >= minDataStoreInsertReturnIdFirmware)
                    {
                        insertedId = InsertAndReturnId(openDB, record.Record);
                    }
                    else
                    {
                        // Older firmware cannot return the id on insert, so insert and read the record back
                        openDB.MoveFirst();
                        openDB.Insert(record.Record);
                        openDB.MoveFirst();
                        var readBackRecord = new CedbSimplRecord(openDB.Read());
                        while (readBackRecord.Name != record.Name || readBackRecord.owner != record.owner)
                        {
                            openDB.MoveNext();
                            readBackRecord = new CedbSimplRecord(openDB.Read());
                        }
                        insertedId = readBackRecord.Id;

                    }
                    if (dict.ContainsValue(insertedId))
                    {
                        return CDS_ERROR.CDS_DATABASE_ERROR;
                    }

                    if (dict == localDict[appNumber])
                    {
                        dict.Add(record.Name, insertedId);
                    }
                    else
                    {
                        dict[record.Name + "\\" + record.owner] = insertedId;
                    }
                    return CDS_ERROR.CDS_SUCCESS;
                }

                // we have the record. But is it ours to write
                if (record.owner == friendlyName || record.access == CSDAFLAGS.OTHERREADWRITE)
                {
                    record.owner = friendlyName;
                    Type theType = typeof(T);
                    if (theType == typeof(string))
                    {
                        string stringValue = (string)Convert.ChangeType(value, theType, CultureInfo.InvariantCulture);
                        //Check that value has no more than 1600 characters for the value        
                        if (stringValue.Length > MAX_STRING)
                        {
                            openDB.Close();
                            return CDS_ERROR.CDS_STRING_TOO_BIG;
                        }
                        record.StringValue = stringValue;
                    }
                    else if (theType == typeof(int))
                    {
                        record.IntValue = (int)Convert.ChangeType(value, theType, CultureInfo.InvariantCulture);
                    }
                    else if (theType == typeof(UInt32))
                    {
                        record.UintValue = (uint)Convert.ChangeType(value, theType, CultureInfo.InvariantCulture);
                    }
                    else if (theType == typeof(bool))
                    {
                        record.BoolValue = (bool)Convert.ChangeType(value, theType, CultureInfo.InvariantCulture);
                    }
                    else if (theType == typeof(byte[]))
                    {
                        record.ByteValue = (byte[])Convert.ChangeType(value, theType, CultureInfo.InvariantCulture);
                    }
                    else if (theType == typeof(double))
                    {
                        record.DoubleValue = (double)Convert.ChangeType(value, theType, CultureInfo.InvariantCulture);
                    }
                    else if (theType == typeof(Int64))
                    {
                        record.LongValue = (Int64)Convert.ChangeType(value, theType, CultureInfo.InvariantCulture);
                    }
                    else if (theType == typeof(UInt64))
                    {
                        record.UlongValue = (UInt64)Convert.ChangeType(value, theType, CultureInfo.InvariantCulture);
                    }
                    record.date = CrestronEnvironment.GetLocalTime();
                    if (dict == localDict[appNumber])
                    {
                        record.access = CSDAFLAGS.OWNERREADWRITE;
                    }
                    else
                    {
                        record.access = globalAccess;
                    }
                    openDB.Update(record.Record);
                    return CDS_ERROR.CDS_SUCCESS;
                }
                return CDS_ERROR.CDS_ACCESS_DENIED;
            }
            catch (Exception ex)
            {
                var errorString = string.Format(
                    "CrestronDataStore: {0}\r\n{1}",
                    ex.Message,
                    ex.InnerException != null ? ex.InnerException.Message : "");
                Logger.Error(errorString);
                return CDS_ERROR.CDS_DATABASE_ERROR;
            }
            finally
            {
                if (openDB != null)
                {
                    //unlock system
                    openDB.Dispose();
                }
            }
        }

        private static int InsertAndReturnId(CeDbRecordSet session, CedbDataStoreRecord record)
        {
            return session.InsertAndReturnId(record);
        }

        /// <summary>
        /// Clears the local.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <returns>status</returns>
        public static CDS_ERROR clearLocal(string tag)
        {
            SetAppId(false);
            CDS_ERROR status = deleteRecord(tag, localDict[appNumber]);
            ReleaseAppId();
            return status;
        }

        /// <summary>
        /// Clears the global.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <returns>status</returns>
        public static CDS_ERROR clearGlobal(string tag)
        {
            SetAppId(true);
            CDS_ERROR status = deleteRecord(tag, globalDict[appNumber]);
            ReleaseAppId();
            return status;
        }

        /// <summary>
        /// Deletes the record.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <param name="dict">The dict.</param>
        /// <returns>status</returns>
        private static CDS_ERROR deleteRecord(string tag, Dictionary<string, int> dict)
        {
            CedbSimplRecord record = null;
            CeDbRecordSet openDB = null;
            CDS_ERROR status = CDS_ERROR.CDS_SUCCESS;
            int count = 0, id = 0, my_id = 0;

            try
            {
                string[] elements = tag.Split('\\');
                int nbOfElements = elements.Length;
                if (nbOfElements >= 2)
                {
                    string owner = elements[1];
                    if (owner != friendlyName)
                    {
                        return CDS_ERROR.CDS_ACCESS_DENIED;
                    }
                }

                if (dict == localDict[appNumber])
                {
                    openDB = OpenDbSession(local_db, CeDbOpenFlags.None);
                }
                else
                {
                    openDB = OpenDbSession(global_db, CeDbOpenFlags.None);
                }
                if (openDB == null)
                {
                    return CDS_ERROR.CDS_DATABASE_NOT_FOUND;
                }

                if (tag == "") // erase everything
                {
                    openDB.MoveFirst();
                    do
                    {
                        record = new CedbSimplRecord(openDB.Read());
                        if (record.Id == 0 || record.Id == my_id)
                        {
                            status = CDS_ERROR.CDS_SUCCESS;
                            ErrorLog.Notice("CrestronDataStore: Deleted " + count.ToString() + " records\r\n");
                            break;
                        }
                        if (record.owner == friendlyName)
                        {
                            openDB.Delete(record.Id);
                            count++;
                            status = CDS_ERROR.CDS_SUCCESS;
                            if (dict.ContainsKey(record.Name))
                            {
                                dict.Remove(record.Name);
                            }
                        }
                        my_id = record.Id; // catch loop deadlock
                        openDB.MoveNext();
                    } while (record.Id != 0);
                }
                else
                {
                    id = LookupTag(dict, tag);

                    if (id != 0) // Does the name already exist?
                    {
                        openDB.MoveTo(id);
                    }
                    else
                    {
                        if ((record = SeekTag(openDB, elements[0] + "\\" + friendlyName)) == null)
                        {
                            openDB.Close();
                            return CDS_ERROR.CDS_RECORD_NOT_FOUND;
                        }
                    }

                    record = new CedbSimplRecord(openDB.Read());
                    if (record.owner == friendlyName)
                    {
                        openDB.Delete(record.Id);
                        if (dict.ContainsKey(record.Name))
                        {
                            dict.Remove(record.Name);
                        }
                    }
                    status = CDS_ERROR.CDS_SUCCESS;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("CrestronDataStore: (" + ex.Message + ")");
                status = CDS_ERROR.CDS_DATABASE_ERROR;
            }
            finally
            {
                if (openDB != null)
                {
                    openDB.Dispose();
                }
            }
            return status;
        }

        /// <summary>
        /// Loads my stuff.
        /// </summary>
        /// <param name="openDB">The open database.</param>
        /// <param name="friendlyName">Name of the friendly.</param>
        /// <param name="dict">The dict.</param>
        private static void loadMyStuff(CeDbRecordSet openDB, string friendlyName, Dictionary<string, int> dict)
        {
            bool again = false;
            int my_id = 0;
            string keyname;

            dict.Clear();
            openDB.MoveFirst();

            do
            {
                CedbSimplRecord record = new CedbSimplRecord(openDB.Read());
                if (record.Id == 0) // we have finished if id is zero
                {
                    return;
                }

                if (record.owner.Equals(friendlyName))
                {
                    if (dict == globalDict[appNumber])
                    {
                        keyname = record.Name + "\\" + friendlyName;
                        if (!dict.ContainsKey(keyname))
                        {
                            dict.Add(keyname, record.Id);
                        }
                    }
                    else
                    {
                        dict[record.Name] = record.Id;
                    }
                }
                again = (my_id == record.Id);
                my_id = record.Id;
                openDB.MoveNext();
            } while (!again);
        }

        /// <summary>
        /// Opens the record.
        /// </summary>
        /// <param name="openDB">The open database.</param>
        /// <param name="tag">The tag.</param>
        /// <param name="dict">The dict.</param>
        /// <returns>Returns a record with data from openDB</returns>
        private static CedbSimplRecord openRecord(CeDbRecordSet openDB, string tag, Dictionary<string, int> dict)
        {
            CedbSimplRecord record = null;

            int lookUpTagResult = LookupTag(dict, tag);
            if (lookUpTagResult != 0)
            {
                // // Does the name already exist?
                openDB.MoveTo(lookUpTagResult);
                record = new CedbSimplRecord(openDB.Read());
                if (record.Id == 0)
                {
                    loadMyStuff(openDB, friendlyName, dict);
                    return null;
                }
            }
            else
            {
                if (dict == localDict[appNumber])
                {
                    record = null;
                    return record;
                }

                if ((record = SeekTag(openDB, tag)) == null)
                {
                    record = null;
                    return record;
                }

                if (dict == localDict[appNumber])
                {
                    if (!dict.ContainsKey(record.Name))
                    {
                        dict.Add(record.Name, record.Id);
                    }
                }
                else if (!dict.ContainsKey(record.Name + "\\" + record.owner))
                {
                    dict.Add(record.Name + "\\" + record.owner, record.Id);
                }
            }
            record.status = CDS_ERROR.CDS_SUCCESS;
            return record;
        }

        /// <summary>
        /// Seeks the tag.
        /// </summary>
        /// <param name="openDB">The openDB.</param>
        /// <param name="tag">The tag.</param>
        /// <returns>Returns a record with data matching the tag</returns>
        private static CedbSimplRecord SeekTag(CeDbRecordSet openDB, string tag)
        {
            bool again = false;
            int my_id = 0;
            string[] elements = tag.Split('\\');
            bool hasOwner = elements.Length > 1;
            string name = elements[0];
            string owner = hasOwner ? elements[1] : string.Empty;

            openDB.MoveFirst();

            do
            {
                CedbSimplRecord record = new CedbSimplRecord(openDB.Read());
                if (record.Id == 0)
                {
                    break;
                }

                // if it is not null. We have something
                if (record.Name.Equals(name))
                {
                    if (hasOwner)
                    {
                        if (record.owner == owner)
                        {
                            return record;
                        }
                    }
                    else
                    {
                        return record;
                    }
                }
                again = (my_id == record.Id);
                my_id = record.Id;
                openDB.MoveNext();
            } while (!again);
            return null;
        }

        /// <summary>
        /// Sets the application id.
        /// </summary>
        /// <param name="isGlobal">if set to <c>true</c> [is global].</param>
        /// <exception cref="Exception">Unable to initialize the DataStore. Status: {0}.</exception>
        private static void SetAppId(bool isGlobal)
        {
            CDS_ERROR status;
            if (gateKeeper == null)
            {
                status = InitCrestronDataStore();
                if ((status != CDS_ERROR.CDS_SUCCESS) || (gateKeeper == null))
                {
                    throw new Exception(String.Format("Unable to initialize the DataStore. {0}", status));
                }
            }

            gateKeeper.WaitForMutex();
            CeDbRecordSet openDB = null;

            try
            {
                if (isGlobal == true)
                {
                    Dictionary<string, int> dict = globalDict[appNumber];
                    if (dict.Count == 0)
                    {
                        // the current program hasn't be loaded yet
                        // load all this program's records from the database
                        using (openDB = global_db.Open(CeDbOpenFlags.CompareName, 0))
                        {
                            if (openDB == null)
                            {
                                return;
                            }

                            loadMyStuff(openDB, friendlyName, dict);
                        }
                    }
                }
                else
                {
                    Dictionary<string, int> appDict = localDict[appNumber];
                    if (appDict.Count == 0)
                    {
                        // the current program hasn't be loaded yet
                        // load all this program's records from the database
                        using (openDB = local_db.Open(CeDbOpenFlags.CompareName, 0))
                        {
                            if (openDB == null)
                            {
                                return;
                            }

                            loadMyStuff(openDB, friendlyName, appDict);
                        }
                    }
                }
            }
            catch
            {
                ReleaseAppId();
                throw;
            }
        }

        /// <summary>
        /// Releases the application id.
        /// </summary>
        private static void ReleaseAppId()
        {
            gateKeeper.ReleaseMutex();
        }

        /// <summary>
        /// Fetches the id of a tag from an associated dictionary.
        /// </summary>
        /// <param name="dict">The dict.</param>
        /// <param name="tag">The tag.</param>
        /// <returns>id</returns>
        private static int LookupTag(Dictionary<string, int> dict, string tag)
        {
            int id = 0;
            string[] elements = tag.Split('\\');
            int nbOfElements = elements.Length;
            //If tag was specified without a program number, add friendlyname
            if (nbOfElements < 2)   // no owner specified
            {
                tag = tag + "\\" + friendlyName;    // it must be in our dictionary to have been established that we have previously loaded it/created it
            }

            if (dict == localDict[appNumber])
            {
                dict.TryGetValue(elements[0], out id);
            }
            else
            {
                dict.TryGetValue(tag, out id);
            }
            return id;
        }

        /// <summary>
        /// Opens a database session
        /// </summary>
        /// <param name="db">database handle</param>
        /// <param name="flg">flags enabled for the open</param>
        /// <returns>RecordSet instance</returns>
        private static CeDbRecordSet OpenDbSession(CedbDataStoreStore db, CeDbOpenFlags flg)
        {
            CeDbRecordSet openDB = null;
            try
            {
                openDB = db.Open(flg, 0);
                if (openDB == null)
                {
                    openDB = db.Open(flg, 0);
                    if (openDB == null)
                    {
                        Logger.Info("DataBase ERROR could not open database session");
                    }
                }
            }
            catch (Exception err)
            {
                Logger.Info("DataStore. ERROR (" + err.Message + ")");
            }
            return openDB;
        }

        /// <summary>
        /// Gets the friendly.
        /// </summary>
        /// <returns>friendly name of the program</returns>
        private static string getFriendly()
        {
            if (InitialParametersClass.IsPlatformPc())
            {
                return InitialParametersClass.RoomId;
            }

            const string SUBKEY = "Crestron\\Start\\LogicEngine\\App{0:00}";
            StringBuilder friendly = new StringBuilder();
            RegistryKey LEkey = null;
            try
            {
                string s = string.Format(SUBKEY, appNumber);
                LEkey = Registry.LocalMachine.OpenSubKey(s, false);
                if (LEkey != null)
                {
                    friendly.Insert(0, Convert.ToString(LEkey.GetValue("FriendName", "Program" + appNumber)));
                    LEkey.Close();
                }
                else
                {
                    friendly.Append("Program" + appNumber.ToString());
                }
            }
            catch
            {
                if (LEkey != null)
                {
                    LEkey.Close();
                }

                friendly.Append("Program" + appNumber.ToString());
                Logger.Error(" Unable to read program name. Defaulting ... \r\n");
            }

            return friendly.ToString();
        }

        /// <summary>
        /// Mounts the database and the two backup volumes.
        /// </summary>
        private static void mountdatabase()
        {
            workVolume = new CedbDataStoreVolume();
            if (!workVolume.IsMounted)
            {
                workVolume.Mount(@"\Application Data\simpldb.ext", FileFlags.O_Create);
            }

            CedbDataStoreVolume dataVolume = new CedbDataStoreVolume();
            if (!dataVolume.IsMounted)
            {
                dataVolume.Mount(@"\Application Data\simplback.ext", FileFlags.O_Create);
            }

            CedbDataStoreVolume storeVolume = new CedbDataStoreVolume();
            if (!storeVolume.IsMounted)
            {
                storeVolume.Mount(@"\Application Data\simplrestore.ext", FileFlags.O_Create);
            }

            Logger.Info("DB volumes mounted OK \r\n");
            local_db = new CedbDataStoreStore(workVolume, "SIMPLLOCAL", 0);
            CeDbRecordSet openDB = local_db.Open(CeDbOpenFlags.None, 0);

            if (openDB == null)
            {
                local_db.Create();
            }

            global_db = new CedbDataStoreStore(workVolume, "SIMPLGLOBAL", 0);
            CeDbRecordSet recordSet = global_db.Open(CeDbOpenFlags.None, 0);

            if (recordSet == null)
            {
                global_db.Create();
            }
            else
            {
                recordSet.Dispose();
            }

            if (openDB != null)
            {
                openDB.Dispose();
            }

            if (dataVolume != null)
            {
                dataVolume.Dispose();
            }

            if (storeVolume != null)
            {
                storeVolume.Dispose();
            }
        }
        #endregion Private Methods

        /// <summary>
        /// The database volume.
        /// </summary>
        private static CedbDataStoreVolume workVolume;
        private static CedbDataStoreStore local_db;
        private static CedbDataStoreStore global_db;
        const string MUTEX_NAME = "CdsaMutex";
        private static IntPtr muxHan = IntPtr.Zero;
        private static CMutex gateKeeper;
        private static Crestron.SimplSharp.CCriticalSection m_InitCriticalSection = new Crestron.SimplSharp.CCriticalSection();
        private static string friendlyName;
        private static int appNumber;
        /// <summary>
        /// The m_NumRecords
        /// </summary>
        private static int loc_NumRecords;

        /// <summary>
        /// The local structure.
        /// </summary>
        private static List<Dictionary<string, int>> localDict;

        /// <summary>
        /// The global structure.
        /// </summary>
        private static List<Dictionary<string, int>> globalDict;

        // earliest firmware version known to return the id after insert
        private static Version minDataStoreInsertReturnIdFirmware;

        #endregion Global Interface
    }
}
