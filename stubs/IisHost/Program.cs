// Stands in for IIS, which hosts AnswerCloudServer in production and is not on these machines:
// it opens the service on localhost with basicHttpBinding and keeps it open until it is stopped.
using System;
using System.ServiceModel;
using System.Threading;
using AnswerCloudKnownObjects.Interfaces;

namespace IisHost
{
    public static class Program
    {
        public const string Address = "http://localhost:8733/AnswerCloudServer";

        public static ServiceHost Open(string address)
        {
            var host = new ServiceHost(typeof(AnswerCloudServer.AnswerCloudServer), new Uri(address));
            host.AddServiceEndpoint(typeof(IAnswerCloudServer), new BasicHttpBinding(), "");
            host.Open();
            return host;
        }

        public static void Main()
        {
            Open(Address);
            Console.WriteLine("AnswerCloudServer serves " + Address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
