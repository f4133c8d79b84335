using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net.Security;
using System.ServiceModel;
using System.Web;
using System.Web.SessionState;
using LB_Addins_Updater_Application.GalleVikAddins;
using Xunit;

namespace LB_Addins_Updater_Application.Tests
{
    public class UpdaterTests
    {
        /// <summary>
        /// Each call makes a new, randomly named folder under the temp path, so runs do not see
        /// each other's files; nothing here deletes them afterwards.
        /// </summary>
        static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        }

        [Fact]
        public void TheProgramCopiesTheServedPackageIntoTheAddinFoldersAndLogsIt()
        {
            string served = NewFolder(), work = NewFolder();
            // One file holds raw bytes up to 255 and one holds text, so the byte-for-byte
            // comparison below catches a copy that alters content.
            File.WriteAllBytes(Path.Combine(served, "a.dll"), new byte[] { 0, 1, 2, 255 });
            File.WriteAllText(Path.Combine(served, "b.dll"), "add-in");
            Directory.CreateDirectory(Path.Combine(work, "Addins/x86"));
            Directory.CreateDirectory(Path.Combine(work, "Addins/x64"));
            // The log is sought beside the executable, not in the working folder, and deleted
            // first so the Contains check can only pass on a log from this run.
            string log = Path.Combine(Path.GetDirectoryName(Exe), "x86Log.txt");
            File.Delete(log);

            Assert.True(RunTheProgram(served, work, null), "the updater did not close");

            foreach (string folder in new[] { "Addins/x86", "Addins/x64" })
                foreach (string file in Directory.GetFiles(served))
                    Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(work, folder, Path.GetFileName(file))));
            // The downloaded zip must not survive a successful update.
            Assert.False(File.Exists(Path.Combine(work, "Addins/Download/Extract.zip")));
            Assert.Contains("GetAllFilesForDelete", File.ReadAllText(log));
        }

        /// <summary>
        /// CodeBase is a file URI; LocalPath turns it into the plain path passed to mono.
        /// </summary>
        static readonly string Exe = new Uri(typeof(Form1).Assembly.CodeBase).LocalPath;

        // Starts the updater against the stand-in service and presses OK in the message box titled pressOkIn, if given.
        static bool RunTheProgram(string served, string work, string pressOkIn)
        {
            // The host is opened before the updater starts and disposed only after it has exited
            // or been killed, so the service is up for the whole run.
            using (ServiceHost host = UpdateServer.Program.Start(served, ServiceUrl.WCFServiceURL))
            using (Process program = Process.Start(new ProcessStartInfo("mono", "\"" + Exe + "\"") { WorkingDirectory = work, UseShellExecute = false }))
            {
                // Waits up to 30 seconds for a window titled exactly pressOkIn, then after one
                // second sends Return to the first match; this needs an X display with xdotool.
                if (pressOkIn != null)
                    Process.Start("timeout", "30 xdotool search --sync --name ^" + pressOkIn + "$ sleep 1 key --window %1 Return");
                // A run that does not close within 60 seconds is killed and reported as false, so
                // a hung updater cannot block disposal of the host.
                bool closed = program.WaitForExit(60000);
                if (!closed) program.Kill();
                return closed;
            }
        }

        [Fact]
        public void AMissingAddinFolderAbortsTheUpdateBeforeTheDownload()
        {
            // Each pass creates only one of the two add-in folders, first leaving out x64, then
            // x86.
            foreach (string present in new[] { "Addins/x86", "Addins/x64" })
            {
                string served = NewFolder(), work = NewFolder();
                File.WriteAllText(Path.Combine(served, "a.dll"), "add-in");
                Directory.CreateDirectory(Path.Combine(work, present));

                // The updater must show a box titled Aborted, close, never create Addins/Download
                // and copy nothing into the folder that exists.
                Assert.True(RunTheProgram(served, work, "Aborted"), "the updater did not close");
                Assert.False(Directory.Exists(Path.Combine(work, "Addins/Download")));
                Assert.Empty(Directory.GetFiles(Path.Combine(work, present)));
            }
        }

        [Fact]
        public void ACopyOntoALockedAddinIsNotDropped()
        {
            string from = NewFolder(), to = NewFolder();
            File.WriteAllText(Path.Combine(from, "a.dll"), "new");
            File.WriteAllText(Path.Combine(to, "a.dll"), "old");
            // FileShare.None keeps a.dll locked while the stream is open, so the copy must fail
            // with IOException rather than skip the file.
            using (new FileStream(Path.Combine(to, "a.dll"), FileMode.Open, FileAccess.Read, FileShare.None))
                Assert.Throws<IOException>(() => new Form1().GetAllFilesForDelete(from, to));
        }

        [Fact]
        public void ACancelledUpdateShowsTheErrorInsteadOfCompleted()
        {
            Form1 form = new Form1();
            System.Windows.Forms.Control label = form.Controls["metroLabel4"];
            // The arguments are no result, no error and cancelled set to true, with a null sender.
            form.m_oWorker_RunWorkerCompleted(null, new RunWorkerCompletedEventArgs(null, null, true));
            Assert.Equal("Error occured please contact GalleVik Team", label.Text);
        }

        [Fact]
        public void GetEndpointAddressAppendsServiceNameAndSvc()
        {
            Assert.Equal(new Uri("http://localhost:8733/GalleVikAddins.svc"),
                WebServiceHelpers.GetEndpointAddress("http://localhost:8733/", "GalleVikAddins").Uri);
        }

        [Fact]
        public void DisposeClosesTheSessionProxiesAndClearsThem()
        {
            // A domain that makes an HttpContext reads its settings through System.Web from then on: give it one of its own.
            AppDomain domain = AppDomain.CreateDomain("web request", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // The proxy and context live in the other domain, so results come back only
                // through its SetData slots.
                domain.DoCallBack(DisposeInsideAWebRequest);
                // The proxy in the session must end Closed and the session entry must be cleared.
                Assert.Equal(CommunicationState.Closed, domain.GetData("proxy state"));
                Assert.Null(domain.GetData("proxyDir"));
            }
            finally { AppDomain.Unload(domain); }
        }

        static void DisposeInsideAWebRequest()
        {
            // Opening the proxy first gives Dispose an open channel to close.
            GalleVikAddinsClient proxy = new GalleVikAddinsClient();
            proxy.Open();
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
            SessionStateUtility.AddHttpSessionStateToContext(HttpContext.Current, new HttpSessionStateContainer("id",
                new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            // The session holds a dictionary from service name to proxy under the key proxyDir.
            HttpContext.Current.Session["proxyDir"] = new Dictionary<string, object> { { "GalleVikAddins", proxy } };

            WebServiceHelpers.Self.Dispose();

            // Only the state value crosses back to the test's domain, not the proxy itself.
            AppDomain.CurrentDomain.SetData("proxy state", proxy.State);
            AppDomain.CurrentDomain.SetData("proxyDir", HttpContext.Current.Session["proxyDir"]);
        }

        [Fact]
        public void CertificateCallbacksAcceptOnlyACertificateWithoutPolicyErrors()
        {
            Form1 form = new Form1();
            // Both handlers get the same cases with null sender, certificate and chain, so only
            // the policy errors decide the answer.
            foreach (RemoteCertificateValidationCallback callback in new RemoteCertificateValidationCallback[] { form.IgnoreCertificateErrorHandler, WebServiceHelpers.Self.IgnoreCertificateErrorHandler })
            {
                Assert.True(callback(null, null, null, SslPolicyErrors.None));
                // A name mismatch must be refused despite the handler's name.
                Assert.False(callback(null, null, null, SslPolicyErrors.RemoteCertificateNameMismatch));
            }
        }
    }
}
