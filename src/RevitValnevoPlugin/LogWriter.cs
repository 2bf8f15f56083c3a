/*
 * Writes a plugin log to a timestamped file, preferring the Revit model's directory and falling
 * back to a log subdirectory named after the source file, or else the source file's own directory.
 * The constructor picks the path and calls open, which writes a header. WriteLine and
 * getLogFileName act only while a writer is open, so with openLog false or a failed open every
 * call is silently ignored.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;

namespace RevitValnevoPlugin
{
    public class LogWriter
    {
        System.IO.StreamWriter _logWriter;
        string _logFileName;

        public LogWriter(string revitFileName, string sourceFileName, string revitVersion, string moduleName, bool openLog)
        {

            if (!openLog) { return; }
            
            DateTime t = DateTime.Now;
            // Builds a stamp of year, two-digit month and day, an underscore, then two-digit hour
            // and minute, e.g. a time of 9:05 ends in _0905.
            string tString = "" + t.Year + t.Month.ToString("D2") + t.Day.ToString("D2") + "_" + t.Hour.ToString("D2") + t.Minute.ToString("D2");

            // the revit file is what we are usually looking at, unless we are using args
            string revitDirName = null;
            if ((revitFileName != null) && (File.Exists(revitFileName)))
            {
                    revitDirName = Path.GetDirectoryName(revitFileName);
            }

            // the source file is actually used if 1) we import a configfile or 2) we use the command line
            string sourceDirName = Path.GetDirectoryName(sourceFileName);
            // For a source file data.xml this is a directory data.log beside it, used only if it
            // already exists.
            string sourceFileSubdir = sourceDirName + System.IO.Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(sourceFileName) + ".log";
                   

            string logFileNameShort = Path.GetFileNameWithoutExtension(sourceFileName) + "_" + tString + ".log";

            // can I write to the revit directory (i.e. do I have admin?), ...
            if (revitDirName != null)
            {
                // Prefixes the model name, so model.rvt and data.xml give model_data_ followed by
                // the stamp and .log.
                logFileNameShort = Path.GetFileNameWithoutExtension(revitFileName) + "_" + logFileNameShort;
                _logFileName = revitDirName + Path.DirectorySeparatorChar + logFileNameShort;
                // open returns false when the file cannot be created and then clears _logFileName,
                // so the fallback path is built anew; the result of the second attempt is not
                // checked.
                if (!open(revitVersion, moduleName))
                {
                    // ... if I can't, check if there is a log directory...
                    String sourceLogDirName = Directory.Exists(sourceFileSubdir) ? sourceFileSubdir : sourceDirName;
                    _logFileName = sourceLogDirName + Path.DirectorySeparatorChar + logFileNameShort;
                    open(revitVersion, moduleName);
                }
            }
            // ... or log it in the command line directory
            else
            {
                String sourceLogDirName = Directory.Exists(sourceFileSubdir) ? sourceFileSubdir : sourceDirName;
                _logFileName = sourceLogDirName + Path.DirectorySeparatorChar + logFileNameShort;
                open(revitVersion, moduleName);
            }
            
            
        }

        public void WriteLine(string line)
        {
            if (_logWriter != null)
            {
                _logWriter.WriteLine(line);
            }
        }

        public string getLogFileName()
        {
            if (_logWriter != null)
            {
                return _logFileName;
            } else
            {
                return "";
            }

        }

        public bool open(string revitVersion, string moduleName)
        {
            // Closing first releases the previous file before another one is opened.
            close();

            // this is the plugin version, but revit only cares about 3 digits (this might not be true for revit 2018+)
            string ver = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            ver = ver.Remove(ver.LastIndexOf('.'));

            DateTime dtnow = DateTime.Now;
            string snow = dtnow.Year + "-" + dtnow.Month.ToString("D2") + "-" + dtnow.Day.ToString("D2") + " " + dtnow.Hour.ToString("D2") + ":" + dtnow.Minute.ToString("D2");

            try
            {
                // The false argument overwrites any existing file of the same name.
                _logWriter = new StreamWriter(_logFileName, false);
            } catch 
            {
                _logWriter = null;
                _logFileName = null;
            }
            
            if (_logWriter == null)
            {
                return false;
            }

            // AutoFlush puts each line on disk at once, so the log is complete up to the point
            // where processing stops.
            _logWriter.AutoFlush = true;

            WriteLine("valnevo aec technologies GmbH");
            WriteLine("Revit Plugin - " + moduleName);
            WriteLine("Log " + snow);
            WriteLine("--");
            WriteLine(revitVersion);
            WriteLine("Plugin Version " + ver);
            WriteLine("--");
            WriteLine("Explanation:");
            WriteLine("WARNINGs indicate that some data could not be written as intended.");
            WriteLine("ERRORs mean that something unexpected happened; this may be serious. The model may be in an inconsistent state and/or data may have been lost.");
            WriteLine("In case of Errors, check your model and revert to a previous version if necessary. Please contact valnevo if the problem persists.");
            WriteLine("--");
            return true;
        }

        public void close()
        {
            // Setting the field to null afterwards makes WriteLine a no-op and makes
            // getLogFileName return an empty string.
            if (_logWriter != null)
            {
                _logWriter.Close();
                _logWriter.Dispose();
                _logWriter = null;
            }
        }

    }

}
