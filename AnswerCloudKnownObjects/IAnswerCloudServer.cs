/*
 * WCF contract of the server: one entry point taking a request type and loose parameters, plus a
 * no-op call.
 */
using System.Data;
using System.ServiceModel;
using AnswerCloudKnownObjects.enums;

namespace AnswerCloudKnownObjects.Interfaces
{
    [ServiceContract]
    public interface IAnswerCloudServer
    {
        [OperationContract]
        DataSet GetServiceData(RequestType RequestType, params object[] parms);

        [OperationContract]
        void DoNothing();
    }
}
