// Client proxy of the DocAttach config web service (WCF), in the form that a service reference
// generates. It holds only the members that GarmetroDocAthHelper uses; the stand-in service in
// stubs/ implements the same contract.
using System.Runtime.Serialization;
using System.ServiceModel;

namespace GarmetroDocAttachServiceProxy.GarmetroDocAttachService
{
    /// <summary>
    /// ConfigurationName is the name that ClientBase matches against the contract attribute of the
    /// endpoint in the config file, so the client's endpoint entry must use this exact string.
    /// </summary>
    [ServiceContract(Namespace = "http://tempuri.org/", ConfigurationName = "GarmetroDocAttachService.Docattach_latestSrv")]
    public interface Docattach_latestSrv
    {
        /// <summary>
        /// ReplyAction "*" lets the client take the reply whatever SOAP action it carries.
        /// </summary>
        [OperationContract(Action = "http://tempuri.org/Docattach_latestSrv/GetInt_docath_get_configservice", ReplyAction = "*")]
        GetInt_docath_get_configserviceResponse GetInt_docath_get_configservice(GetInt_docath_get_configserviceRequest request);
    }

    /// <summary>
    /// With no Order set, DataContractSerializer writes and expects these members in alphabetical
    /// order. Each element is named after its property as spelled, OrginizationalUnit included.
    /// </summary>
    [DataContract(Namespace = "http://tempuri.org/")]
    public class ServiceContext
    {
        [DataMember] public string OrginizationalUnit { get; set; }
        [DataMember] public string RequestID { get; set; }
        [DataMember] public string Role { get; set; }
        [DataMember] public string User { get; set; }
    }

    [DataContract(Namespace = "http://tempuri.org/")]
    public class Int_docath_get_configservice__hseg_In
    {
        [DataMember] public string Ctxt_docath_component { get; set; }
        [DataMember] public string Servertype { get; set; }
        [DataMember] public string Dummyparam1_in { get; set; }
        [DataMember] public string Dummyparam2_in { get; set; }
        [DataMember] public string Dummyparam3_in { get; set; }
        [DataMember] public string Dummyparam4_in { get; set; }
        [DataMember] public string Dummyparam5_in { get; set; }
    }

    [DataContract(Namespace = "http://tempuri.org/")]
    public class Int_docath_get_configservice__hseg_Out
    {
        [DataMember] public string Actioniffileexist { get; set; }
        [DataMember] public string Def_dest_pat { get; set; }
        [DataMember] public string Servername { get; set; }
        [DataMember] public string Subfolder { get; set; }
        [DataMember] public string Upload_pwd { get; set; }
        [DataMember] public string Upload_username { get; set; }
    }

    /// <summary>
    /// IsWrapped puts the body members inside one element named GetInt_docath_get_configservice in
    /// the tempuri namespace, and that element is what the service matches on.
    /// </summary>
    [MessageContract(WrapperName = "GetInt_docath_get_configservice", WrapperNamespace = "http://tempuri.org/", IsWrapped = true)]
    public class GetInt_docath_get_configserviceRequest
    {
        /// <summary>
        /// ServiceContext goes in a SOAP header, not in the body, so a service reads it from the
        /// headers and may find it absent.
        /// </summary>
        [MessageHeader(Namespace = "http://tempuri.org/")]
        public ServiceContext ServiceContext;

        [MessageBodyMember(Namespace = "http://tempuri.org/", Order = 0)]
        public Int_docath_get_configservice__hseg_In Int_docath_get_configservice__hseg_In;
    }

    [MessageContract(WrapperName = "GetInt_docath_get_configserviceResponse", WrapperNamespace = "http://tempuri.org/", IsWrapped = true)]
    public class GetInt_docath_get_configserviceResponse
    {
        /// <summary>
        /// The reply body holds a single element carrying the six configuration strings.
        /// </summary>
        [MessageBodyMember(Namespace = "http://tempuri.org/", Order = 0)]
        public Int_docath_get_configservice__hseg_Out Int_docath_get_configservice__hseg_Out;
    }

    public class GetInt_docattach_save_serviceRequest
    {
    }

    public class GetInt_docattach_save_serviceResponse
    {
    }

    /// <summary>
    /// With no constructor declared, only the parameterless one exists, and ClientBase then builds
    /// the channel from the endpoint configured for this contract. Each call goes through Channel,
    /// so a faulted channel needs a new client.
    /// </summary>
    public class Docattach_latestSrvClient : ClientBase<Docattach_latestSrv>, Docattach_latestSrv
    {
        public GetInt_docath_get_configserviceResponse GetInt_docath_get_configservice(GetInt_docath_get_configserviceRequest request)
        {
            return base.Channel.GetInt_docath_get_configservice(request);
        }
    }
}
