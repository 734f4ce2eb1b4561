/*
 * Serves each request by passing it through reflection to a dynamically loaded logic assembly,
 * except for two request types that are handled here. Errors from any path come back as an error
 * DataSet rather than as an exception.
 */
using System;
using System.ServiceModel;
using System.Data;
using AnswerCloudKnownObjects;
using AnswerCloudKnownObjects.Interfaces;
using AnswerCloudServer.DynamicUpdate;
using enums = AnswerCloudKnownObjects.enums;



namespace AnswerCloudServer
{

    /// <summary>
    /// Per-call instancing gives every request a fresh object, so no state survives here between
    /// calls; the loaded assembly and class instance live in DynamicInvoke's static tables instead.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    public class AnswerCloudServer : IAnswerCloudServer
    {
        public AnswerCloudServer()
        {
           
        }


        
        public DataSet GetServiceData(AnswerCloudKnownObjects.enums.RequestType RequestType, params object[] parms)
        {

            try {

                if (RequestType == AnswerCloudKnownObjects.enums.RequestType.ReloadIndexBladeCatogoryMap) {
                    AnswerCloudKnownObjects.SearchIndex.Indexes.Reload();
                    return StatUtil.OKDataset();
                }

                // Order matters: the stop request goes to the class still cached, Clear then
                // empties the tables, and the retrain call therefore loads the highest-numbered
                // DLL found at that moment.
                if (RequestType == AnswerCloudKnownObjects.enums.RequestType.UpdateClassifier) { 
                    
                    //stop the training
                    DynamicInvoke.InvokeMethod(DynamicInvoke.LastLoadedAssemblyName, "AnswerCloudService", "GetServiceData", new object[] { enums.RequestType.classifier_httpsetup, new object[] { "classifier_hotupdate_stop" } });
                    DynamicInvoke.Clear();//build new reference to new classifier code

                    //retrain with new code
                    DynamicInvoke.InvokeMethod(DynamicInvoke.LastLoadedAssemblyName, "AnswerCloudService", "GetServiceData", new object[] { enums.RequestType.TrainClassifier, parms });
                    return StatUtil.OKDataset();
                }



                return (DataSet)DynamicInvoke.InvokeMethod(DynamicInvoke.LastLoadedAssemblyName, "AnswerCloudService", "GetServiceData", new object[] { RequestType, parms });
            }

            catch (Exception ex)
            {
                return StatUtil.ErrorDataset(ex);
            }


        }



        public void DoNothing() {
            System.Threading.Thread.Sleep(1000);
        }
    }



}
