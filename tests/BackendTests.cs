using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using GARMETRO.DocAth.Helper;
using Xunit;

/// <summary>
/// Starts the stand-ins with data.sql and the sample reports, with a second book in consolidated
/// batch 201 and one more consolidated batch (202) whose file name cannot be split, and runs the
/// batch program once from a copy of its build in a folder that the upload account can read, with
/// one pooled database connection, so that a connection the run leaves open stops it.
/// </summary>
public class StandIns : IDisposable
{
    public const string ConnectionString = "Data Source=127.0.0.1,14330;User ID=tests;Password=tests";
    /// <summary>
    /// The share is a fixed path outside Work, so Dispose leaves it behind. The constructor deletes
    /// and recreates it instead, so every fixture starts with an empty share.
    /// </summary>
    public const string Share = "/tmp/backend_tests/share";
    /// <summary>
    /// A fresh GUID folder per fixture keeps the database, the reports copy and the app copy of one
    /// run apart from any other.
    /// </summary>
    public readonly string Work = Path.Combine(Path.GetTempPath(), "backend_tests_" + Guid.NewGuid().ToString("N"));
    public readonly string App;
    readonly Process stubs;

    public StandIns()
    {
        string bin = AppDomain.CurrentDomain.BaseDirectory;
        string reports = Path.Combine(Work, "reports");
        App = Path.Combine(Work, "app");
        Directory.CreateDirectory(Path.Combine(App, "ReportFiles"));
        // Climbs four folders from the test build output to reach the sample reports kept under
        // stubs. The copy goes into Work so the extra books below don't touch the originals.
        Run("cp", "-r " + Path.Combine(bin, "../../../../stubs/sample/reports") + " " + reports, bin);
        File.WriteAllText(Path.Combine(reports, "C", "201", "FLEET3_Jul_2021_Book.pdf"), "%PDF");
        Directory.CreateDirectory(Path.Combine(reports, "C", "202"));
        File.WriteAllText(Path.Combine(reports, "C", "202", "Book.pdf"), "%PDF");
        if (Directory.Exists(Share)) Directory.Delete(Share, true);
        Directory.CreateDirectory(Share);
        // Mode 777 lets the upload account write here; the web-service upload test finds the
        // copied file owned by nobody.
        Run("chmod", "777 " + Share, bin);

        // The arguments follow Stubs.exe's order of database file, reports folder, then data
        // scripts. data.sql is resolved against bin through WorkingDirectory.
        stubs = Process.Start(new ProcessStartInfo("mono", "Stubs.exe " + Path.Combine(Work, "reliability.db") + " " + reports + " data.sql")
        {
            WorkingDirectory = bin, UseShellExecute = false, RedirectStandardOutput = true
        });
        // ReadLine blocks until Stubs prints its line, which comes after every host is open. Any
        // other first line, or null if the process ends first, stops the fixture.
        if (stubs.StandardOutput.ReadLine() != "Stand-ins ready.") throw new Exception("The stand-ins did not start.");

        // Running from this copy makes ReportFiles and the ReliabilityLog files land in App, which
        // is where the tests look for them.
        foreach (string file in new[] { "TRANSFER_FTP_PATH.exe", "TRANSFER_FTP_PATH.exe.config", "GarmetroDocAthHelper.dll", "libadvapi32.so", "libkernel32.so" })
            File.Copy(Path.Combine(bin, file), Path.Combine(App, file));
        string config = Path.Combine(App, "TRANSFER_FTP_PATH.exe.config");
        // If the config has no "Password=reliability" text, Replace changes nothing and the run
        // keeps the default pool size and timeout.
        File.WriteAllText(config, File.ReadAllText(config).Replace("Password=reliability", "Password=reliability;Max Pool Size=1;Connect Timeout=5"));
        // Run waits for the process to exit, so the tests only see a finished run.
        Run("mono", "TRANSFER_FTP_PATH.exe", App);
    }

    public static string Run(string program, string arguments, string folder)
    {
        ProcessStartInfo start = new ProcessStartInfo(program, arguments) { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true };
        // MONO_IOMAP=all makes Mono match file paths case-insensitively and accept backslashes,
        // for code that builds Windows-style paths.
        start.EnvironmentVariables["MONO_IOMAP"] = "all";
        using (Process process = Process.Start(start))
        {
            // Reading all output before WaitForExit keeps a child that fills the redirected pipe
            // from blocking forever.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output.Trim();
        }
    }

    public static string[] Query(string sql)
    {
        DataTable table = new DataTable();
        new SqlDataAdapter(sql, ConnectionString).Fill(table);
        // Each row becomes its values joined by "|". A DBNull gives an empty string, so a null
        // last column leaves a trailing "|", as in "FLEET1_Mar_2021.pdf|G|Mar|2021|".
        return table.Rows.Cast<DataRow>().Select(row => string.Join("|", row.ItemArray)).ToArray();
    }

    public void Dispose()
    {
        // Stubs.exe sleeps forever after starting, so killing the process is the only way it
        // stops.
        stubs.Kill();
        Directory.Delete(Work, true);
    }
}

public class BackendTests : IClassFixture<StandIns>
{
    readonly StandIns standIns;

    public BackendTests(StandIns standIns)
    {
        this.standIns = standIns;
    }

    /// <summary>
    /// Writes the source file into Work under the given name and builds a file-protocol helper for
    /// unit 2. A null option leaves ActionIfFileExists unset.
    /// </summary>
    GarmetroDocAthHelper Helper(string component, string file, string content, string option)
    {
        File.WriteAllText(Path.Combine(standIns.Work, file), content);
        return new GarmetroDocAthHelper
        {
            User = "tests", ComponentId = component, Ouid = "2", Protocol = "file",
            FileName = file, SourcePath = standIns.Work, ActionIfFileExists = option
        };
    }

    [Fact]
    public void ReportRunUploadsAndRecordsFinishedAndFailedReportsAndLeavesPendingOnes()
    {
        Assert.Equal("%PDF-1.4 sample report FLEET1 March 2021", File.ReadAllText(Path.Combine(StandIns.Share, "FLEET1_Mar_2021.pdf")).Trim());
        Assert.Equal("Report timed out after 600 seconds.", File.ReadAllText(Path.Combine(StandIns.Share, "FLEET1_Apr_2021.txt")).Trim());
        // The pending May report must not have been fetched into ReportFiles.
        Assert.False(File.Exists(Path.Combine(standIns.App, "ReportFiles", "FLEET1_May_2021.pdf")));
        Assert.Equal(new[] { "FLEET1_Apr_2021.pdf|E|Mar|2021|Report timed out after 600 seconds.", "FLEET1_Mar_2021.pdf|G|Mar|2021|" },
            StandIns.Query("SELECT RPTOUTPUTFILENAME, REPORT_STATUS, REPORTFOR_MONTH, REPORTFOR_YEAR, ERRORMSG FROM BASRA_REPORTS_FTP_LOG ORDER BY RPTOUTPUTFILENAME"));
    }

    [Fact]
    public void ConsolidatedRunRecordsTheBookWithFleetMonthAndYearFromItsFileName()
    {
        Assert.True(File.Exists(Path.Combine(standIns.App, "ReportFiles", "FLEET2_Jun_2021_Book.pdf")));
        Assert.Equal(new[] { "FLEET2|Jun|2021|201|1|Fleet book|CO|FLEET2_Jun_2021_Book.pdf", "FLEET3|Jul|2021|201|1|Fleet book|CO|FLEET3_Jul_2021_Book.pdf" },
            StandIns.Query("SELECT FLEET, REPORT_MONTH, REPORT_YEAR, BATCHID, VERSIONNO, REPORTNAME, REPORTSTATUS, REPORTOUTPUTFILENAME FROM BASARA_RPTCONSOLIDATE_STATUS ORDER BY FLEET"));
    }

    [Fact]
    public void AnErrorInsideARunReachesTheReliabilityLog()
    {
        // The log file names carry a varying suffix, so all matching files are read and joined
        // before searching.
        string log = string.Concat(Directory.GetFiles(standIns.App, "ReliabilityLog_*.log").Select(File.ReadAllText));
        Assert.Contains("Error encountered!", log);
        Assert.Contains("Index was outside the bounds of the array.", log);
    }

    [Fact]
    public void UploadTakesItsConfigFromTheWebServiceAndCopiesAsTheUploadAccount()
    {
        Assert.True(Helper("BASRA", "service.txt", "service", null).UploadDocument());
        Assert.Equal("nobody", StandIns.Run("stat", "-c %U " + Path.Combine(StandIns.Share, "service.txt"), standIns.Work));
    }

    [Fact]
    public void UploadTakesItsConfigFromTheDatabase()
    {
        GarmetroDocAthHelper helper = Helper("basra", "database.txt", "database", null);
        helper.IsDbCall = true;
        helper.ConnectionStringMnE = StandIns.ConnectionString;
        Assert.True(helper.UploadDocument());
        Assert.Equal("database", File.ReadAllText(Path.Combine(StandIns.Share, "database.txt")));
    }

    [Fact]
    public void UploadWritesItsLog()
    {
        GarmetroDocAthHelper helper = Helper("BASRA", "logged.txt", "logged", null);
        helper.LogEnabled = true;
        helper.Strfilepath = Path.Combine(standIns.Work, "upload.log");
        helper.UploadDocument();
        string log = File.ReadAllText(helper.Strfilepath);
        Assert.Contains("* Impersonation successful ...", log);
        Assert.Contains("Method return status : True", log);
    }

    [Fact]
    public void AnExistingFileIsOverwrittenKeptBesideOrRefusedByTheOption()
    {
        string target = Path.Combine(StandIns.Share, "same.txt");
        Helper("CHOICE", "same.txt", "first", "ov").UploadDocument();
        Helper("CHOICE", "same.txt", "second", "ov").UploadDocument();
        Assert.Equal("second", File.ReadAllText(target));
        Helper("CHOICE", "same.txt", "third", "ap").UploadDocument();
        Assert.Equal("second", File.ReadAllText(target));
        // Single also checks that exactly one kept-beside copy exists after the "ap" upload.
        Assert.Equal("third", File.ReadAllText(Directory.GetFiles(StandIns.Share, "same_*.txt").Single()));
        Exception refused = Assert.Throws<Exception>(() => Helper("CHOICE", "same.txt", "fourth", "re").UploadDocument());
        Assert.Equal("File is already exists in the Destination folder.", refused.Message);
    }

    [Fact]
    public void UploadRefusesAnUnknownAccountAMissingSourceAndAnUnknownProtocol()
    {
        // An unknown component makes UploadDocument throw rather than return false.
        Exception refused = Assert.Throws<Exception>(() => Helper("NOACCOUNT", "account.txt", "account", "ov").UploadDocument());
        Assert.Equal("User has no rights to perform the operation.", refused.Message);

        GarmetroDocAthHelper helper = Helper("BASRA", "missing.txt", "missing", null);
        File.Delete(Path.Combine(standIns.Work, "missing.txt"));
        refused = Assert.Throws<Exception>(() => helper.UploadDocument());
        Assert.Equal("Source File does not exist!", refused.Message);

        helper = Helper("BASRA", "protocol.txt", "protocol", null);
        helper.Protocol = "http";
        // An unknown protocol is the one refusal here that returns false instead of throwing, and
        // it copies nothing.
        Assert.False(helper.UploadDocument());
        Assert.False(File.Exists(Path.Combine(StandIns.Share, "protocol.txt")));
    }
}
