/*
 * Declares the WCF service contract for a serial PIN pad: connect and disconnect, show text, read
 * version data, read card data with or without a PIN request, capture a PIN block, inject keys,
 * and echo text.
 */
using System.ServiceModel;

namespace VFWCFService
{
    [ServiceContract]
    public interface IVFService
    {
        [OperationContract]
        JSONMessage Connect(string comPortGlobal);

         [OperationContract]
        JSONMessage Disconnect();

         [OperationContract]
         JSONMessage DisplayText(string messageToDisplay);

         [OperationContract]
         GetVersionInfo GetVersion();

         [OperationContract]
         CardInfo GetCardDetails(string mode);

         [OperationContract]
         CardInfo CardDetails(string mode);

         [OperationContract]
         JSONMessage AcceptEncryptPin();

         [OperationContract]
         JSONMessage InjectKey(string KeyType, string inputKey);

        [OperationContract]
         JSONMessage DisplaySampleText(string messageToDisplay);

    }
}
