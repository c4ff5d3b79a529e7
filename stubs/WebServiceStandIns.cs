// Stand-ins for the two web services that these machines lack: the bulk report web service
// (answers from a folder of report files, which it also serves over HTTP) and the DocAttach
// config service (answers from Int_DocAth_Get_Config_SP in the SQL Server stand-in's database).
// Program starts them with the SQL Server stand-in.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Threading;
using System.Xml.Linq;
using GarmetroDocAttachServiceProxy.GarmetroDocAttachService;

namespace Stubs
{
    [ServiceContract(Namespace = "http://tempuri.org/"), XmlSerializerFormat]
    public interface IDwBulkReportGenerationService
    {
        [OperationContract(Action = "http://tempuri.org/fetchAsyncBulkReport")]
        string fetchAsyncBulkReport(string inputXml);
    }

    /// <summary>
    /// The reports of batch B with flag F (R or C) are the files in the folder F/B of the reports
    /// folder. A file "name.error" is a failed report "name" whose error text is the file's
    /// content, a file "name.pending" one not done yet, and any other file a finished report, whose
    /// ERROR_LOG is empty.
    /// </summary>
    public class ReportServiceStandIn : IDwBulkReportGenerationService
    {
        public static string Reports;
        public static string FilesUrl;

        public string fetchAsyncBulkReport(string inputXml)
        {
            XElement input = XElement.Parse(inputXml);
            string batch = (string)input.Element("BULK_REPORT_ID");
            string flag = (string)input.Element("REPORT_FLAG");
            string folder = Path.Combine(Reports, flag, batch);
            if (!Directory.Exists(folder)) return "";
            XElement reply = new XElement("REPORTS");
            foreach (string file in Directory.GetFiles(folder).OrderBy(f => f))
            {
                string extension = Path.GetExtension(file);
                string status = extension == ".error" ? "failed" : extension == ".pending" ? "pending" : "success";
                string name = status == "success" ? Path.GetFileName(file) : Path.GetFileNameWithoutExtension(file);
                reply.Add(new XElement("REPORT",
                    new XElement("FILE_PATH", FilesUrl + flag + "/" + batch + "/" + Uri.EscapeDataString(Path.GetFileName(file))),
                    new XElement("FILE_NAME", name),
                    new XElement("BULK_REPORT_ID", batch),
                    new XElement("REPORT_NAME", Path.GetFileNameWithoutExtension(name)),
                    new XElement("ERROR_LOG", status == "failed" ? File.ReadAllText(file).Trim() : ""),
                    new XElement(flag == "C" ? "SCHEDULE_STATUS" : "STATUS", status)));
            }
            return reply.ToString();
        }

        /// <summary>
        /// Serves the files of the reports folder under FilesUrl.
        /// </summary>
        public static void ServeFiles()
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(FilesUrl);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    string file = Path.Combine(Reports, Uri.UnescapeDataString(context.Request.Url.AbsolutePath.Substring(new Uri(FilesUrl).AbsolutePath.Length)));
                    if (File.Exists(file))
                    {
                        byte[] content = File.ReadAllBytes(file);
                        context.Response.OutputStream.Write(content, 0, content.Length);
                    }
                    else context.Response.StatusCode = 404;
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }
    }

    public class DocAttachStandIn : Docattach_latestSrv
    {
        /// <summary>
        /// Runs Int_DocAth_Get_Config_SP with the request's values; with no row, every value is
        /// empty.
        /// </summary>
        public GetInt_docath_get_configserviceResponse GetInt_docath_get_configservice(GetInt_docath_get_configserviceRequest request)
        {
            Int_docath_get_configservice__hseg_In input = request.Int_docath_get_configservice__hseg_In;
            ServiceContext context = request.ServiceContext ?? new ServiceContext();
            Dictionary<string, object> parameters = new Dictionary<string, object>
            {
                { "@ctxt_ouinstance", context.OrginizationalUnit }, { "@ctxt_user", context.User }, { "@ctxt_language", 1 },
                { "@ctxt_service", "Int_docath_get_configservice" }, { "@ctxt_component", "basdocath" },
                { "@ctxt_docath_component", input.Ctxt_docath_component }, { "@servertype", input.Servertype },
                { "@dummyparam1_in", input.Dummyparam1_in }, { "@dummyparam2_in", input.Dummyparam2_in }, { "@dummyparam3_in", input.Dummyparam3_in },
                { "@dummyparam4_in", input.Dummyparam4_in }, { "@dummyparam5_in", input.Dummyparam5_in }
            };
            int count;
            ResultSet set = Database.RunProcedure("Int_DocAth_Get_Config_SP", parameters, out count).FirstOrDefault();
            object[] row = set == null ? null : set.Rows.LastOrDefault();
            Func<string, string> column = name => row == null ? "" : Convert.ToString(row[set.Columns.FindIndex(c => c.Equals(name, StringComparison.OrdinalIgnoreCase))]);
            return new GetInt_docath_get_configserviceResponse
            {
                Int_docath_get_configservice__hseg_Out = new Int_docath_get_configservice__hseg_Out
                {
                    Actioniffileexist = column("ACTIONIFFILEEXIST"), Def_dest_pat = column("DEF_DEST_PAT"), Servername = column("SERVERNAME"),
                    Subfolder = column("SUBFOLDER"), Upload_pwd = column("UPLOAD_PWD"), Upload_username = column("UPLOAD_USERNAME")
                }
            };
        }
    }

    static class Program
    {
        /// <summary>
        /// Stubs.exe database-file reports-folder [data.sql ...]: makes the database anew from the
        /// schema scripts beside the exe and the data scripts, starts every stand-in at the
        /// addresses of Stubs.exe.config, and runs until it is stopped.
        /// </summary>
        static void Main(string[] args)
        {
            string schema = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema");
            Database.Open(args[0], Directory.GetFiles(schema, "*.sql").OrderBy(f => f).Concat(args.Skip(2)));
            SqlServerStandIn.Start(int.Parse(ConfigurationManager.AppSettings["SqlPort"]));

            ReportServiceStandIn.Reports = args[1];
            ReportServiceStandIn.FilesUrl = ConfigurationManager.AppSettings["ReportFilesUrl"];
            ReportServiceStandIn.ServeFiles();
            ServiceHost reports = new ServiceHost(typeof(ReportServiceStandIn), new Uri(ConfigurationManager.AppSettings["ReportServiceUrl"]));
            reports.AddServiceEndpoint(typeof(IDwBulkReportGenerationService), new BasicHttpBinding(), "");
            reports.Open();
            ServiceHost docAttach = new ServiceHost(typeof(DocAttachStandIn), new Uri(ConfigurationManager.AppSettings["DocAttachUrl"]));
            docAttach.AddServiceEndpoint(typeof(Docattach_latestSrv), new BasicHttpBinding(), "");
            docAttach.Open();

            Console.WriteLine("Stand-ins ready.");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
