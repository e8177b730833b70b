/*
 * Sends a connectivity test request to every region known to ServiceFactory and reports which
 * regions did not answer successfully. TestCommunicationForAllRegions walks the region list in
 * configuration order and gets each region's RPC message handler from MessageHandlerFactory. It
 * then sends each handler a request whose body is the JSON built by CreateTestCommunicationBody.
 * The calls run one after another on the calling thread.
 */
using Newtonsoft.Json;
using Zalritro.PSM.Core.Interfaces;
using Zalritro.RemoteProcess.Messaging;
using Zalritro.RemoteProcess.Messaging.RequestTypes;
using Zalritro.RemoteProcess.SDD.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalritro.RPM.Client.Factory
{
    /// <summary>
    /// A class that will test the comunication to the Machine Host for all the configured regions.
    /// </summary>
    public class CommunicationTester
    {
        static public List<string> TestCommunicationForAllRegions(int iMachineId, string sCustomerId)
        {
            List<string> lstFailedRegions = new List<string>();
            List<string> lstRegions = ServiceFactory.Instance.GetRegions();

            foreach (string region in lstRegions)
            {
                // Every listed region has a container because ServiceFactory adds the region and
                // its container in the same loop, but the handler still has to be registered in
                // that region's Unity configuration.
                IMessageHandler<RpcMessageRequest, RpcMessageResponse> messageHandler = MessageHandlerFactory.GetClient(region);
                RpcMessageRequest msgRequest = new RpcMessageRequest()
                {
                    Body = CreateTestCommunicationBody(iMachineId, sCustomerId),
                    Header = new Messaging.RPC.RpcHeader() { Action = "3CC6E98E-0AE7-48CA-8DDB-3FD402F546E5" }
                };
                RpcMessageResponse response = messageHandler.HandleMessage(msgRequest);
                // A null response, a null Result or IsSuccessfull being false all count as a
                // failure, while an exception from HandleMessage is not caught here and ends the
                // whole loop.
                if (response == null || response.Result == null || response.Result.IsSuccessfull == false)
                {
                    lstFailedRegions.Add(region);
                }
            }

            // Empty when every region succeeds or when no regions are configured.
            return lstFailedRegions;
        }

        /// <summary>
        /// Creating the Body with the data needed from the comunication tester.
        /// </summary>
        /// <param name="iMachineId"></param>
        /// <param name="sCustomerId"></param>
        /// <returns></returns>
        static private string CreateTestCommunicationBody(int iMachineId, string sCustomerId)
        {
            ConnectivityTestRequest oConnectivityTestRequest = new ConnectivityTestRequest()
            {
                MachineID = iMachineId,
                CustomerID = sCustomerId
            };
            // For example, machine 5 and customer "C1" serialize to JSON carrying MachineID 5 and
            // CustomerID "C1".
            return JsonConvert.SerializeObject(oConnectivityTestRequest);
        }
    }
}
