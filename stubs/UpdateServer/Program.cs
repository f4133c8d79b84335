// Stand-in for the add-ins update web service: hosts IGalleVikAddins at the base address given
// (its endpoint is GalleVikAddins.svc there) and answers StartDownLoading with a zip of the files
// in the folder given, made afresh at each call.
using System;
using System.IO;
using System.ServiceModel;
using System.Threading;
using Ionic.Zip;
using LB_Addins_Updater_Application.GalleVikAddins;

namespace UpdateServer
{
    public class GalleVikAddins : IGalleVikAddins
    {
        public static string Folder;

        public Stream StartDownLoading()
        {
            MemoryStream zip = new MemoryStream();
            using (ZipFile zipFile = new ZipFile())
            {
                zipFile.AddDirectory(Folder);
                zipFile.Save(zip);
            }
            zip.Position = 0;
            return zip;
        }
    }

    public static class Program
    {
        public static ServiceHost Start(string folder, string baseAddress)
        {
            GalleVikAddins.Folder = folder;
            ServiceHost host = new ServiceHost(typeof(GalleVikAddins), new Uri(baseAddress));
            BasicHttpBinding binding = new BasicHttpBinding { TransferMode = TransferMode.Streamed, MaxReceivedMessageSize = int.MaxValue };
            host.AddServiceEndpoint(typeof(IGalleVikAddins), binding, "GalleVikAddins.svc");
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            Start(args[0], args[1]);
            Console.WriteLine("Serving " + args[0] + " at " + args[1] + "GalleVikAddins.svc");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
