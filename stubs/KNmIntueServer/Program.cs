// Stand-in for the Kactus app server: KNmIntueServer.exe PORT hosts KNmIntueWCF at
// net.tcp://localhost:PORT/KNmIntueWCF on a SQLite file made afresh from kactus.sql at each start.
using System;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;

namespace KNmIntueServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string pStArchivo = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "kactus.db");
            File.Delete(pStArchivo);
            KNmIntueWCF.g_StConexion = "Data Source=" + pStArchivo;
            KNmIntueWCF.Ejecutar(KNmIntueWCF.Comando(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "kactus.sql")), null, 0));

            var host = new ServiceHost(typeof(KNmIntueWCF));
            host.AddServiceEndpoint(typeof(KNmIntueBD.ServiceReference.IKNmIntueWCF), new NetTcpBinding(SecurityMode.Transport),
                "net.tcp://localhost:" + args[0] + "/KNmIntueWCF");
            host.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
            host.Open();
            Console.WriteLine(host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
