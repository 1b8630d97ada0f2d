using System;
using System.Linq;
using System.Threading;

using System.IO;
using System.Collections.Generic;
using System.Text;

using Crestron.SimplSharp;
using Microsoft.Win32;

namespace Crestron.SimplSharp.CrestronLogger
{
    /// <summary>
    /// Singleton component that serializes a queue of messages to a rolling log file. Allows writing and reading the log file.
    /// </summary>
    public static class CrestronLogger
    {
        private const uint DefaultBufferSize_In_Bytes = 102400;
        private const uint DefaultNumBackupLogs = 1;
        private const int Max_Buffer_Size_In_KB = 500;
        private const int Max_Buffer_Size_In_Bytes = 512000;
        private const int MaxLinesToPrint = 200;
        private const int MaxDebugLevel = 10;
        private const int Max_Num_Backup_logs = 10;

        private static string regLocation { get { return string.Format("Crestron\\Start\\LogicEngine\\App{0:00}", InitialParametersClass.ApplicationNumber); } }
        private static bool m_bLogging_Enabled;
        private static LoggerModeEnum m_LoggerMode;
        private static uint m_Logging_Level;
        private static uint m_LoggerBufferSize;
        private static uint m_LoggerNumBackupLogs;

        /// <summary>
        /// Sets the logging level for the CrestronLogger class. Valid values are [0 - 10], where 0 is no logging.
        /// </summary>
        /// 
        /// Note: Debug Level could have been named just "Level", but it was deemed a better idea not to.
        /// The word "level" is used in method names, and using "Level" as a field name might have produced confusion.
        /// 
        /// 
        public static uint DebugLevel
        {
            get
            {
                if (LoggerInitialized)
                    return m_Logging_Level;
                else
                    throw new System.InvalidOperationException("Logger: Invalid operation. Debug Level has not been set.(Logger not initialized)");
            }
            //This let's you CHANGE the debug level
            set
            {
                //This ensures that you cannot use this logger unless is has been initialized.
                //This protects against ReInitalization attempts.
                if (LoggerInitialized)
                {
                    if (value == 0)
                    {
                        m_bLogging_Enabled = false;
                        m_Logging_Level = value;

                    }
                    else
                    {
                        m_bLogging_Enabled = true;

                        //Ensures that a user cannot set the logging level higher than 10
                        if (value >= 1 && value <= MaxDebugLevel)
                        {
                            m_Logging_Level = value;
                            
                        }
                        else ErrorLog.Error("Logger: Unable to Change the Logger Level, value must be between 0 and 10 ");
                    }
                }
                else throw new System.InvalidOperationException("Logger: Invalid operation. Debug Level has not been set (Logger not initialized)");
            }
        }

        /// <summary>
        /// Use this method to read or set the size of the the logger internal buffer.
        /// Note: this method must be used before initiating the logger.
        /// 
        /// Throws ArgumentOutOfRangeException is bufferSize is bigger than the max buffer size. 
        /// </summary>
        public static uint LoggerBufferSize
        {
            get
            {
                return m_LoggerBufferSize;
            }
            set
            {

                
                
                if (value <= MaxBufferSizeInKB)
                {
                    var value_In_Bytes = value * 1024;
                    m_LoggerBufferSize = value_In_Bytes;
                    RegistryKey key = null; 
                    try
                    {
                        key = Registry.LocalMachine.OpenSubKey(regLocation, true);
                        if (key != null)
                            key.SetValue("LoggerBufferSize", value_In_Bytes);
                        else
                            ErrorLog.Notice("Logger: LoggerBufferSize - Error Openinging Subkey in Registry");
                    }
                    catch (Exception e)
                    {
                        ErrorLog.Error("CrestronLogger.LoggerBufferSize " + e.ToString());
                    }
                    finally
                    {
                        if (key != null) key.Close();
                    }
                }
                else
                {
                    ErrorLog.Error("Logger: Buffer Size Value is larger than the maximum allowed Buffer Size of " 
                        + MaxBufferSizeInKB + "KB. Setting to max value.");
                    m_LoggerBufferSize = Max_Buffer_Size_In_Bytes;
                }
            }

        }

        /// <summary>
        /// 
        /// </summary>
        public static uint LoggerNumBackupLogs
        {
            get { return m_LoggerNumBackupLogs; }
            set
            {
                if (value <= MaxNumBackupLogs)
                {
                    //Registry

                    m_LoggerNumBackupLogs = value;
                    RegistryKey key = null; 
                    try 
                    { 
                        key = Registry.LocalMachine.OpenSubKey(regLocation, true);
                        if (key != null)
                            key.SetValue("LoggerNumBackupLogs", m_LoggerNumBackupLogs);
                        else
                            ErrorLog.Notice("Logger: LoggerNumBackupLogs - Error Openinging Subkey in Registry");
                    }
                    catch (Exception e) 
                    { 
                        ErrorLog.Error("CrestronLogger.LoggerNumBackupLogs " + e.ToString()); ; 
                    }
                    finally { if (key != null) key.Close(); }
                }
                else
                {
                    ErrorLog.Error("Logger: Number of Backup logs specified is larger than the maximum allowed "
                        + MaxNumBackupLogs + " Backup Logs. Setting to max value.");
                    m_LoggerNumBackupLogs = MaxNumBackupLogs;
                }
            }

        }

        /// <summary>
        /// 
        /// </summary>
        public static uint MaxBufferSizeInKB
        {
            get{ return Max_Buffer_Size_In_KB;}
        }

        /// <summary>
        /// 
        /// </summary>
        public static uint MaxNumBackupLogs
        { get { return Max_Num_Backup_logs; } }

        /// <summary>
        /// Set this property to true if you wish to only log messages of the level set in Debug Level.
        /// </summary>
        public static bool LogOnlyCurrentDebugLevel
        {
            get { return m_bLogOnlyOneLevel; }
            set { m_bLogOnlyOneLevel = value; }
        }

        /// <summary>
        /// Used by the library to determine if the Logger has be initialized properly.
        /// No need to access this property externally.
        /// </summary>
        public static bool LoggerInitialized
        {
            get { return m_bLogging_Initialized; }
            private set { m_bLogging_Initialized = value; }
        }
        /// <summary>
        /// Use this property to set the logger mode when initializing the logger.
        /// If including "using Crestron.SimplSharp.CrestronLogger;" you may simply type LoggerModeEnum.RM instead.
        /// 
        /// Throws System.ArgumentOutOfRangeException if LoggerModeEnum value less than LoggerModeEnum.RM or greater than LoggerModeEnum.CONSOLE_RM.
        /// Throws System.NotSupportedException if Mode is set to LoggerModeEnum.CONSOLE and the program is running on a SimplSharpPro emulator.
        /// </summary>
        public static LoggerModeEnum Mode
        {
            get { return m_LoggerMode; }
            set
            {
                if (value > LoggerModeEnum.CONSOLE_RM)
                    throw new System.ArgumentOutOfRangeException();
                if (value < LoggerModeEnum.RM)
                    throw new System.ArgumentOutOfRangeException();
                if(value == LoggerModeEnum.CONSOLE &&
                    InitialParametersClass.IsPlatformPc())
                    throw new System.NotSupportedException(@"Setting CrestronLogger Mode to  LoggerModeEnum.CONSOLE not available.");
                m_LoggerMode = value;
            }
        }
                
        /// <summary>
        /// Initializes the CrestronLogger Class. Must be called before using any methods in this class.
        /// </summary>
        /// <param name="paramDebugLevel">Value between 0 - 10</param>
        public static void Initialize(uint paramDebugLevel)
        {
            MainInitialize(paramDebugLevel);
            m_bLogOnlyOneLevel = false;
        }

        /// <summary>
        /// Initializes the CrestronLogger. Must be called before using any methods in this class.
        /// </summary>
        /// <param name="paramDebugLevel">Value between 0-10 that sets the logger's max debug level</param>
        /// <param name="logOnlyThisLevel">If true, the logger will only 
        /// write to the log when the logging method is set to the same level as the 
        /// logger's debug level.</param>
        public static void Initialize(uint paramDebugLevel, bool logOnlyThisLevel)
        {
            MainInitialize(paramDebugLevel);

            if (logOnlyThisLevel)
            {
                m_bLogOnlyOneLevel = true;
            }
            else
            {
                m_bLogOnlyOneLevel = false;
            }
        }

        /// <summary>
        /// Initializes the CrestronLogger. Must be called before using any methods in this class.
        /// </summary>
        /// <param name="paramDebugLevel">Value between 0-10 that sets the logger's max debug Level</param>
        /// <param name="logOnlyThisLevel">If true, the logger will only 
        /// write to the log when the logging method is set to the same level as the 
        /// logger's debug level.</param>
        public static void Initialize(uint paramDebugLevel, bool logOnlyThisLevel, LoggerModeEnum loggerMode)
        {
            MainInitialize(paramDebugLevel);

            if (logOnlyThisLevel)
            {
                m_bLogOnlyOneLevel = true;
            }
            else { m_bLogOnlyOneLevel = false; }

            Mode = loggerMode;
        }
        /// <summary>
        /// Initializes the CrestronLogger. Must be called before using any methods in this class.
        /// </summary>
        /// <param name="paramDebugLevel">Value between 0-10 that sets the logger's max debug Level</param>
        public static void Initialize(uint paramDebugLevel, LoggerModeEnum loggerMode)
        {
            MainInitialize(paramDebugLevel);
            m_bLogOnlyOneLevel = false;
            Mode = loggerMode;
        }

        private static string rmLoggingRoot()
        {
            string sDS = Path.DirectorySeparatorChar.ToString();
            if (InitialParametersClass.IsPlatformPc())
                return string.Format(@"{0}{1}{2}", rmRoot(), Path.DirectorySeparatorChar, @"Log");
            else
            {
                var path = string.Format(@"{0}{1}{2}{1}{3}", rmRoot(), sDS, @"Log", @"App");
                CrestronIO.Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref path);
                return path;
            }
        }

        private static string rmRoot()
        {
            if (InitialParametersClass.IsPlatformPc())
                return string.Format(@"{0}{1}{2}", Crestron.SimplSharp.CrestronIO.Directory.GetApplicationRootDirectory(), Path.DirectorySeparatorChar, @"Rm");
            else
            {
                var path = string.Format(@"{0}{1}", Path.DirectorySeparatorChar, @"RM");
                CrestronIO.Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref path);
                return path;
            }
        }
        
        //Begin Methods

        //Beginning of the MainInitialize Method
        //This method is almost like a "secondary" initialize method
        //New methods use this to initialize the logger 
        private static void MainInitialize(uint paramDebugLevel)
        {
            if (InitialParametersClass.IsPlatformPc())
            {
                defaultFileLocation = rmLoggingRoot();
                defaultBacFileLocation = rmLoggingRoot();
                m_LoggerBufferSize = DefaultBufferSize_In_Bytes;
                m_LoggerNumBackupLogs = DefaultNumBackupLogs;

                try
                {
                    if (!Directory.Exists(rmRoot()))
                        Directory.CreateDirectory(rmRoot());
                }
                catch { ErrorLog.Notice("RM folder not available."); }
            }
            else
            {
                CrestronIO.Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref defaultFileLocation);
                CrestronIO.Program0HiddenDirAndFileSystemHandling.AdjustPathForMono(ref defaultBacFileLocation);
            }

              
            RegistryKey key = null;
            try
            {
                key = Registry.LocalMachine.OpenSubKey(regLocation);
                if(key != null)
                {
                    m_LoggerBufferSize = Convert.ToUInt32(key.GetValue("LoggerBufferSize", DefaultBufferSize_In_Bytes));
                    m_LoggerNumBackupLogs = Convert.ToUInt32(key.GetValue("LoggerNumBackupLogs", DefaultNumBackupLogs));
                }
                else
                {
                    m_LoggerBufferSize = DefaultBufferSize_In_Bytes;
                    m_LoggerNumBackupLogs = DefaultNumBackupLogs;
                }
            }
            catch (Exception e)
            {
                ErrorLog.Error("CrestronLogger.Initialize(uint paramDebugLevel) " + e.Message);
            }
            finally { if (key != null) key.Close();}

            if (IsRMCapable())
            {
                if (!IsRMPresent())
                    ErrorLog.Notice("RM is not present on this device.");
            }

            LoggerInitialized = true;
            DebugLevel = paramDebugLevel;
            m_bLogPrintForNotInitialized = true;
        }//End of MainInitialize Method

        /// <summary>
        /// Shuts down the logger. No log messages will be printed after calling this method. 
        /// If you wish to have access to the log after calling shutdown, call Flush before shutting down.
        /// The logger can still be RE-INITIALIZED after shutting it down, however, it will reset the log seciton.
        /// </summary>
        public static void ShutdownLogger()
        {
            if (LoggerInitialized)
            {
                if(InitialParametersClass.IsShowExtraDevEnabled) 
                    ErrorLog.Notice("Logger is shutting down...");
                Flush();

                LoggerInitialized = false;
            }
            else { ErrorLog.Notice("Logger: Please initialize the Logger before attempting to shut it down."); }

        }//End of ShutdownLogger method


        /// <summary>
        /// Checks to see if the device is currently equipped with RM or not.
        /// </summary>
        /// <returns>True - if RM is present on the device, false otherwise.</returns>
        private static bool IsRMPresent()
        {
            if (InitialParametersClass.IsPlatformMercuryDGE()) return false;

            //These folders must exist in the logic engine(legacy code)
            //To ensure you can write to RM
            var pcRoot = InitialParametersClass.IsPlatformPc();

            if (IsRMCurrentlyPluggedIn())
            {

                m_bRM_Present = true;

                //Set the default file for the logger
                defaultFileLocation =
                    string.Format(@"{0}{1}{2}Log.log",
                    rmLoggingRoot(), pcRoot ? string.Empty : "" + InitialParametersClass.ApplicationNumber.ToString("d2"), Path.DirectorySeparatorChar);
                var curtime = CrestronEnvironment.GetLocalTime();
                //Create the location for the backup log file.
                defaultBacFileLocation =                    
                    string.Format(@"{0}{1}{2}Log-{3:yyyy-MM-dd_hh-mm-ss-tt}.bac",
                    rmLoggingRoot(),
                    pcRoot ? string.Empty : InitialParametersClass.ApplicationNumber.ToString("d2"),
                    Path.DirectorySeparatorChar, curtime);

                //*****Legacy******//
                //This condition ensures that the actual folder location does not exists
                try
                {

                    if (!Directory.Exists(Path.GetDirectoryName(defaultFileLocation)))
                    {
                        var path = Path.GetDirectoryName(defaultFileLocation);
                        if (path == null) return false;
                        Directory.CreateDirectory(path);
                    }
                    else if (File.Exists(defaultFileLocation))
                    {
                        var path = Path.GetDirectoryName(defaultFileLocation);

                        if (path == null) return false;

                        var dirInfo = new DirectoryInfo(path);
                        //Backup logs are stored in the same location
                        
                        var fileList = dirInfo.GetFiles("*.bac").OrderBy(f => f.LastWriteTime).ToList();
                        string oldName = string.Empty;
                        if (fileList.Count > 0)
                        {
                            oldName = fileList[fileList.Count - 1].FullName;
                            if (fileList.Count >= m_LoggerNumBackupLogs)
                            {
                                //delete oldest of n backups
                                
                                File.Delete(fileList[0].FullName);
                                oldName = fileList[0].FullName;
                                defaultBacFileLocation = oldName;

                            }else
                            {
                                oldName = defaultBacFileLocation;
                                defaultBacFileLocation = oldName;
                            }
                        }

                        File.Copy(defaultFileLocation, defaultBacFileLocation, true);
                        File.Delete(defaultFileLocation);
                    }
                }//End of if check on folder != exists
                catch (Exception e)
                {
                    ErrorLog.Exception("CrestronLogger.IsRMPresent()", e);
                    return false;
                }

                if (InitialParametersClass.IsShowExtraDevEnabled)
                    ErrorLog.Notice("CrestronLogger.IsRMPresent(): DefaultLocation being used: " + defaultFileLocation);

                return true;
            }//End of if check for external flash drive

                //*****Legacy******//
            else
            {
                m_bLogging_Enabled = false;
                m_bRM_Present = false;
                return false;
            }


        }//End -> IsRMPresent Method



        /// <summary>
        /// Checks to see if the device is capable of supporting RM-USB(local) storage.
        /// </summary>
        /// <returns>true - if the device is capable of supporting RM, false otherwise</returns>
        private static bool IsRMCapable()
        {
            if (InitialParametersClass.IsPlatformPc())
                return true;
            if (InitialParametersClass.NumberOfRemovableDrives == 0)
            {
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Notice("Logger: This device is not RM capable. Log messages will be printed to the console.");
                return false;
            }
            else if (InitialParametersClass.IsShowExtraDevEnabled) ErrorLog.Notice("Logger: Number of RM devices supported on this device: " +
                InitialParametersClass.NumberOfRemovableDrives);

            return true;
        }

        /// <summary>
        /// Checks to see if RM/USB is currently plugged into this device.
        /// </summary>
        /// <returns>True if RM is currently present on the device,false otherwise.</returns>
        private static bool IsRMCurrentlyPluggedIn() 
        {
            return Directory.Exists(rmRoot());
        }

        /// <summary>
        /// Forces the logger to write its buffered messages to the log file.
        /// </summary>
        public static bool ForceFlush()
        {
            if (LoggerInitialized)
            {
                if (m_bLogging_Enabled && m_bRM_Present)
                {
                    try
                    {
                        Flush();
                        if (InitialParametersClass.IsShowExtraEnabled)
                            ErrorLog.Notice("Logger: ForceFlush has been called.");
                        return true;
                    }
                    catch (Exception e)
                    {
                        ErrorLog.Error("CrestronLogger.ForceFlush(): Unable to flush log - " + e.ToString());
                        return false;
                    }

                }
                else
                {
                    if (InitialParametersClass.m_iNumRemovableDrives == 0)
                        ErrorLog.Notice("Logger: Can not flush the log, this device does not support Removable Media");
                    else
                        ErrorLog.Notice("Logger: Logging has been disabled. Can not write to Removable Media.");
                    return false;
                }
            }
            else
            {
                ErrorLog.Notice("Logger: Please initialize the Logger before Flushing to the Log");
                return false;
            }
        }

        /// <summary> 
        /// Depending on the debug level of the logger, adds a custom message to the log.
        /// If the CrestronLogger debug level is set to "0", no messages will be printed.
        /// </summary>
        /// <param name="message">The string message to written to the log</param>
        /// <param name="cmdLevel">Value between 0 - 10. Logging level of printed message</param>
        public static bool WriteToLog(string message, uint cmdLevel)
        {
            if (LoggerInitialized)
            {
                if (m_bLogging_Enabled)
                {
                    var curtime = CrestronEnvironment.GetLocalTime();
                    //declare a buffer to hold the log message
                    string mybuff;

                    //=Begin SIMPL# Pro Version
                    //The following line was modified to include time in the log message
                    //Please note that SystemMonitor uses a 24hr clock
                    //Format to 12hr-- To do so simply use 'hh' instead of 'HH' in the {3:hh} string.
                    //Consider the following test results of includeing leading 0s in hour field:
                    //Example2
                    //2012-03-24 10:39:00
                    //2012-03-24 10:39:41
                    //2012-03-24 10:53:47
                    //Example2
                    //2012-03-24 3:40:55
                    //2012-03-24 3:41:32
                    //2012-03-24 3:55:35
                    mybuff = string.Format("L:{0:00} [{1}]: {2}\r\n", cmdLevel, curtime.ToString("yyyy-MM-dd HH:mm:ss"), message);
                    //=End
                    if (LevelCheck(cmdLevel))
                    {
                        switch (Mode)
                        {
                            case LoggerModeEnum.RM:
                                if (IsRMCurrentlyPluggedIn())
                                    AddToQueue(mybuff);
                                break;
                            case LoggerModeEnum.CONSOLE:
                                CrestronConsole.Print(mybuff);

                                break;
                            case LoggerModeEnum.CONSOLE_RM:
                                if (IsRMCurrentlyPluggedIn())
                                    AddToQueue(mybuff);
                                if (!InitialParametersClass.IsPlatformPc())
                                    CrestronConsole.Print(mybuff);

                                break;
                            default:
                                if (IsRMCurrentlyPluggedIn())
                                    AddToQueue(mybuff);
                                else if (!InitialParametersClass.IsPlatformPc())
                                    CrestronConsole.Print(mybuff);
                                break;

                        }

                    }//End of Levelcheck if condition            

                    return true;
                }//End of if Logging has been enabled.

                return false;
            }
            else
            {
                if (m_bLogPrintForNotInitialized)
                {
                    ErrorLog.Notice("Logger: Please initialize the Logger before writing to the log.\r\n");
                    //Suppress further print attempts
                    m_bLogPrintForNotInitialized = false;
                }
                return false;
            }
        }//End of WriteToLog method

        /// <summary>
        /// Checks the debug "level" to determine if tracing is enabled.
        /// This implements the "low-priority" method of adding tracing statements.
        /// </summary>
        /// <param name="cmdAccessLevel">Current logging level of the program</param>
        /// <returns>true if log level is set to desired cmdAccessLevel</returns>
        private static bool LevelCheck(uint cmdAccessLevel)
        {
            var returnVal = false;
            //if the log is not bound to just one level
            if (!m_bLogOnlyOneLevel)
            {
                if (cmdAccessLevel <= m_Logging_Level)
                {
                    returnVal = true;
                }
            }
                //Only log the commands that are at exactly the level selected
            else
            {
                if (cmdAccessLevel == m_Logging_Level)
                {
                    returnVal = true;
                }
            }

            return returnVal;
        }
        
        
        /// <summary>
        /// Writes the custom message to the Logger.Buffer string, until the next flush method is called.
        /// </summary>
        /// <param name="buffer"></param>
        private static void AddToQueue(string buffer)
        {
            var hasLock = MemoryLock.WaitOne(MemoryLockTimeOut,false);
            if (hasLock)
            {
                
                //Merge the buffers into one to enable flush method to quickly record to file.
                InternalMemory.Append(buffer);

                //On to the next line... off with this one
                MemoryLock.ReleaseMutex();

                //Flush the file contents
                if (InternalMemory.Length >= m_LoggerBufferSize)
                    if (!Flush())
                        if (InitialParametersClass.IsShowExtraDevEnabled)
                            ErrorLog.Error("CrestronLogger.AddToQueue(): Unable to flush to the log.\r\n");
            }//End of MemoryLock 

        }//End of AddToQueue method

        /// <summary>
        /// Forces CrestronLoggers to dump internal memory cache to the log file.
        /// 
        /// Holds the file lock while writing, so that
        /// other threads have to wait before attempts to write to the file.
        /// </summary>
        private static bool Flush()
        {
            //wait to File Access
            if (FileLock.WaitOne(FileLockTimeOut, false))
            {
                var success = false;
                //If the logger is initialized and RM is currently plugged in proceed otherwise ignore flush attempt
                if (LoggerInitialized)
                {
                    if (IsRMCurrentlyPluggedIn())
                    {
                        var file = string.Empty;
                        
                        file = defaultFileLocation;

                        if (InitialParametersClass.IsShowExtraDevEnabled)
                            ErrorLog.Info(@"File being used: " + file);
                        MemoryLock.WaitOne();
                        var writeText = InternalMemory.ToString();
                        InternalMemory.Length = 0;
                            
                        MemoryLock.ReleaseMutex();
                        
                        if (!string.IsNullOrEmpty(writeText))
                        {
                            StreamWriter sw = null;
                            try
                            {
                                if (File.Exists(file))
                                {
                                    sw = File.AppendText(file);
                                    sw.Write(writeText);
                                }
                                else
                                {
                                    sw = File.CreateText(file);
                                    sw.Write(writeText);
                                }
                                success = true;
                            }
                            catch (IOException e)
                            {
                                if (InitialParametersClass.IsShowExtraDevEnabled)
                                    ErrorLog.Exception("CrestronLogger.Flush():", e);
                                success = false;
                                MemoryLock.WaitOne();
                                InternalMemory.Insert(0, writeText);
                                MemoryLock.ReleaseMutex();
                            }
                            finally
                            {
                                if (sw != null)
                                {
                                    sw.Close();
                                    sw.Dispose();
                                }
                            }
                        }//End of if text to write
                    }//Only flush when RM is plugged in          
                }//End of LoggerInitialized
                
                FileLock.ReleaseMutex();
                
                return success;
            }//End of FileLock   
            
            ErrorLog.Error("Logger: Unable to write to log on RM. File Lock timeout.\r\n");
            return false;
        }//End of Flush method
                

        /// <summary>
        /// Clears the current log file from the current rolling log on RM.
        /// </summary>
        /// <param name="clearAllLogs">If true, deletes the current active log AND the backup log.</param>
        /// <returns>True   -   Log has been cleared</returns>
        /// <returns>False  -   Log was not cleared.</returns>
        public static bool Clear(bool clearAllLogs)
        {

            if (LoggerInitialized)
            {
                if (IsRMCurrentlyPluggedIn())
                {
                    //User wants to clear all logs
                    if (clearAllLogs)
                        return ClearFunction(true);
                    else
                    {
                        if (File.Exists(defaultFileLocation))
                            return ClearFunction(false);
                        else
                            if (InitialParametersClass.IsShowExtraEnabled)
                                ErrorLog.Notice("Logger: Can not clear the log. File Does not exist. ");
                            return true;//user is trying to clear the log, but there is no log to clear.
                    }

                }
                else
                {
                    ErrorLog.Notice("Logger: Can not clear the log. RM is not present. ");
                    return false;
                }
            }
            else
            {
                ErrorLog.Notice("Logger: Please initialize the Logger before attempting to clear the log");
                return false;
            }
        }//End of Clear Method
        
        /// <summary>
        /// Returns the lines of the log in order of 
        /// message insertion. Returns a maximum of 200 lines
        /// unless printAllLogs boolean variable is set to true.        
        /// </summary>
        /// <param name="printAllLogs">A boolean denoting whether 200 lines should be returned or all available on the log(s)</param>
        public static List<string> PrintTheLog(bool printAllLogs)
        {
          
            if (LoggerInitialized)
            {
                if (FileLock.WaitOne(FileLockTimeOut, false))
                {
                    List<string> logLines = new List<string>();
                    string allContents = String.Empty;
                    if (File.Exists(defaultFileLocation))
                    {
                        
                        
                        StreamReader sr = null;
                        try
                        {
                            sr = File.OpenText(defaultFileLocation);
                            allContents += sr.ReadToEnd();
                        }
                        catch (IOException e)
                        {
                            if (InitialParametersClass.IsShowExtraDevEnabled)
                                ErrorLog.Exception("CrestronLogger.PrintTheLog(bool printAllLogs): ",e);
                        }
                        finally
                        {
                            if (sr != null)
                            {
                                sr.Close();
                                sr.Dispose();
                            }
                        }
                        
                        int lineStart;
                        for (int i = 0; i < allContents.Length; i += Environment.NewLine.Length)
                        {
                            lineStart = i;
                            i = allContents.IndexOf(Environment.NewLine, lineStart);
                            if (i <= 0)
                                break;
                            logLines.Add(allContents.Substring(lineStart, i - lineStart));
                        }//End of for
                        
                        
                    }
                    if(MemoryLock.WaitOne(MemoryLockTimeOut,false))
                    {
                        if (InternalMemory != null)
                        {
                            var lineStart = 0;
                            var allMemContents = InternalMemory.ToString();
                            for (var i = 0; i < InternalMemory.Length; i += Environment.NewLine.Length)
                            {
                                lineStart = i;
                                i = allMemContents.IndexOf(Environment.NewLine, lineStart);
                                if (i <= 0)
                                    break;
                                logLines.Add(allMemContents.Substring(lineStart, i - lineStart));
                            }//End of for
                        }
                        MemoryLock.ReleaseMutex();

                    }
                    if (!printAllLogs)
                    {
                        if (logLines.Count > MaxLinesToPrint)
                        {
                            logLines.RemoveRange(0, logLines.Count - MaxLinesToPrint);
                        }
                    }//End of if(printAllLogs)

                    FileLock.ReleaseMutex();

                    return logLines;


                    


                } else
                    ErrorLog.Notice("Logger: Log can not be printed to the console. ");
            }else
                ErrorLog.Notice("Logger: Please initialize the Logger before attempting to print the log");
            return new List<string>();

        }//End of PrintTheLog()
        
        //This method takes care of clearing the logs depending on user input
        private static bool ClearFunction(bool clearAllLogs)
        {
            if (FileLock.WaitOne(FileLockTimeOut, false))
            {
                try
                {
                    //Used to unload logs from memory.
                    MemoryLock.WaitOne();
                    InternalMemory.Length = 0;
                    MemoryLock.ReleaseMutex();

                    if (clearAllLogs)
                    {
                        var directoryName = Path.GetDirectoryName(defaultFileLocation);
                        if (directoryName != null)
                            foreach (var fileName in Directory.GetFiles(directoryName))
                            {
                                File.Delete(fileName);
                            }
                    }//End of if
                    else
                    {
                        File.Delete(defaultFileLocation);
                    }//End of else

                }//End of TRY
                catch (Exception e)
                {
                    ErrorLog.Exception("CrestronLogger.ClearFunction(): ",e);
                    return false;
                }//End of Catch
                finally
                {
                    FileLock.ReleaseMutex();
                }

                return true;
            }else {
                if (InitialParametersClass.IsShowExtraDevEnabled)
                    ErrorLog.Error("Logger: Unable to clear the log. (Mutex Timeout)");
                return false;
            }
            
        }//End of ClearFunction

        private static string defaultFileLocation = string.Format(@"{0}RM{0}Log{0}App", Path.DirectorySeparatorChar);
        private static string defaultBacFileLocation = string.Format(@"{0}RM{0}Log{0}App", Path.DirectorySeparatorChar);
        private static bool m_bLogging_Initialized = false;
        private static bool m_bRM_Present = false;
        private static bool m_bLogOnlyOneLevel = false;
        private static bool m_bLogPrintForNotInitialized = true;
        private static Mutex FileLock = new Mutex();
        private static Mutex MemoryLock = new Mutex();
        private static StringBuilder InternalMemory = new StringBuilder(1000);
        private static int FileLockTimeOut = 65000;
        private static int MemoryLockTimeOut = 20000;
                                             
    }//End of CrestronLogger class

}//End of namespace
