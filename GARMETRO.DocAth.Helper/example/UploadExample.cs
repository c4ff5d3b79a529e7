// A short example of the library: uploads one file through GarmetroDocAthHelper.UploadDocument for
// component BASRA. Its config comes from the DocAttach web service of App.config, or from the
// database when a connection string is given; a log file switches the upload log on.
// Usage: mono UploadExample.exe FILE [--db CONNECTION-STRING] [--log LOG-FILE]
using System;
using System.IO;
using GARMETRO.DocAth.Helper;

static class UploadExample
{
    static void Main(string[] args)
    {
        string file = Path.GetFullPath(args[0]);
        int db = Array.IndexOf(args, "--db");
        int log = Array.IndexOf(args, "--log");

        GarmetroDocAthHelper helper = new GarmetroDocAthHelper();
        helper.User = Environment.UserName;
        helper.ComponentId = "BASRA";
        helper.Ouid = "2";
        helper.Protocol = "file";
        helper.FileName = Path.GetFileName(file);
        helper.SourcePath = Path.GetDirectoryName(file);
        if (db > 0)
        {
            helper.IsDbCall = true;
            helper.ConnectionStringMnE = args[db + 1];
        }
        if (log > 0)
        {
            helper.LogEnabled = true;
            helper.Strfilepath = args[log + 1];
        }
        Console.WriteLine("UploadDocument returned " + helper.UploadDocument());
    }
}
