/*
 * Copies a source file to a Windows network share under an account read from configuration, and
 * logs each step to a text file. UploadDocument is the entry point. It checks the properties the
 * caller set, then calls GetConfig to load the server, destination path, subfolder, credentials
 * and overwrite option, either from a SQL stored procedure or from a WCF service. It then builds a
 * UNC destination and hands off to DocNetworkShare. DocNetworkShare logs on through advapi32,
 * impersonates that account, picks the final file name and copies the file. Log lines written
 * during impersonation are buffered and flushed after reverting.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal; 
using System.Data.SqlClient;
using System.Data;
using System.ServiceModel;
using System.ServiceModel.Channels;
using GarmetroDocAttachServiceProxy.GarmetroDocAttachService;
namespace GARMETRO.DocAth.Helper
{
    /// <summary>
    /// Callers set the properties and then call UploadDocument. The private fields carry
    /// configuration from GetConfig through UploadDocument to DocNetworkShare, so an instance holds
    /// the state of its latest upload.
    /// </summary>
    public class GarmetroDocAthHelper
    {
        #region Fields and Properties

        #region "Constants"
        /// <summary>
        /// LogonUserA uses the first pair (interactive logon, default provider) unless the IsCORS
        /// app setting is YES. In that case it uses the second pair (new-credentials logon, WINNT50
        /// provider).
        /// </summary>
        public const int LOGON32_LOGON_INTERACTIVE = 2;
        public const int LOGON32_PROVIDER_DEFAULT = 0;
        public const int LOGON_TYPE_NEW_CREDENTIALS = 9;
        public const int LOGON32_PROVIDER_WINNT50 = 3;
        #endregion "Constants"

        #region 1.0.3 StandardImpl Code Replacement

        /// <summary>
        /// InitializeClient creates this client once. The client and the four request and response
        /// objects below are then reused by every later web-service call on this instance.
        /// </summary>
        private Docattach_latestSrvClient docAttachClient;
        private GetInt_docath_get_configserviceRequest getConfigReq;
        private GetInt_docath_get_configserviceResponse getConfigRes;
        private GetInt_docattach_save_serviceRequest saveServiceReq;
        private GetInt_docattach_save_serviceResponse saveServiceRes;

        #endregion 1.0.3 StandardImpl Code Replacement

        /// <summary>
        /// Returns nonzero on success and writes the new logon token handle into phToken. The
        /// caller must close that handle with CloseHandle.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "LogonUserA")]
        public static extern int  LogonUserA(String lpszUserName,String lpszDomain,String lpszPassword,int dwLogonType, int dwLogonProvider, ref IntPtr phToken);
          
        /// <summary>
        /// Returns nonzero on success and writes a second token handle into hNewToken, which also
        /// has to be closed.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "DuplicateToken", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int DuplicateToken(IntPtr hToken, int impersonationLevel, ref IntPtr hNewToken);
         
        /// <summary>
        /// Ends any impersonation on the calling thread, so the following logon runs under the
        /// process identity.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "RevertToSelf", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool RevertToSelf();

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public extern static bool CloseHandle(IntPtr handle);

        private string _User;
        public string User
        {
            get { return _User; }
            set { _User = value; }
        }

        private string _RequestId;
        public string RequestId
        {
            get { return _RequestId; }
            set { _RequestId = value; }
        }
        
        private string _Role;
        public string Role
        {
            get { return _Role; }
            set { _Role = value; }
        }

        private string _ComponentId;
        public string ComponentId
        {
            get { return _ComponentId; }
            set { _ComponentId = value; }
        }

        private string _Ouid;
        public string Ouid
        {
            get { return _Ouid; }
            set { _Ouid = value; }
        }

        private string _Protocol;
        public string Protocol
        {
            get { return _Protocol; }
            set { _Protocol = value; }
        }

        /// <summary>
        /// Read only when InitializeClient first builds the client. Changing it afterwards does not
        /// move the existing client's endpoint.
        /// </summary>
        private string _DocAttachWebServiceURL;
        public string DocAttachWebServiceURL
        {
            get { return _DocAttachWebServiceURL; }
            set { _DocAttachWebServiceURL = value; }
        }

        private string _FileName;
        public string FileName
        {
            get { return _FileName; }
            set { _FileName = value; }
        }

        private string _SourcePath;
        public string SourcePath
        {
            get { return _SourcePath; }
            set { _SourcePath = value; }
        }

        private string _ActionIfFileExists;
        /// <summary>
        /// Expected values are ov, ap or re, as ValidateUserInput checks. GetConfig overwrites a
        /// caller-set value unless the configuration returns US. UploadDocument uses ov when the
        /// value is still empty.
        /// </summary>
        public string ActionIfFileExists
        {
            get { return _ActionIfFileExists; }
            set { _ActionIfFileExists = value; }
        }

        private string _Actual_Dest_path;
        /// <summary>
        /// If the caller leaves this blank, UploadDocument builds it from the configured server,
        /// path and subfolder. A non-blank value is used as is and the configured path is ignored.
        /// </summary>
        public string Actual_Dest_path
        {
            get { return _Actual_Dest_path; }
            set { _Actual_Dest_path = value; }
        }

        /// <summary>
        /// Configured destination path relative to the server. GetConfig fills it, and
        /// UploadDocument strips one leading slash from it.
        /// </summary>
        private string _Dest_path;

        private string _SubFolder;
        public string SubFolder
        {
            get { return _SubFolder; }
            set { _SubFolder = value; }
        }

        /// <summary>
        /// Like _Dest_path, these three fields have no public setter and are filled only by
        /// GetConfig. UploadDocument reads them to build the destination and to pass the upload
        /// credentials.
        /// </summary>
        private string _ServerName;

        private string _Upload_pwd;

        private string _Upload_UserName;

        private string _ConnectionStringMnE;
        /// <summary>
        /// Used only when IsDbCall is true. GetConfig adds an application name before connecting
        /// and masks the password before logging the string.
        /// </summary>
        public string ConnectionStringMnE
        {
            get { return _ConnectionStringMnE; }
            set { _ConnectionStringMnE = value; }
        }

        private string _strfilepath;
        /// <summary>
        /// Target file of Writelog. It must be set whenever logging is enabled, because every
        /// logged line is appended to this path.
        /// </summary>
        public string Strfilepath
        {
            get { return _strfilepath; }
            set { _strfilepath = value; }
        }

        private bool _isDbCall;
        /// <summary>
        /// Chooses how GetConfig loads configuration: true calls the stored procedure over
        /// SqlConnection, false calls the WCF service.
        /// </summary>
        public bool IsDbCall
        {
            get { return _isDbCall; }
            set { _isDbCall = value; }
        }

        private bool _logEnabled;
        /// <summary>
        /// UploadDocument switches this on when the Logging app setting is YES, but never switches
        /// it off.
        /// </summary>
        public bool LogEnabled
        {
            get { return _logEnabled; }
            set { _logEnabled = value; }
        }

        #endregion Fields and Properties

        private string bufferedLog = string.Empty;
        /// <summary>
        /// While true, Writelog buffers into bufferedLog instead of writing the file.
        /// DocNetworkShare flushes the buffer after impersonation ends.
        /// </summary>
        protected bool IsImpersonated = false;

        /// <summary>
        /// DocNetworkShare acts only on Upload. A Download request returns false without touching
        /// any file.
        /// </summary>
        private enum FileTransferType { Upload, Download }

        private void InitializeClient()
        {
            Writelog("* Initializing web client ...", _logEnabled);
            // A later call with a client already in place does nothing, so the endpoint and
            // request objects persist for the life of the instance.
            if (docAttachClient == null)
            {
                docAttachClient = new Docattach_latestSrvClient();
                // With no URL set, the generated client keeps its default endpoint address.
                if (!string.IsNullOrWhiteSpace(_DocAttachWebServiceURL))
                {
                    EndpointAddress address = new EndpointAddress(_DocAttachWebServiceURL);
                    docAttachClient.Endpoint.Address = address;
                }
                Writelog("  Docattach endpoint Address : " + docAttachClient.Endpoint.Address.Uri.AbsoluteUri, _logEnabled);

                getConfigReq = new GetInt_docath_get_configserviceRequest();
                getConfigRes = new GetInt_docath_get_configserviceResponse();
                saveServiceReq = new GetInt_docattach_save_serviceRequest();
                saveServiceRes = new GetInt_docattach_save_serviceResponse();
            }
        }//end InitializeClient()

        /// <summary>
        /// Initialized the config web service implementation object and calls the Config service bus
        /// </summary>
        public void GetConfig(string Component, string ServerType, string Dummy1, string Dummy2
            , string Dummy3, string Dummy4, string Dummy5)
        {
            // Loads the upload configuration into the private fields, from the database when
            // IsDbCall is true and from the web service otherwise. UploadDocument calls it before
            // it builds any path.
            Writelog("* Get Config method ...", _logEnabled);
            Writelog("  Component Name : " + Component, _logEnabled);
            Writelog("  OU Id : " + _Ouid, _logEnabled);
            if (_isDbCall)
            {
                Writelog("* Invoking Db Call ...", _logEnabled);
                // The DB branch ignores ServerType and the five dummy arguments. It sends fixed
                // context values, HTTP as server type and DBNull for the dummy parameters.
                SqlConnectionStringBuilder conSB = new SqlConnectionStringBuilder(_ConnectionStringMnE);
                conSB.ApplicationName = "DocAth";
                // A separate builder is used only for logging, so the real password stays in conSB
                // while the log shows asterisks.
                SqlConnectionStringBuilder logSB = new SqlConnectionStringBuilder(conSB.ConnectionString);
                if (!string.IsNullOrEmpty(logSB.Password)) logSB.Password = "*****";
                Writelog("  Database Connection string : " + logSB.ConnectionString, _logEnabled);
                using (SqlConnection cnn = new SqlConnection(conSB.ConnectionString))
                {
                    SqlCommand cmd = new SqlCommand("Int_DocAth_Get_Config_SP", cnn);
                    cmd.CommandType = CommandType.StoredProcedure;
                    #region 1.0.3 StandardImpl Code Changes
                    cmd.Parameters.Add(new SqlParameter("@ctxt_ouinstance", this.Ouid));
                    cmd.Parameters.Add(new SqlParameter("@ctxt_user", this.User));
                    cmd.Parameters.Add(new SqlParameter("@ctxt_language", 1));
                    cmd.Parameters.Add(new SqlParameter("@ctxt_service", "Int_docath_get_configservice"));
                    cmd.Parameters.Add(new SqlParameter("@ctxt_component", "basdocath"));
                    cmd.Parameters.Add(new SqlParameter("@ctxt_docath_component", Component));
                    cmd.Parameters.Add(new SqlParameter("@servertype", "HTTP"));
                    #endregion 1.0.3 StandardImpl Code Changes
                    cmd.Parameters.Add(new SqlParameter("@dummyparam1_in", DBNull.Value));
                    cmd.Parameters.Add(new SqlParameter("@dummyparam2_in", DBNull.Value));
                    cmd.Parameters.Add(new SqlParameter("@dummyparam3_in", DBNull.Value));
                    cmd.Parameters.Add(new SqlParameter("@dummyparam4_in", DBNull.Value));
                    cmd.Parameters.Add(new SqlParameter("@dummyparam5_in", DBNull.Value));
                    cmd.Parameters.Add(new SqlParameter("@M_ErrorID", SqlDbType.Int)).Direction = ParameterDirection.Output;
                    SqlDataReader configSqlReader = null;
                    cnn.Open();
                    configSqlReader = cmd.ExecuteReader();
                    // Every row overwrites the same fields, so the last row wins. With no rows,
                    // the fields keep their previous values.
                    while (configSqlReader.Read())
                    {
                        // The configured action is kept unless it is US and the caller already set
                        // one. For example, a caller value ap with configured US stays ap, while
                        // configured ov replaces ap with ov.
                        if (!(configSqlReader["ACTIONIFFILEEXIST"].ToString().ToUpper() == "US" && !string.IsNullOrEmpty(_ActionIfFileExists)))
                            _ActionIfFileExists = configSqlReader["ACTIONIFFILEEXIST"].ToString();
                        _Dest_path = configSqlReader["DEF_DEST_PAT"].ToString();
                        _ServerName = configSqlReader["SERVERNAME"].ToString();
                        _SubFolder  = configSqlReader["SUBFOLDER"].ToString();
                        _Upload_pwd = configSqlReader["UPLOAD_PWD"].ToString();
                        _Upload_UserName  = configSqlReader["UPLOAD_USERNAME"].ToString();
                    }
                    cnn.Close();
                }
                Writelog("* Get DocAttach SP Completed...", _logEnabled);
            }
            else
            {
                Writelog("* Invoking Web Service Call ...", _logEnabled);
                // The client is built on first use, so the request objects below are never null
                // here.
                InitializeClient();                
                getConfigReq.Int_docath_get_configservice__hseg_In = new Int_docath_get_configservice__hseg_In();
                getConfigReq.Int_docath_get_configservice__hseg_In.Ctxt_docath_component = Component;
                getConfigReq.Int_docath_get_configservice__hseg_In.Servertype = ServerType;
                getConfigReq.Int_docath_get_configservice__hseg_In.Dummyparam1_in = Dummy1;
                getConfigReq.Int_docath_get_configservice__hseg_In.Dummyparam2_in = Dummy2;
                getConfigReq.Int_docath_get_configservice__hseg_In.Dummyparam3_in = Dummy3;
                getConfigReq.Int_docath_get_configservice__hseg_In.Dummyparam4_in = Dummy4;
                getConfigReq.Int_docath_get_configservice__hseg_In.Dummyparam5_in = Dummy5;

                getConfigReq.ServiceContext = new ServiceContext();
                getConfigReq.ServiceContext.OrginizationalUnit = _Ouid;
                getConfigReq.ServiceContext.RequestID = RequestId;
                getConfigReq.ServiceContext.Role = Role;
                getConfigReq.ServiceContext.User = _User;

                getConfigRes = docAttachClient.GetInt_docath_get_configservice(getConfigReq);

                // Unlike the DB branch, this comparison trims the value, and an empty result makes
                // this branch throw. The DB branch leaves the empty case to UploadDocument's ov
                // default.
                if (!(getConfigRes.Int_docath_get_configservice__hseg_Out.Actioniffileexist.Trim().ToUpper() == "US" &&
                                    !string.IsNullOrEmpty(_ActionIfFileExists)))
                {
                    _ActionIfFileExists = getConfigRes.Int_docath_get_configservice__hseg_Out.Actioniffileexist;
                }
                if (string.IsNullOrEmpty(_ActionIfFileExists)) throw new Exception("Overwrite Option is not specified");
                _Dest_path = getConfigRes.Int_docath_get_configservice__hseg_Out.Def_dest_pat;
                _ServerName = getConfigRes.Int_docath_get_configservice__hseg_Out.Servername;
                _SubFolder = getConfigRes.Int_docath_get_configservice__hseg_Out.Subfolder;
                _Upload_pwd = getConfigRes.Int_docath_get_configservice__hseg_Out.Upload_pwd;
                _Upload_UserName = getConfigRes.Int_docath_get_configservice__hseg_Out.Upload_username;
                Writelog("* Invoking Web Service Completed ...", _logEnabled);
            }
        }//end GetConfig()

        /// <summary>
        /// Returns true only after a successful file-protocol copy. A protocol other than ftp or
        /// file returns false without throwing, ftp throws, and any other failure is logged and
        /// rethrown.
        /// </summary>
        public bool UploadDocument()
        {
            bool b_uploadStatus = false;
            string uploadError = "";
            string logLoc = System.Configuration.ConfigurationManager.AppSettings["Logging"];
            string validationRes;

            // The app setting can enable logging, but it never disables a LogEnabled value the
            // caller already set.
            if (!string.IsNullOrEmpty(logLoc) && logLoc.Trim().ToUpper() == "YES") _logEnabled = true;
            Writelog("***************** Start - " + DateTime.Now.ToString() + " *********************", _logEnabled);
            Writelog("******************************************************", _logEnabled);
            Writelog("* Upload document method call ...",_logEnabled);
            // These checks run before the try block, so a missing value throws without writing the
            // end banner.
            if (string.IsNullOrEmpty(_User)) throw new Exception("User name is not specified");
            if (string.IsNullOrEmpty(_ComponentId)) throw new Exception("Component Name is not specified");
            if (string.IsNullOrEmpty(_Ouid)) throw new Exception("OU Id is not specified");
            if (string.IsNullOrEmpty(_Protocol)) throw new Exception("Protocol is not specified");
            if (string.IsNullOrEmpty(_FileName)) throw new Exception("File Name is not specified");
            if (string.IsNullOrEmpty(_SourcePath)) throw new Exception("Source Path is not specified");

            try
            {
                // GetConfig must run first, because the server name, destination path, subfolder
                // and credentials used below are all filled by it.
                GetConfig(_ComponentId.Trim(), "http", string.Empty, string.Empty
                    , string.Empty, string.Empty, string.Empty);
                if (string.IsNullOrEmpty(_ServerName))
                {
                    throw new Exception("Server Name is not specified");
                }
                if (string.IsNullOrWhiteSpace(_Actual_Dest_path))
                {

	                // One leading slash is dropped so Path.Combine appends the path instead of
	                // treating it as rooted. For example, server fs01, path \docs and subfolder
	                // /inv give \\fs01\docs\inv.
	                if (_Dest_path.Length > 0)
	                {
	                    if (_Dest_path.IndexOf('\\') == 0 || _Dest_path.IndexOf('/')==0)
	                        _Dest_path = _Dest_path.Substring(1, _Dest_path.Length-1);
	                }
                	
                    // Prefixing two backslashes makes the server name the UNC host, and
                    // DocNetworkShare relies on that prefix to choose its share branch.
                    _Actual_Dest_path = Path.Combine(@"\\" + _ServerName, _Dest_path);
                    if (_SubFolder.Length > 0)
                    {
                        if (_SubFolder.IndexOf('\\') == 0 || _SubFolder.IndexOf('/') == 0) 
                            _SubFolder = _SubFolder.Substring(1, _SubFolder.Length - 1);
                                            Actual_Dest_path = Path.Combine(Actual_Dest_path, _SubFolder);
                    }
                }
                _ActionIfFileExists = String.IsNullOrEmpty(_ActionIfFileExists) ? "ov" : _ActionIfFileExists;
                Writelog("  Actual_Dest_path : " + Actual_Dest_path, _logEnabled);
                Writelog("  ActionIfFileExists : " + _ActionIfFileExists, _logEnabled);
                Writelog("  Protocol : " + Protocol, _logEnabled);
                validationRes = ValidateUserInput(Protocol, "Protocol");
                Writelog("  ValidateUserInput result : " + validationRes, _logEnabled);
                // ValidateUserInput returns S for an accepted value and otherwise a message. The
                // message is kept in uploadError and the method returns false.
                if (validationRes == "S")
                {
                    if (Protocol.Equals("ftp", StringComparison.OrdinalIgnoreCase))
                    {
                        throw new Exception("FTP sharing will be implemented later.");
                    }
                    if (Protocol.Equals("file", StringComparison.OrdinalIgnoreCase))
                    {
                        // The same file name is passed as both source and destination name, so the
                        // file keeps its name on the share unless ap adds a time stamp.
                        b_uploadStatus = DocNetworkShare(_Upload_UserName, _Upload_pwd, _SourcePath, _FileName,
                                        Actual_Dest_path, _FileName, _ActionIfFileExists, FileTransferType.Upload);
                        if (!b_uploadStatus) throw new Exception("Upload document failed.");
                        b_uploadStatus = true;
                    }
                }
                else
                {
                    uploadError = validationRes;
                }
            }
            catch (Exception err)
            {
                Writelog("  => Error Message: " + err.Message, _logEnabled);
                throw;
            }
            finally
            {
                Writelog("  Method return status : " + b_uploadStatus.ToString(), _logEnabled);
                Writelog("********************** End ***************************", _logEnabled);
            }

            return b_uploadStatus;
        }

        /// <summary>
        /// Returns S when the value is accepted, a message when it is not, and an empty string when
        /// inputType matches neither Protocol nor OverwriteOptions. A null inputString throws
        /// NullReferenceException from Trim.
        /// </summary>
        private string ValidateUserInput(string  inputString, string inputType)
        {
            string validOutput = "";
            try
            {
                if (inputType.Equals("Protocol", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (inputString.Trim().ToLower() == "ftp" || inputString.Trim().ToLower() == "file")
                    {
                        validOutput = "S";
                    }
                    else return "Please specify the proper value of Protocol. It Should be FTP/File.";
                }
                if (inputType.Equals("OverwriteOptions", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Matching is case-insensitive after trimming, so " AP " counts as ap.
                    if (inputString.Trim().ToLower() == "ov" || inputString.Trim().ToLower() == "ap" || inputString.Trim().ToLower() == "re")
                    {
                        validOutput = "S";
                    }
                    else
                    {
                        validOutput = "Please specify the proper value of OverwriteOptions. It Should be ov/ap/re.";
                    }
                }
            }
            catch (Exception Exp)
            {
                throw Exp;
            }
            return validOutput;
        }
       
        /// <summary>
        /// Copies SrcPath\SrcFileName into DestPath under the given account. It returns true only
        /// after the copy, and it throws for a missing or invalid source, a refused logon, an
        /// existing file with re, or a destination outside DestPath.
        /// </summary>
        private bool DocNetworkShare(string UserName, string Password, string SrcPath, string SrcFileName,
                                        string DestPath, string DestFileName, string OverwriteOptions, FileTransferType TransType)
        {
            bool bStatus = false;
            bool createDir = false;
            string destFilePath = string.Empty;

            try
            {
                Writelog("* DocNetworkShare() Begin ...", _logEnabled);
                // Empty credentials become null before they reach the logon call.
                UserName = string.IsNullOrEmpty(UserName) ? null : UserName;
                Password = string.IsNullOrEmpty(Password) ? null : Password;
                SrcPath = System.IO.Path.Combine(SrcPath, SrcFileName);
                Writelog("  SrcPath value : " + SrcPath, _logEnabled);
                if (TransType == FileTransferType.Upload)
                {
                    if (!IsFilePathValid(SrcPath))
                    {
                        throw new Exception("Invalid Source FilePath.");
                    }
                    // Only UNC destinations are copied. Any other destination is only checked for
                    // format, and the method returns false without copying.
                    if (DestPath.StartsWith(@"\\"))
                    {
                        string validateOPRes="";
                        Writelog("  Full user name : " + UserName, _logEnabled);
                        string domain = UserName.Substring(0, UserName.IndexOf(@"\"));
                        Writelog("  Domain name : " + domain, _logEnabled);
                        string user = UserName.Substring(UserName.IndexOf(@"\") + 1, UserName.Length - UserName.IndexOf(@"\") - 1);
                        Writelog("  User name : " + user, _logEnabled);
                        Writelog("* Impersonation begin ...", _logEnabled);
                        string IsCORS = System.Configuration.ConfigurationManager.AppSettings["IsCORS"];
                        // On success the thread runs as the upload account until undoImpersonation
                        // in the finally block below. Setting IsImpersonated right away sends
                        // later log lines to the buffer.
                        if (impersonateValidUser(domain, user, Password, IsCORS))
                        {
                            IsImpersonated = true;
                            try
                            {
                                Writelog("* Impersonation successful ...", _logEnabled);
                                if (File.Exists(SrcPath))
                                {
                                    string tempOrDestPath = "";
                                    string destFolder = DestPath;
                                    Writelog("  OverwriteOptions value : " + OverwriteOptions, _logEnabled);
                                    // For re, the check uses SrcFileName. UploadDocument passes
                                    // the same name as DestFileName, so this tests the real
                                    // target.
                                    if (OverwriteOptions.Trim().ToLower() == "re")
                                    {
                                        if (File.Exists(Path.Combine(DestPath, SrcFileName)))
                                            throw new Exception("File is already exists in the Destination folder.");
                                    }
                                    if (!string.IsNullOrEmpty(DestFileName))
                                    {
                                        tempOrDestPath = Path.Combine(DestPath, DestFileName);
                                        // With ap and an existing target, the time-stamped name
                                        // keeps the old file. Otherwise the copy below overwrites
                                        // any file of the same name.
                                        if (OverwriteOptions.Trim().ToLower() == "ap")
                                        {
                                            if (File.Exists(tempOrDestPath))
                                                DestPath = Path.Combine(DestPath, AppendTimeStamp(DestFileName));
                                            else
                                                DestPath = Path.Combine(DestPath, DestFileName);
                                        }
                                        else
                                        {
                                            DestPath = Path.Combine(DestPath, DestFileName);
                                        }
                                    }
                                    else
                                    {
                                        tempOrDestPath = Path.Combine(DestPath, SrcFileName);
                                        if (OverwriteOptions.Trim().ToLower() == "ap")
                                        {
                                            if (File.Exists(tempOrDestPath))
                                                DestPath = Path.Combine(DestPath, AppendTimeStamp(SrcFileName));
                                            else
                                                DestPath = Path.Combine(DestPath, DestFileName);
                                        }
                                        else
                                        {
                                            DestPath = Path.Combine(DestPath, SrcFileName);
                                        }
                                    }
                                    Writelog("  DestPath value : " + DestPath, _logEnabled);
                                    // destFolder still holds the folder before any file name was
                                    // joined. For example, folder \\fs01\docs with name ..\x.pdf
                                    // resolves to \\fs01\x.pdf and is rejected.
                                    if (!IsPathInsideFolder(DestPath, destFolder))
                                    {
                                        throw new Exception("Invalid Destination FilePath!");
                                    }
                                    // The option is checked only after the re check and the path
                                    // resolution above, so an invalid option fails here, before
                                    // anything is copied.
                                    validateOPRes = ValidateUserInput(OverwriteOptions, "OverwriteOptions");
                                    if (validateOPRes == "S")
                                    {
                                        destFilePath = Path.GetDirectoryName(DestPath);
                                        if (createDir && !Directory.Exists(destFilePath))
                                        {
                                            Directory.CreateDirectory(destFilePath);
                                        }
                                        // The true argument lets File.Copy replace an existing
                                        // file, which is how ov behaves.
                                        File.Copy(SrcPath, DestPath, true);
                                        FileInfo copiedFile = new FileInfo(DestPath);
                                        // File.Copy carries over the source's attributes, so a
                                        // read-only source would otherwise leave a read-only copy
                                        // on the share.
                                        if (copiedFile.IsReadOnly) copiedFile.IsReadOnly = false;

                                        bStatus = true;
                                    }
                                    else
                                    {
                                        throw new Exception(validateOPRes);
                                    }
                                    Writelog("  File upload successful ...", _logEnabled);
                                }
                                else
                                {
                                    throw new Exception("Source File does not exist!");
                                }
                            }
                            catch (Exception err)
                            {
                                throw err;
                            }
                            finally
                            {
                                // Order matters. Revert first, then clear the flag so Writelog
                                // writes to the file again, then flush the buffered lines under
                                // the original identity and empty the buffer for the next upload.
                                undoImpersonation();
                                IsImpersonated = false;
                                Writelog(bufferedLog, _logEnabled);
                                bufferedLog = string.Empty;
                            }
                        }
                        else
                        {
                            throw new Exception("User has no rights to perform the operation.");
                        }
                    }
                    else
                    {
                        if (!IsFilePathValid(DestPath))
                        {
                            throw new Exception("Invalid Destination FilePath!");
                        }
                    }
                }
            }
            catch (IOException)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
            }

            return bStatus;
        }

        /// <summary>
        /// This method looks for root folder of a given network path which is of the 
        /// syntax defined in <see cref="System.IO.Path"/> class
        /// </summary>
        /// <param name="strNWPath">Path to be checked</param>
        /// <param name="isContainsSubFolder">ref parameter to identify whether the sent path
        /// contains sub folders or not</param>
        /// <returns>nw root folder for a give network path</returns>
        private string GetNWRootFolder(string strNWPath, ref bool isContainsSubFolder)
        {
            // Splitting \\srv\share\a\b on backslashes gives two empty entries, then srv, share, a
            // and b. Six parts is more than five, so isContainsSubFolder is true and the result is
            // \\srv\share. A path with fewer than four parts makes the loop throw
            // IndexOutOfRangeException.
            string strRootPath = @"\\";
            string[] strSplitTemp = strNWPath.Split('\\');
            isContainsSubFolder = strSplitTemp.Length > 5;
            for (int cntr = 2; cntr <= 3; cntr++)
            {
                strRootPath += strSplitTemp[cntr] + '\\';
            }
            return strRootPath.TrimEnd('\\');
        }

        /// <summary>
        /// checks whether the given file path is a valid format
        /// </summary>
        /// <param name="a_path">file path</param>
        /// <returns>true if the file path is valid else false</returns>
        private bool IsFilePathValid(string a_path)
        {
            string drivePath,       //stores drive path
                    fileName;       //stores file name

            // A null path throws NullReferenceException here instead of returning false.
            if (a_path.Trim() == String.Empty)
                return false;

            try
            {
                // C:\in\a.pdf gives root C:\ and name a.pdf, so it passes. A relative a.pdf has no
                // root and C:\in\ has no file name, so both return false.
                drivePath = Path.GetPathRoot(a_path);
                fileName = Path.GetFileName(a_path);
            }
            catch (ArgumentException)
            {
                return false;
            }

            if (drivePath.Trim() == String.Empty)
                return false;

            if (fileName.Trim() == String.Empty)
                return false;

            if (drivePath.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                return false;

            if (fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                return false;

            return true;
        }

        /// <summary>
        /// checks whether the given path resolves to a location below the given folder
        /// </summary>
        /// <param name="path">path to be checked</param>
        /// <param name="folder">base folder</param>
        /// <returns>true if the path lies inside the folder else false</returns>
        private bool IsPathInsideFolder(string path, string folder)
        {
            // Adding a trailing separator to the base stops a sibling such as \\fs01\docs2\x from
            // matching \\fs01\docs. It also means the folder itself does not count as inside.
            string baseFull = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// appends time stamp to the give file name
        /// </summary>
        /// <param name="fileName">file name</param>
        /// <returns>file name with extension</returns>
        private string AppendTimeStamp(string fileName)
        {
            // report.pdf becomes report_ followed by a 17-digit local time stamp down to
            // milliseconds, then .pdf. A name without an extension gets only the suffix.
            return Path.GetFileNameWithoutExtension(fileName)
            + "_"
            + System.DateTime.Now.ToString("yyyyMMddHHmmssfff")
            + Path.GetExtension(fileName);
        }

        /// <summary>
        /// Set by impersonateValidUser on success and read by undoImpersonation. Undo may only run
        /// after a successful impersonation, otherwise this field is null.
        /// </summary>
        WindowsImpersonationContext impersonationContext;
        /// <summary>
        /// Returns true with the thread impersonating the account, or false with every opened
        /// handle closed. It fails if RevertToSelf, LogonUserA or DuplicateToken fails.
        /// </summary>
        private bool impersonateValidUser(String domain, String userName, String password, string IsCORS)
        {
            WindowsIdentity tempWindowsIdentity;
            IntPtr token = IntPtr.Zero;
            IntPtr tokenDuplicate = IntPtr.Zero;

            if (RevertToSelf())
            {
                int status = 0;
                
                if(!string.IsNullOrEmpty(IsCORS) && IsCORS.Trim().ToUpper() == "YES")
                    status = LogonUserA(userName, domain, password, LOGON_TYPE_NEW_CREDENTIALS, LOGON32_PROVIDER_WINNT50, ref token);
                else
                    status = LogonUserA(userName, domain, password, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, ref token);
                
                if (status != 0)
                {
                    if (DuplicateToken(token, 2, ref tokenDuplicate) != 0)
                    {
                        // The identity is built from the duplicated token, and impersonation
                        // continues after both tokens are closed.
                        tempWindowsIdentity = new WindowsIdentity(tokenDuplicate);
                        impersonationContext = tempWindowsIdentity.Impersonate();

                        if (impersonationContext != null)
                        {
                            // Both handles and the identity are released once the impersonation
                            // is in effect. The failure path below closes whichever handle was
                            // opened.
                            CloseHandle(token);
                            CloseHandle(tokenDuplicate);
                            tempWindowsIdentity.Dispose();
                            return true;
                         }
                    }
                }
            }
            // These checks run only on failure. A handle still at IntPtr.Zero was never opened and
            // is skipped.
            if (token != IntPtr.Zero)
                CloseHandle(token);
            if (tokenDuplicate != IntPtr.Zero)
                CloseHandle(tokenDuplicate);
            return false;
        }

        // Reverts the impersonation.
        private void undoImpersonation()
        {
            // Restores the identity the thread had before Impersonate was called in
            // impersonateValidUser.
            impersonationContext.Undo();
        }

        //write log
        private void Writelog(string Message, bool logEnabled)
        {
            // When logging is off, nothing is written or buffered. The flush in DocNetworkShare
            // then writes an empty string only if logging is on.
            if (logEnabled)
            {
                if (!IsImpersonated)
                {
                    File.AppendAllText(_strfilepath, Message + Environment.NewLine);
                }
                else
                {
                    // All lines logged while impersonated collect in one string. DocNetworkShare
                    // writes them with a single append after reverting.
                    bufferedLog = bufferedLog + Message + Environment.NewLine;
                }
            }
        }
         
    }//end class GarmetroDocAthHelper
}//end namespace GARMETRO.DocAth.Helper
