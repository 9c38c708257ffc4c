using System;
using System.Configuration;
using System.IO;

/// <summary>Appends timestamped lines to the log file named by the "LogFile" setting (relative to the web root).</summary>
public class LogWriter
{
    private static readonly object objLock = new object();

    public static void WriteLog(string strMessage)
    {
        try
        {
            string strFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["LogFile"] ?? "App_Data/app.log");
            lock (objLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(strFile));
                File.AppendAllText(strFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + strMessage + Environment.NewLine);
            }
        }
        catch (Exception)
        {
            // logging must never break the page
        }
    }
}
