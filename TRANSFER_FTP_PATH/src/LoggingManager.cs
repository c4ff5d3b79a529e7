/*
 * Appends log messages to text files, one file per clock hour, each entry headed by its time; the
 * folder comes from the LogFilePath app setting.
 */
using System;
using System.IO;

namespace TRANSFER_FTP_PATH
{
    class LoggingManager
    {

        public static void Write(string strMessage)
        {

            var fileName = "ReliabilityLog_" + DateTime.Now.ToString("yyyy-MM-dd HH") + ".log";
            var fileContents = string.Format("TIME: {0}\r\n{1}", DateTime.Now.ToLongTimeString(), strMessage);

            Write(fileName, fileContents, true);
        }


        public static void Write(string FileName, string Contents, bool isAppended)
        {
            var filePath = System.Configuration.ConfigurationManager.AppSettings["LogFilePath"];

            // Plain concatenation, so LogFilePath must end with a path separator or the name runs
            // into the folder name.
            string path = filePath + FileName;

            using (TextWriter logFile = new StreamWriter(path, isAppended))
            {
                logFile.WriteLine(Contents);
                logFile.Close();
            }
        }
    }
}
