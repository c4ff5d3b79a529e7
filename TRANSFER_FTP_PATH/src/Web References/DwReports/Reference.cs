// SOAP client of the bulk report web service (ASMX), in the form that a web reference generates,
// with only the method that Program calls.
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;

namespace TRANSFER_FTP_PATH.DwReports
{
    [WebServiceBinding(Name = "DwBulkReportGenerationServiceSoap", Namespace = "http://tempuri.org/")]
    public partial class DwBulkReportGenerationService : SoapHttpClientProtocol
    {
        public DwBulkReportGenerationService()
        {
            this.Url = global::TRANSFER_FTP_PATH.Properties.Settings.Default.TRANSFER_FTP_PATH_DWReports_DwBulkReportGenerationService;
        }

        [SoapDocumentMethod("http://tempuri.org/fetchAsyncBulkReport", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string fetchAsyncBulkReport(string inputXml)
        {
            object[] results = this.Invoke("fetchAsyncBulkReport", new object[] { inputXml });
            return ((string)(results[0]));
        }
    }
}
