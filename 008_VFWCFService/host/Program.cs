using System;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading;

namespace VFWCFService
{
    /// <summary>Hosts VFService as a REST service on http://localhost:Port/ (Port in App.config).</summary>
    public static class Program
    {
        public static void Main()
        {
            var host = new WebServiceHost(new VFService(), new Uri("http://localhost:" + ConfigurationManager.AppSettings["Port"] + "/"));
            host.Description.Behaviors.Find<ServiceBehaviorAttribute>().InstanceContextMode = InstanceContextMode.Single;
            var endpoint = host.AddServiceEndpoint(typeof(IVFService), new WebHttpBinding { HostNameComparisonMode = HostNameComparisonMode.Exact }, "");
            // Mono reads WebInvoke from the operation's method: the attributes are on the class's.
            foreach (var operation in endpoint.Contract.Operations)
                operation.SyncMethod = typeof(VFService).GetMethod(operation.SyncMethod.Name);
            host.Open();
            Console.WriteLine("VFService listening on " + host.BaseAddresses[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
