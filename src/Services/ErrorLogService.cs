/*
 * Appends formatted error entries to a log file under the machine-wide application data folder,
 * creating the logs folder when needed. ErrorLog gets the path through LogFile on every attempt
 * and keeps retrying until the append succeeds.
 */
using System;
using System.IO;
using RenbeTor.Helpers.Common;

namespace RenbeTor.Services
{
    public class ErrorLogService
    {
        private static string logFile;

        public static string LogFile
        {
            get
            {
                // The path is rebuilt on each access, so a deleted folder is recreated before the
                // next write.
                string logsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "Telbebex\\CallMi", "Logs");
                if (!Directory.Exists(logsFolder))
                {
                    Directory.CreateDirectory(logsFolder);
                }
                ErrorLogService.logFile = Path.Combine(logsFolder, "Error.log");
                return ErrorLogService.logFile;
            }
        }

        public static void ErrorLog(string message, string methodName)
        {
            string logEntry = "Date&Time:\t{0}\r\nVersion:\t{1}\r\nError:\t\t{2}\r\nMethod:\t\t{3}";
            // The loop has no delay or limit. Any IOException, including FileNotFoundException,
            // just starts another attempt, while other exceptions leave the method.
            bool flag = false;
            while (!flag)
            {
                try
                {
                    using (StreamWriter writer = File.AppendText(LogFile))
                    {
                        writer.WriteLine(string.Format(logEntry, DateTime.Now.ToString(), ProductIdentifiers.ProductVersion + " (" + ProductIdentifiers.ReleaseDate + ")", message, methodName));
                        // Each entry ends with a 100-dash separator and a blank line.
                        writer.WriteLine(new string('-', 100));
                        writer.WriteLine();
                    }
                    flag = true;
                }
                catch (FileNotFoundException) { }
                catch (IOException) { }
            }
        }
    }
}
