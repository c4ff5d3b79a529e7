/*
 * Runs as a one-shot batch job: it reads pending report batches from SQL Server views, asks the
 * bulk report web service for each batch's results, downloads finished files into a ReportFiles
 * folder under the startup path, and records each outcome through stored procedures. Single
 * reports are handled first, then consolidated report books. Any exception in either stage ends
 * the run and is written by ErrorLog. Each finished or failed single report is also handed to the
 * document attachment helper, and a failed one first gets a text file holding the service's error
 * message. Request XML, replies and progress all go through ReportStatus to LoggingManager.
 */
using System;
using System.IO;
using System.Data;
using System.Net;
using System.Data.SqlClient;
using System.Xml;
using System.Windows.Forms;
using GARMETRO.DocAth.Helper;

namespace TRANSFER_FTP_PATH
{
    class Program
    {
        /// <summary>
        /// Read once when the class is initialised, before Main runs. A missing connection string
        /// or app setting makes the ConnectionString or ToString access throw here, so the job
        /// stops before anything is logged.
        /// </summary>
        static string sconn = System.Configuration.ConfigurationManager.ConnectionStrings["Reliability_Connection"].ConnectionString;
        static string sFTP_Path = System.Configuration.ConfigurationManager.AppSettings["FTP_PATH"].ToString();
        /// <summary>
        /// These two are static and shared: TransferFileToFTP replaces the config values with the
        /// user name and password read from the database, and the new values stay for the rest of
        /// the process.
        /// </summary>
        static string sFTP_UserName = System.Configuration.ConfigurationManager.AppSettings["FTP_USERNAME"].ToString();
        static string sFTP_Password = System.Configuration.ConfigurationManager.AppSettings["FTP_PASSWORD"].ToString();
        /// <summary>
        /// Sent as HOST_NAME in the single-report request only.
        /// </summary>
        static string sHostName = System.Configuration.ConfigurationManager.AppSettings["HostName"].ToString();
        static void Main(string[] args)
        {
            Program pgm = new Program();
            // Called outside the try, so a database failure here is not passed to ErrorLog and
            // ends the process with an unhandled exception.
            DataTable dtReportList = pgm.GetReportList();
            try
            {
                if (dtReportList.Rows.Count > 0)
                {
                    pgm.ReportGenerate(dtReportList);
                }
                // Reached only if the single-report stage threw nothing; an exception there jumps
                // to the catch and skips consolidated reports.
                DataTable dtConsolidateReportList = pgm.GetConsolidateReportList();
                if (dtConsolidateReportList.Rows.Count > 0)
                {
                    pgm.ConsolidateReportGenerate(dtConsolidateReportList);
                }
            }

            catch (Exception ex)
            {

                // Only the first exception is logged; the rows after the failing one, and the
                // consolidated stage if not yet reached, are not processed in this run.
                pgm.ErrorLog(ex);
            }
        }


        /// <summary>
        /// batchId holds the previous row's ID, so a row is skipped when its ID equals the one just
        /// handled. Only adjacent repeats are skipped, and the service is called once per run of
        /// equal IDs. Always returns true; failures surface only as exceptions, which are not
        /// caught here and stop the loop.
        /// </summary>
        public bool ReportGenerate(DataTable dtReportList)
        {
            bool blnStatus = true;
            string batchId = "";
            string sFileLoc = "";
            string FleetNo = string.Empty;
            string ReportMonth = string.Empty;
            string sReportFileName = string.Empty;
            string sService = string.Empty;
            string UserID = string.Empty;
            string sErrorMessage = string.Empty;
            string filepath = "";

            int iLanguageID = 0;
            int iYear = 0;
            int OUINSTANCE = 0;

            if (dtReportList != null)
            {

                for (int i = 0; i < dtReportList.Rows.Count; i++)
                {
                    // These are cleared per row, but OUINSTANCE and iYear are not: when a row's
                    // OUINSTANCE or REPORT_YEAR is empty, the value from the previous batch
                    // carries over, or 0 for the first row.
                    FleetNo = "";
                    ReportMonth = "";
                    sService = "";
                    UserID = "";
                    sErrorMessage = "";
                    sReportFileName = "";
                    if (batchId != dtReportList.Rows[i]["REPORT_BatchID"].ToString())
                    {

                        batchId = dtReportList.Rows[i]["REPORT_BatchID"].ToString();
                        // An empty ID still becomes the remembered batchId, so a following row
                        // with an empty ID is also skipped by the test above.
                        if (batchId != "" && batchId != null)
                        {
                            FleetNo = dtReportList.Rows[i]["FLEETNAME"].ToString();
                            ReportMonth = dtReportList.Rows[i]["REPORT_MONTH_INT"].ToString();
                            sReportFileName = dtReportList.Rows[i]["REPORT_FILENAME"].ToString();
                            sService = "";                                
                            if (dtReportList.Rows[i]["OUINSTANCE"].ToString() != "")
                            {
                                OUINSTANCE = Convert.ToInt32(dtReportList.Rows[i]["OUINSTANCE"].ToString());
                            }
                            // Fixed at 1, matching the LANG_ID sent in the request XML.
                            iLanguageID = 1;
                            if (dtReportList.Rows[i]["REPORT_YEAR"].ToString() != "")
                            {
                                iYear = Convert.ToInt32(dtReportList.Rows[i]["REPORT_YEAR"].ToString());
                            }

                            // Convert.ToInt32 throws FormatException when REPORT_MONTH_INT is
                            // empty or not a number, which ends the whole stage through Main's
                            // catch.
                            int iReportMonth = Convert.ToInt32(ReportMonth);
                            string sReportMonth = "";

                            // Maps 1 to 12 to a three-letter name, e.g. 3 gives "Mar". Any other
                            // number leaves sReportMonth empty, and the stored procedure then
                            // receives an empty month.
                            switch (iReportMonth)
                            {
                                case 1:
                                    sReportMonth = "Jan";
                                    break;
                                case 2:
                                    sReportMonth = "Feb";
                                    break;
                                case 3:
                                    sReportMonth = "Mar";
                                    break;
                                case 4:
                                    sReportMonth = "Apr";
                                    break;
                                case 5:
                                    sReportMonth = "May";
                                    break;
                                case 6:
                                    sReportMonth = "Jun";
                                    break;
                                case 7:
                                    sReportMonth = "Jul";
                                    break;
                                case 8:
                                    sReportMonth = "Aug";
                                    break;
                                case 9:
                                    sReportMonth = "Sep";
                                    break;
                                case 10:
                                    sReportMonth = "Oct";
                                    break;
                                case 11:
                                    sReportMonth = "Nov";
                                    break;
                                case 12:
                                    sReportMonth = "Dec";
                                    break;
                            }


                            DwReports.DwBulkReportGenerationService objAsyncReport = new DwReports.DwBulkReportGenerationService();
                            // sHostName and batchId are inserted as raw text, so they must not
                            // contain XML markup characters such as < or &. REPORT_FLAG is R here
                            // and C in ConsolidateReportGenerate.
                            string inputXml = "<INPUTXML><USER_ID>admin</USER_ID><ROLE_NAME>admin</ROLE_NAME><LANG_ID>1</LANG_ID><OU_ID>2</OU_ID><SEGMENT_CODE></SEGMENT_CODE><PARTNER_NAME/><HOST_NAME>" + sHostName + "</HOST_NAME><BULK_REPORT_ID>" + batchId + "</BULK_REPORT_ID><REPORT_FLAG>R</REPORT_FLAG><CUSTOMER_NAME></CUSTOMER_NAME></INPUTXML>";

                            ReportStatus(" ");
                            ReportStatus("Report Input batch ID xml");
                            ReportStatus(inputXml);

                            // Blocks until the service replies; the reply is logged in full before
                            // it is parsed.
                            string status = objAsyncReport.fetchAsyncBulkReport(inputXml);

                            ReportStatus(" ");
                            ReportStatus("Report Output Status xml");
                            ReportStatus(status);

                            // An empty reply means nothing is processed for this batch and no
                            // database row is written.
                            if (status != "")
                            {
                                // XmlResolver is cleared before LoadXml so no external DTD or
                                // entity is fetched while parsing.
                                XmlDataDocument doc = new XmlDataDocument();
                                doc.XmlResolver = null;
                                doc.LoadXml(status);
                                // Each tag is collected across the whole reply into its own list,
                                // and the loop pairs them by position: entry m uses the m-th
                                // FILE_PATH, FILE_NAME, BULK_REPORT_ID and REPORT_NAME. Every
                                // entry must carry each tag in the same order, or values from
                                // different entries get mixed; a list shorter than STATUS yields
                                // null at that index and throws.
                                XmlNodeList Files = doc.GetElementsByTagName("FILE_PATH");
                                XmlNodeList FileNames = doc.GetElementsByTagName("FILE_NAME");
                                XmlNodeList ReportStatuses = doc.GetElementsByTagName("STATUS");
                                XmlNodeList BulkReportID = doc.GetElementsByTagName("BULK_REPORT_ID");
                                XmlNodeList ReportName = doc.GetElementsByTagName("REPORT_NAME");
                                XmlNodeList sErrorLog = doc.GetElementsByTagName("ERROR_LOG");
                                // The entry count comes from STATUS elements.
                                for (int m = 0; m < ReportStatuses.Count; m++)
                                {
                                    sErrorMessage = "";
                                    // An empty element has no child node, so Item(0) is null and
                                    // InnerText throws; every element read below but ERROR_LOG
                                    // must hold text.
                                    string sstatus = ReportStatuses[m].ChildNodes.Item(0).InnerText.Trim();

                                    // Pending entries get no file, attachment or database update.
                                    if (sstatus.ToLower() != "pending")
                                    {

                                        string FileName = FileNames[m].ChildNodes.Item(0).InnerText.Trim();
                                        string sBatchID = BulkReportID[m].ChildNodes.Item(0).InnerText.Trim();
                                        string RptName = ReportName[m].ChildNodes.Item(0).InnerText.Trim();
                                        // ERROR_LOG is read for successful entries too; an empty
                                        // or missing one reads as an empty message.
                                        string sErrorLogMessage = sErrorLog[m] == null ? "" : sErrorLog[m].InnerText.Trim();

                                        // Only the word success, in any letter case, counts as
                                        // finished; every other non-pending status goes to the
                                        // error branch.
                                        if (sstatus.ToLower() == "success")
                                        {
                                            sstatus = "G";
                                            sFileLoc = Files[m].ChildNodes.Item(0).InnerText.Trim();

                                            
                                            // Returns the ReportFiles folder, or an empty string
                                            // when sFileLoc holds neither .pdf nor .xls; in that
                                            // case nothing is downloaded and the attachment is
                                            // still attempted with an empty source path.
                                            filepath = DownloadReport(sFileLoc, FileName);
                                            ReportStatus(filepath + ":" + FileName + ":" + OUINSTANCE + ":" + FleetNo);                                                
                                            docatt_webservice(filepath, FileName, OUINSTANCE, FleetNo);
                                        }
                                        else
                                        {
                                            sstatus = "E";
                                            sErrorMessage = sErrorLogMessage;
                                            // Drops the last four characters, a dot and
                                            // three-letter extension: "Alpha_Report.pdf" gives
                                            // "Alpha_Report", and the error text goes to
                                            // ReportFiles\Alpha_Report.txt. A name shorter than
                                            // four characters throws ArgumentOutOfRangeException.
                                            string fName = FileName.Substring(0, FileName.Length - 4);
                                            string apppath = System.Windows.Forms.Application.StartupPath;
                                            // ReportFilePath throws if the name resolves outside
                                            // ReportFiles. The writer below has no append flag, so
                                            // an older .txt of the same name is replaced.
                                            string strPath = ReportFilePath(apppath, fName + ".txt");

                                            //Write file here
                                            using (TextWriter logFile = new StreamWriter(strPath))
                                            {
                                                logFile.WriteLine(sErrorMessage);
                                                logFile.Close();
                                            }

                                            // The same folder DownloadReport returns, built here
                                            // because no download happens for a failed entry.
                                            filepath = apppath + "\\ReportFiles\\";
                                            ReportStatus(filepath + ":" + fName + ":" + OUINSTANCE + ":" + FleetNo);                                                
                                            docatt_webservice(filepath, fName + ".txt", OUINSTANCE, FleetNo);
                                        }
                                        // REPORT_NAME from the reply is ignored. For
                                        // "Fleet_Mar_2021.pdf", @filename gets "Fleet_Mar_2021"
                                        // and @report_name gets "Fleet_Mar_2021.pdf".
                                        RptName = FileName.Substring(0,FileName.Length-4);

                                        // A new connection per entry. The update runs after the
                                        // file and attachment steps, so if the download or the
                                        // file write throws, this entry is never recorded.
                                        SqlConnection con = new SqlConnection(sconn);
                                        con.Open();
                                        SqlCommand rpt_com = new SqlCommand("Basra_reports_ftpupdate_sp", con);
                                        rpt_com.CommandType = CommandType.StoredProcedure;
                                        rpt_com.Parameters.Add("@ctxt_ouinstance_in", SqlDbType.Int).Value = OUINSTANCE;
                                        // UserID and sService are always empty strings at this
                                        // point.
                                        rpt_com.Parameters.Add("@ctxt_user_in", SqlDbType.VarChar).Value = UserID;
                                        rpt_com.Parameters.Add("@ctxt_language_in", SqlDbType.Int).Value = iLanguageID;
                                        rpt_com.Parameters.Add("@ctxt_service_in", SqlDbType.VarChar).Value = sService;
                                        rpt_com.Parameters.Add("@relfleetno", SqlDbType.VarChar).Value = FleetNo;
                                        rpt_com.Parameters.Add("@reportfor_month", SqlDbType.VarChar).Value = sReportMonth;
                                        rpt_com.Parameters.Add("@reportfor_year", SqlDbType.VarChar).Value = iYear;
                                        rpt_com.Parameters.Add("@filename", SqlDbType.VarChar).Value = RptName;
                                        rpt_com.Parameters.Add("@report_name", SqlDbType.VarChar).Value = RptName + FileName.Substring(FileName.Length - 4);
                                        rpt_com.Parameters.Add("@RptOutputFileName", SqlDbType.VarChar).Value = FileName;
                                        rpt_com.Parameters.Add("@errormsg", SqlDbType.VarChar).Value = sErrorMessage;
                                        rpt_com.ExecuteNonQuery();
                                        con.Close();
                                    }
                                }
                            }

                        }


                    }
                }

            }

            return blnStatus;
        }
        /// <summary>
        /// Handles report-book batches from the consolidated view: one service call per row with
        /// REPORT_FLAG C, then one stored-procedure update for each entry in the reply whose
        /// FILE_PATH has a value. Always returns true; exceptions escape to Main.
        /// </summary>
        public bool ConsolidateReportGenerate(DataTable dtReportList)
        {
            bool blnStatus = true;
            string batchId = "";
            string sFleetName = string.Empty;
            string ReportMonth = string.Empty;

            string sService = string.Empty;

            string sReportName = string.Empty;             

            int iLanguageID = 0;
            int iYear = 0;                
            int OUINSTANCE = 0;
            int iReport_book_versionno=0;

            if (dtReportList != null)
            {

                for (int i = 0; i < dtReportList.Rows.Count; i++)
                {
                    sFleetName = "";
                    ReportMonth = "";
                    sService = "";
                    
                    sReportName = "";
                    // batchId is cleared for each row, so the comparison below passes for every
                    // non-empty ID, and rows sharing an ID each send their own request; the
                    // DISTINCT query limits such repeats to rows that differ in another column.
                    batchId = "";
                    if (batchId != dtReportList.Rows[i]["rbkgen_batchID"].ToString())
                    {

                        batchId = dtReportList.Rows[i]["rbkgen_batchID"].ToString();
                        if (batchId != "" && batchId != null)
                        {
                            sFleetName = "";
                            // The month read here, like iYear, is replaced for each file from the
                            // file name below before it reaches the database.
                            ReportMonth = dtReportList.Rows[i]["rbkgen_period"].ToString();
                            sService = "";
                            sReportName = dtReportList.Rows[i]["rbkgen_report_book"].ToString();
                            // As in ReportGenerate, empty columns leave the previous row's
                            // OUINSTANCE, language, year and version number in place.
                            if (dtReportList.Rows[i]["rbd_ouinstance"].ToString() != "")
                            {
                                OUINSTANCE = Convert.ToInt32(dtReportList.Rows[i]["rbd_ouinstance"].ToString());
                            }
                            if (dtReportList.Rows[i]["Report_Language"].ToString() != "")
                            {
                                iLanguageID = Convert.ToInt32(dtReportList.Rows[i]["Report_Language"].ToString());
                            }
                            if (dtReportList.Rows[i]["rbkgen_year"].ToString() != "")
                            {
                                iYear = Convert.ToInt32(dtReportList.Rows[i]["rbkgen_year"].ToString());
                            }
                            if (dtReportList.Rows[i]["rbkgen_repbook_verno"].ToString() != "")
                            {
                                iReport_book_versionno = Convert.ToInt32(dtReportList.Rows[i]["rbkgen_repbook_verno"].ToString());
                            }                                
                            DwReports.DwBulkReportGenerationService objAsyncReport = new DwReports.DwBulkReportGenerationService();
                            // Carries only language, batch ID, flag C and an empty customer name,
                            // unlike the single-report request.
                            string inputXml = "<INPUTXML><LANG_ID>1</LANG_ID><BULK_REPORT_ID>" + batchId + "</BULK_REPORT_ID><REPORT_FLAG>C</REPORT_FLAG><CUSTOMER_NAME></CUSTOMER_NAME></INPUTXML>";
                            // batchId is reused to hold the reply XML, so the log line below
                            // labelled Batch ID prints the whole reply, not the ID.
                            batchId = objAsyncReport.fetchAsyncBulkReport(inputXml);

                            ReportStatus(" ");
                            ReportStatus("Consolidation Report Batch ID - " + batchId);

                            ReportStatus("Consolidation Report Input batch ID xml");
                            ReportStatus(inputXml);

                            ReportStatus(" ");
                            ReportStatus("Consolidation Report Output Status xml");
                            ReportStatus(batchId);

                            if (batchId != "")
                            {
                                XmlDataDocument doc = new XmlDataDocument();
                                doc.XmlResolver = null;
                                doc.LoadXml(batchId);
                                XmlNodeList Files = doc.GetElementsByTagName("FILE_PATH");
                                XmlNodeList FileNames = doc.GetElementsByTagName("FILE_NAME");
                                XmlNodeList ReportStatuses = doc.GetElementsByTagName("SCHEDULE_STATUS");
                                XmlNodeList BulkReportID = doc.GetElementsByTagName("BULK_REPORT_ID");
                                // The entry count comes from FILE_PATH elements, and entries whose
                                // FILE_PATH is empty are skipped. The other lists are read at the
                                // same index, so each entry must carry all four tags in the same
                                // order.
                                for (int m = 0; m < Files.Count; m++)
                                {
                                    if (Files[m].HasChildNodes)
                                    {
                                        string sFileLoc = Files[m].ChildNodes.Item(0).InnerText.Trim();
                                        string FileName = FileNames[m].ChildNodes.Item(0).InnerText.Trim();
                                        string sstatus = ReportStatuses[m].ChildNodes.Item(0).InnerText.Trim();
                                        string sBatchID = BulkReportID[m].ChildNodes.Item(0).InnerText.Trim();
                                        
                                        // Success in any letter case becomes CO and anything else
                                        // E; unlike single reports, the file is downloaded in both
                                        // cases and the code is passed on as @ReportStatus.
                                        if (sstatus.ToLower() == "success")
                                        {
                                            sstatus = "CO";
                                        }
                                        else
                                        {
                                            sstatus = "E";                                                
                                        }
                                        
                                        // The returned folder is not used, and URLs with neither
                                        // .pdf nor .xls download nothing.
                                        DownloadReport(sFileLoc, FileName);
                                        // The third part must be a bare integer, so the name needs
                                        // another underscore after the year:
                                        // "North_Jun_7_Book.pdf" gives fleet North, month Jun,
                                        // year 7, while "North_Jun_7.pdf" throws FormatException
                                        // on "7.pdf". Fewer than three parts throws
                                        // IndexOutOfRangeException.
                                        string[] fileNameParts = FileName.Split('_');
                                        sFleetName = fileNameParts[0];
                                        ReportMonth = fileNameParts[1];
                                        iYear = Convert.ToInt32(fileNameParts[2]);

                                        SqlConnection con = new SqlConnection(sconn);
                                        con.Open();
                                        SqlCommand rpt_com = new SqlCommand("BASARA_Status_Update_Tool_SP", con);
                                        rpt_com.CommandType = CommandType.StoredProcedure;
                                        rpt_com.Parameters.Add("@ctxt_ouinstance", SqlDbType.Int).Value = OUINSTANCE;
                                        rpt_com.Parameters.Add("@ctxt_service", SqlDbType.VarChar).Value = sService;
                                        rpt_com.Parameters.Add("@ctxt_language", SqlDbType.Int).Value = iLanguageID;
                                        rpt_com.Parameters.Add("@Fleet", SqlDbType.VarChar).Value = sFleetName;
                                        rpt_com.Parameters.Add("@Month", SqlDbType.VarChar).Value = ReportMonth;
                                        rpt_com.Parameters.Add("@year", SqlDbType.Int).Value = iYear;
                                        // int.Parse throws if the reply's BULK_REPORT_ID is not a
                                        // plain integer, ending the stage.
                                        rpt_com.Parameters.Add("@BatchID", SqlDbType.Int).Value = int.Parse(sBatchID);
                                        rpt_com.Parameters.Add("@Versionno", SqlDbType.Int).Value = iReport_book_versionno;                                            
                                        rpt_com.Parameters.Add("@ReportName", SqlDbType.VarChar).Value = sReportName;
                                        rpt_com.Parameters.Add("@ReportStatus", SqlDbType.VarChar).Value = sstatus;
                                        rpt_com.Parameters.Add("@ReportOutputFileName", SqlDbType.VarChar).Value = FileName;
                                        // Report file name and group ID are always sent empty from
                                        // this path.
                                        rpt_com.Parameters.Add("@ReportFileName", SqlDbType.VarChar).Value = "";
                                        rpt_com.Parameters.Add("@ReportGroupID", SqlDbType.VarChar).Value = "";                                            
                                        rpt_com.ExecuteNonQuery();
                                        con.Close();
                                    }
                                }
                            }

                        }
                    }
                }

            }

            return blnStatus;
        }
        /// <summary>
        /// Returns every column of the view for rows with a batch ID. ReportGenerate reads
        /// REPORT_BatchID, FLEETNAME, REPORT_MONTH_INT, REPORT_FILENAME, OUINSTANCE and REPORT_YEAR
        /// by name, so those columns must exist. With no ORDER BY, the row order, and so which
        /// equal batch IDs sit next to each other, is whatever the server returns.
        /// </summary>
        private DataTable GetReportList()
        {
            SqlConnection con = new SqlConnection(sconn);
            con.Open();
            SqlCommand cmdGetAdminParams = new SqlCommand("SELECT * FROM BASRA_REPORTNAME_FTP_VW where report_batchid is not null", con);
            cmdGetAdminParams.CommandType = CommandType.Text;
            SqlDataAdapter da = new SqlDataAdapter(cmdGetAdminParams);
            DataTable dt = new DataTable();
            da.Fill(dt);
            con.Close();
            return dt;

        }

        /// <summary>
        /// DISTINCT over the seven columns ConsolidateReportGenerate reads, so a batch ID repeats
        /// only when another of these columns differs.
        /// </summary>
        private DataTable GetConsolidateReportList()
        {
            SqlConnection con = new SqlConnection(sconn);
            con.Open();
            SqlCommand cmdGetAdminParams = new SqlCommand("SELECT distinct rbd_ouinstance,Report_Language,rbkgen_period,rbkgen_year,rbkgen_report_book,rbkgen_batchID,rbkgen_repbook_verno FROM basara_RptConsolidate_Tool_VW", con);
            cmdGetAdminParams.CommandType = CommandType.Text;
            SqlDataAdapter da = new SqlDataAdapter(cmdGetAdminParams);
            DataTable dt = new DataTable();
            da.Fill(dt);
            con.Close();
            return dt;

        }

        /// <summary>
        /// The match is a case-sensitive substring test anywhere in the URL, so ".xlsx" also
        /// qualifies and ".PDF" does not. The file is saved under sFileName in ReportFiles.
        /// </summary>
        public string DownloadReport(string reportUrl, string sFileName)
        {
            string saveFilePath = "";
            string filepath = "";

            if ((reportUrl.IndexOf(".pdf") != -1) || (reportUrl.IndexOf(".xls") != -1))
            {
                string apppath = System.Windows.Forms.Application.StartupPath;
                saveFilePath = ReportFilePath(apppath, sFileName);
                filepath = apppath + "\\ReportFiles\\";
                // The ReportFiles folder must already exist, since nothing here creates it.
                Download(reportUrl, saveFilePath);

                return filepath;
            }
            return filepath;
        }

        /// <summary>
        /// Builds the path by concatenation and then compares full paths: "..\a.pdf" resolves to
        /// the startup folder itself and throws. baseDir keeps its trailing backslash, so a sibling
        /// folder whose name merely starts with ReportFiles fails the prefix test. The exception is
        /// not caught by its callers and reaches Main, ending the run.
        /// </summary>
        private static string ReportFilePath(string apppath, string sFileName)
        {
            string reportPath = apppath + "\\ReportFiles\\" + sFileName;
            string baseDir = Path.GetFullPath(apppath + "\\ReportFiles\\");
            if (!Path.GetFullPath(reportPath).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("Report file name resolves outside the ReportFiles folder: " + sFileName);
            }
            return reportPath;
        }

        public static void Download(string strURLFileandPath, string strFileSaveFileandPath)
        {
            using (var client = new WebClient())
            {
                // Backslashes become double forward slashes before the request, e.g. "a\b.pdf"
                // becomes "a//b.pdf". Errors from WebClient are not caught here.
                client.DownloadFile(strURLFileandPath.Replace("\\", "//"), strFileSaveFileandPath);
            }
        }


        /// <summary>
        /// Uploads one local file over FTP using the first row of the FTP settings table for
        /// server, base path and credentials; the sFTP_Path argument is overwritten before use.
        /// Returns false after an exception while streaming, unless the response check below sets
        /// it back to true.
        /// </summary>
        private bool TransferFileToFTP(string sFileName,string sFTP_Path)
        {
            bool flag = true;
            SqlConnection con = new SqlConnection(sconn);
            con.Open();
            SqlCommand cmdFTP = new SqlCommand("SELECT 'ftp://'+DFSET_FTP_SERVERNAME as ServerName,DFSET_DEST_PATH  as PATH,DFSET_UPLOADUSR_NAME,DFSET_UPLOADUSR_PWD FROM da_dfset_def_setting", con);
            cmdFTP.CommandType = CommandType.Text;
            SqlDataAdapter da = new SqlDataAdapter(cmdFTP);
            DataTable dt = new DataTable();
            da.Fill(dt);
            con.Close();
            if (dt != null)
            {
                sFTP_Path = dt.Rows[0]["ServerName"].ToString();
                string ftpfilpath = dt.Rows[0]["PATH"].ToString();
                int length = ftpfilpath.Length;

                // Gives the base path one slash at each end in the common cases: "reports" becomes
                // "/reports/", "reports//" becomes "/reports/", "//reports/" becomes "/reports/".
                // Only one duplicate is removed at each end, and an empty path or a lone "/" makes
                // the index checks throw IndexOutOfRangeException.
                if (ftpfilpath[length - 1] == '/')
                {
                    if (ftpfilpath[length - 1] == ftpfilpath[length - 2])
                    {
                        ftpfilpath = ftpfilpath.Remove(ftpfilpath.Length - 1);
                    }
                }
                else
                {
                    ftpfilpath += "/";
                }


                if (ftpfilpath[0] == '/')
                {
                    if (ftpfilpath[0] == ftpfilpath[1])
                    {
                        ftpfilpath = ftpfilpath.Substring(1);
                    }
                }
                else
                { ftpfilpath = "/" + ftpfilpath; }


                ftpfilpath = sFTP_Path + ftpfilpath;


                sFTP_UserName = dt.Rows[0]["DFSET_UPLOADUSR_NAME"].ToString();
                sFTP_Password = dt.Rows[0]["DFSET_UPLOADUSR_PWD"].ToString();
                // Reopens the same connection object for the folder lookup. ExecuteScalar returns
                // null when no row matches, and Convert.ToString turns that into an empty string.
                con.Open();

                SqlCommand cmdFtpFolder = new SqlCommand("SELECT DFFLD_DEST_PATH FROM DA_DFFLD_DEF_FOLDER WHERE DFFLD_COMP_NAME='BASARA'", con);
                cmdFtpFolder.CommandType = CommandType.Text;
                string folder = Convert.ToString(cmdFtpFolder.ExecuteScalar());
                con.Close();
                if (folder != "")
                {
                    sFTP_Path = ftpfilpath + folder + "/";
                }

                FileInfo objFile = new FileInfo(sFileName);
                FtpWebRequest objFTPRequest = (FtpWebRequest)WebRequest.Create((sFTP_Path) + objFile.Name); //you can use here also sFTP_Path(ftp://servername/folder/) to store individual files
                objFTPRequest.Method = WebRequestMethods.Ftp.UploadFile;
                objFTPRequest.Credentials = new NetworkCredential(sFTP_UserName, sFTP_Password);
                // ContentLength is taken from the local file before reading, so the file must not
                // change size during the upload.
                objFTPRequest.ContentLength = objFile.Length;
                objFTPRequest.Proxy = null;

                FileStream oFileStream = objFile.OpenRead();
                // Copies in 2048-byte chunks until Read returns 0.
                int intBufferLength = 2048;
                byte[] arrFileBuffer = new byte[intBufferLength];
                int intreadBytes;
                Stream reqStrm = null;
                try
                {
                    reqStrm = objFTPRequest.GetRequestStream();
                    intreadBytes = oFileStream.Read(arrFileBuffer, 0, intBufferLength);
                    while (intreadBytes != 0)
                    {
                        reqStrm.Write(arrFileBuffer, 0, intreadBytes);
                        intreadBytes = oFileStream.Read(arrFileBuffer, 0, intBufferLength);
                    }
                    reqStrm.Close();
                    oFileStream.Close();

                }
                catch (WebException ex_web)
                {
                    // The FTP server's status text is logged as its own line, apart from the
                    // exception details.
                    string strResult = ((FtpWebResponse)ex_web.Response).StatusDescription;

                    ErrorLog(ex_web);
                    ReportStatus(strResult);
                    flag = false;
                }

                catch (Exception ex)
                {
                    ErrorLog(ex);
                    flag = false;
                }
                finally
                {
                    // Closes the streams again even after the normal close in the try; closing a
                    // closed stream has no further effect.
                    if (reqStrm != null) reqStrm.Close();
                    oFileStream.Close();
                }

                // The response is requested after the finally block on every path, outside any
                // try.
                FtpWebResponse response = (FtpWebResponse)objFTPRequest.GetResponse();
                string sRspnStatus = response.StatusDescription;
                response.Close();
                if (sRspnStatus == "sucess")
                {
                    flag = true;
                }
                return flag;
            }
            ReportStatus("FTP Details not found");
            return false;

        }

        /// <summary>
        /// Probes a directory URL with a PWD request. Any WebException yields false, while other
        /// exceptions propagate to the caller.
        /// </summary>
        public bool FtpDirectoryExists(string directoryPath, string ftpUser, string ftpPassword)
        {
            bool IsExists = true;
            try
            {
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(directoryPath);
                request.Proxy = null;
                request.Credentials = new NetworkCredential(ftpUser, ftpPassword);
                request.Method = WebRequestMethods.Ftp.PrintWorkingDirectory;
                FtpWebResponse response = (FtpWebResponse)request.GetResponse();
            }
            catch (WebException)
            {
                IsExists = false;
            }
            return IsExists;
        }


        /// <summary>
        /// Hands one local file to the document attachment helper: spath is the folder and
        /// sFileName the name within it, the OU instance goes in as Ouid and the fleet as
        /// RequestId. Any exception is logged and swallowed, so ReportGenerate still runs its
        /// database update when the attachment fails.
        /// </summary>
        public void docatt_webservice(string spath, string sFileName, int iOuinstance, string sFleet)
        {
            string ComponentID = "BASRA";
            
            GarmetroDocAthHelper Obj_GarmetroDocAthHelper = new GarmetroDocAthHelper();
            
            try
            {
                Obj_GarmetroDocAthHelper.ActionIfFileExists = "OV";
                Obj_GarmetroDocAthHelper.Actual_Dest_path = "";
                Obj_GarmetroDocAthHelper.ComponentId = ComponentID;
                Obj_GarmetroDocAthHelper.DocAttachWebServiceURL = "";
                Obj_GarmetroDocAthHelper.FileName = sFileName;
                Obj_GarmetroDocAthHelper.Ouid = Convert.ToString(iOuinstance);
                Obj_GarmetroDocAthHelper.Protocol = "file";
                Obj_GarmetroDocAthHelper.RequestId = sFleet;
                Obj_GarmetroDocAthHelper.Role = "";
                Obj_GarmetroDocAthHelper.SourcePath = spath;
                Obj_GarmetroDocAthHelper.SubFolder = "";
                Obj_GarmetroDocAthHelper.User = "dmuser";
                Obj_GarmetroDocAthHelper.LogEnabled = false;
                Obj_GarmetroDocAthHelper.GetConfig("basra", "http", "", "", "", "", "");
                Obj_GarmetroDocAthHelper.UploadDocument();
            }
            catch (Exception ex)
            {
                this.ErrorLog(ex);
            }
        }

        /// <summary>
        /// Every progress line goes to the hourly log file through LoggingManager; an I/O error
        /// there is not caught here.
        /// </summary>
        public void ReportStatus(string sMessage)
        {
            LoggingManager.Write(sMessage);
        }

        /// <summary>
        /// Builds one entry: the current time, then each exception in the InnerException chain from
        /// outermost to innermost, each after a line of asterisks with its message and stack trace.
        /// </summary>
        public void ErrorLog(Exception ex)
        {
            string strErrorMsg = System.DateTime.Now.ToString() + " Error encountered!" + System.Environment.NewLine;

            do
            {
                strErrorMsg += System.Environment.NewLine + System.Environment.NewLine + "*****************************************************" + System.Environment.NewLine + ex.Message + System.Environment.NewLine + System.Environment.NewLine + ex.StackTrace;
                ex = ex.InnerException;
            } while (ex != null);

            //Call a method to write the error log
            ReportStatus(strErrorMsg);


        }
    }
}
