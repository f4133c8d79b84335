/*
 * A Windows Forms updater that starts a background worker on load, downloads a zip stream from the
 * add-ins service, extracts it into staging folders beside the executable and copies the extracted
 * top-level files into the x86 and, on a 64-bit OS, x64 target folders from app settings. The
 * worker runs DoUpdateFiles first and then animates the progress bar for about ten seconds.
 * Failures inside DoUpdateFiles are shown, logged and turned into a cancellation request, which
 * the progress loop picks up so the completion handler shows errorMsg instead of "Completed".
 * Steps are gathered in the log builder and appended to a text file when the service client is
 * closed.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Net;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using Ionic.Zip;
using System.Configuration;
using System.ServiceModel;
using System.Threading;
using LB_Addins_Updater_Application.GalleVikAddins;

namespace LB_Addins_Updater_Application
{
    public class Form1 : MetroFramework.Forms.MetroForm
    {
        private System.ComponentModel.BackgroundWorker m_oWorker;

        #region variabledeclaration

        /// <summary>
        /// Read once when the form is constructed; a missing key makes the indexer return null, so
        /// ToString throws and the form cannot be created.
        /// </summary>
        private string source = ConfigurationManager.AppSettings["source"].ToString();
        private string x86 = ConfigurationManager.AppSettings["x86"].ToString();
        private string x64 = ConfigurationManager.AppSettings["x64"].ToString();
        /// <summary>
        /// Staging folders beside the executable; DoUpdateFiles deletes them before each run so
        /// only the new archive's content is copied on.
        /// </summary>
        private string ServerMapPathx86 = Path.GetDirectoryName(Application.ExecutablePath) + "\\x86";
        private string ServerMapPathx64 = Path.GetDirectoryName(Application.ExecutablePath) + "\\x64";
        /// <summary>
        /// Shown by the completion handler on failure; only GetAllFilesForDelete replaces it, so
        /// other failures show this default text.
        /// </summary>
        private string errorMsg = "Error occured please contact GalleVik Team";
        #endregion

        #region addinservice
        /// <summary>
        /// Step markers, written out only in DoUpdateFiles' finally block when the service client
        /// was opened or faulted.
        /// </summary>
        private StringBuilder log = new StringBuilder();
        GalleVikAddinsClient serviceAddins = new GalleVikAddinsClient();
        #endregion

        public Form1()
        {
            InitializeComponent();
         
            // ReportProgress needs WorkerReportsProgress and CancelAsync needs
            // WorkerSupportsCancellation; without these flags both calls throw
            // InvalidOperationException.
            m_oWorker = new System.ComponentModel.BackgroundWorker();
            m_oWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(m_oWorker_DoWork);
            m_oWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(m_oWorker_ProgressChanged);
            m_oWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(m_oWorker_RunWorkerCompleted);
            m_oWorker.WorkerReportsProgress = true;
            m_oWorker.WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// Used as the process-wide TLS callback; it accepts a server certificate only when the
        /// policy reports no errors at all.
        /// </summary>
        public bool IgnoreCertificateErrorHandler(object sender, X509Certificate certificate,X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }
        private void Form1_Load(object sender, EventArgs e)
        {
            m_oWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Copies 256 bytes per read until Read returns 0, then closes both streams, which flushes
        /// the local zip file before ZipFile.Read opens it.
        /// </summary>
        private void ReadWriteStream(Stream readStream, Stream writeStream)
        {
            int bufferSize = 256;
            byte[] bytes = new byte[bufferSize];
            int readSize  = readStream.Read(bytes, 0, bufferSize);
            while (readSize > 0)
            {
               writeStream.Write(bytes, 0, readSize);
               readSize = readStream.Read(bytes, 0, bufferSize);
            }
            readStream.Close();
            writeStream.Close();
        }
        /// <summary>
        /// Copies each top-level file of SourcePath into DestinationPath, overwriting existing
        /// files; subfolders are not copied. Any failure stores its message in errorMsg and is
        /// rethrown to DoUpdateFiles.
        /// </summary>
        public void GetAllFilesForDelete(string SourcePath, string DestinationPath)
        {
            try
            {
                string[] files = Directory.GetFiles(SourcePath);
                DirectoryInfo dirInfo = new DirectoryInfo(SourcePath);
                FileInfo[] fileInfos = dirInfo.GetFiles();
                for (int i = 0; i < files.Length; i++)
                {
                    File.Copy(files[i], DestinationPath + "\\" + fileInfos[i].Name, true);
                }
                log.Append("GetAllFilesForDelete " + Environment.NewLine);
            }
            catch (Exception ex)
            {
                errorMsg = ex.Message;
                throw;
            }
        }
        #region download
        public void DoUpdateFiles()
        {
            log.Append("DoUpdateFiles " + Environment.NewLine);
            try
            {
                 // Removing the staging folders means files left over from an earlier run cannot
                 // be copied to the targets again.
                 if (Directory.Exists(ServerMapPathx86))
                {
                    Directory.Delete(ServerMapPathx86,true);
                }
                if (Directory.Exists(ServerMapPathx64))
                {
                    Directory.Delete(ServerMapPathx64, true);
                }
                if (!Directory.Exists(x86))
                {
                    MessageBox.Show(x86 + "  Path does not exist", "Aborted", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    this.Close();
                    return;
                }

                if (!Directory.Exists(x64))
                {
                    Directory.CreateDirectory(x64);
                    MessageBox.Show(x64 + "  Path does not exist", "Aborted", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    this.Close();
                    return;
                }

                Stream instream = null;
                // Set before the first service call so the HTTPS handshake for StartDownLoading
                // goes through this check.
                System.Net.ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(this.IgnoreCertificateErrorHandler);
                serviceAddins.ClientCredentials.UserName.UserName = ConfigurationManager.AppSettings["UpdateServiceUserName"];
                serviceAddins.ClientCredentials.UserName.Password = ConfigurationManager.AppSettings["UpdateServicePassword"];
                instream = serviceAddins.StartDownLoading();
                log.Append("StartDownLoading " + Environment.NewLine);
                 if (!Directory.Exists(source))
                {
                    Directory.CreateDirectory(source);
                }
                // The old archive is removed first because FileMode.OpenOrCreate would keep
                // trailing bytes of a longer previous file and corrupt the zip.
                if (File.Exists(source + @"\Extract.zip"))
                {
                    File.Delete(source + "\\Extract.zip");
                }
                string filepath = source + "\\Extract.zip";
                FileStream localFile = new FileStream(filepath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                ReadWriteStream(instream, localFile);
                log.Append("ReadWriteStream " + Environment.NewLine);
                // On a 64-bit OS the same archive is extracted twice, once per staging folder, so
                // both target folders get identical files.
                if (Environment.Is64BitOperatingSystem)
                {
                    using (ZipFile zipFile = ZipFile.Read(source + "\\Extract.zip"))
                    {
                        zipFile.ExtractAll(ServerMapPathx86, ExtractExistingFileAction.OverwriteSilently);
                        zipFile.ExtractAll(ServerMapPathx64, ExtractExistingFileAction.OverwriteSilently);
                        GetAllFilesForDelete(ServerMapPathx86, x86);
                        GetAllFilesForDelete(ServerMapPathx64, x64);
                    }
                    log.Append("zip1 " + Environment.NewLine);
                }
                else
                {
                    using (ZipFile zipFile = ZipFile.Read(source + "\\Extract.zip"))
                    {
                        zipFile.ExtractAll(ServerMapPathx86, ExtractExistingFileAction.OverwriteSilently);
                        GetAllFilesForDelete(ServerMapPathx86, x86);
                    }
                 }
                if (File.Exists(source + "\\Extract.zip"))
                {
                    File.Delete(source + "\\Extract.zip");
                }
            }
            catch (Exception ex)
            {
                // Exceptions are swallowed here; CancelAsync makes the DoWork loop set e.Cancel on
                // its first pass, which routes completion to the failure branch. The log path is
                // the x86 staging path with "Log.txt" appended directly, so it names a file beside
                // that folder.
                MessageBox.Show(ex.Message);
                m_oWorker.CancelAsync();
                File.AppendAllText(ServerMapPathx86 + "Log.txt",ex.ToString());
            }
            finally
            {
                // A faulted WCF channel throws on Close, so it is aborted instead; a client never
                // opened is left alone and the log is not written.
                if (serviceAddins.State == CommunicationState.Opened ||serviceAddins.State == CommunicationState.Faulted)
                {
                    log.Append("serviceAddins close " + Environment.NewLine);
                    if (serviceAddins.State == CommunicationState.Faulted)
                        serviceAddins.Abort();
                    else
                        serviceAddins.Close();
                    File.AppendAllText(ServerMapPathx86 + "Log.txt", log.ToString());
                }
            }
        }
        #endregion
        #region BgWorker

        public void m_oWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // Success needs both no cancellation and no exception escaping DoWork.
            if (!e.Cancelled && e.Error == null)
            {
                metroLabel4.Text = "Completed";
                // DoEvents paints "Completed" before the two-second pause blocks the UI thread and
                // the application exits.
                Application.DoEvents();
                Thread.Sleep(2000);
                this.Close();
                Application.Exit();
            }
            else
            {
                log.Append("Cancelling " + Environment.NewLine);
                m_oWorker.CancelAsync();
                metroLabel4.Text = errorMsg;
                this.Close();
                Application.Exit();
            }
        }

        /// <summary>
        /// Runs on the UI thread, so the controls can be updated directly.
        /// </summary>
        public void m_oWorker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            this.metroProgressBar1.Value = e.ProgressPercentage;
            metroLabel4.Text = "Files are updating. Please wait !";
        }

        public void m_oWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {

            // Runs synchronously before the loop; a failure inside it only requests cancellation,
            // which the first iteration detects.
            DoUpdateFiles();
            // 100 steps of 100 ms give about ten seconds of progress from 0 to 99, then a final
            // 100; a cancellation resets the bar to 0 and ends early.
            for (int Counter = 0; Counter < 100; Counter += 1)
            {
                Thread.Sleep(100); // just for showing a working pg bar
                m_oWorker.ReportProgress(Counter);
                if (m_oWorker.CancellationPending)
                {

                    e.Cancel = true;
                    m_oWorker.ReportProgress(0);
                    return;
                }
            }
            m_oWorker.ReportProgress(100);
        }

        #endregion

        #region Windows Form Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Lays out the progress bar and status label and hooks Load to Form1_Load, which starts
        /// the update.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.metroProgressBar1 = new MetroFramework.Controls.MetroProgressBar();
            this.metroLabel4 = new MetroFramework.Controls.MetroLabel();
            this.SuspendLayout();
            // 
            // metroProgressBar1
            // 
            this.metroProgressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.metroProgressBar1.FontSize = MetroFramework.MetroProgressBarSize.Small;
            this.metroProgressBar1.FontWeight = MetroFramework.MetroProgressBarWeight.Light;
            this.metroProgressBar1.HideProgressText = true;
            this.metroProgressBar1.Location = new System.Drawing.Point(23, 121);
            this.metroProgressBar1.Name = "metroProgressBar1";
            this.metroProgressBar1.ProgressBarStyle = System.Windows.Forms.ProgressBarStyle.Blocks;
            this.metroProgressBar1.Size = new System.Drawing.Size(466, 23);
            this.metroProgressBar1.Style = MetroFramework.MetroColorStyle.Green;
            this.metroProgressBar1.StyleManager = null;
            this.metroProgressBar1.TabIndex = 8;
            this.metroProgressBar1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.metroProgressBar1.Theme = MetroFramework.MetroThemeStyle.Light;
            this.metroProgressBar1.Value = 10;
            // 
            // metroLabel4
            // 
            this.metroLabel4.AutoSize = true;
            this.metroLabel4.CustomBackground = false;
            this.metroLabel4.FontSize = MetroFramework.MetroLabelSize.Small;
            this.metroLabel4.FontWeight = MetroFramework.MetroLabelWeight.Light;
            this.metroLabel4.LabelMode = MetroFramework.Controls.MetroLabelMode.Default;
            this.metroLabel4.Location = new System.Drawing.Point(23, 99);
            this.metroLabel4.Name = "metroLabel4";
            this.metroLabel4.Size = new System.Drawing.Size(125, 19);
            this.metroLabel4.Style = MetroFramework.MetroColorStyle.Green;
            this.metroLabel4.StyleManager = null;
            this.metroLabel4.TabIndex = 9;
            this.metroLabel4.Text = "Files are updating....";
            this.metroLabel4.Theme = MetroFramework.MetroThemeStyle.Light;
            this.metroLabel4.UseStyleColors = false;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(552, 163);
            this.Controls.Add(this.metroLabel4);
            this.Controls.Add(this.metroProgressBar1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Location = new System.Drawing.Point(0, 0);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form1";
            this.Resizable = false;
            this.Text = "GalleVik Addins Updater";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private MetroFramework.Controls.MetroProgressBar metroProgressBar1;
        /// <summary>
        /// Status label whose text the progress and completion handlers replace.
        /// </summary>
        private MetroFramework.Controls.MetroLabel metroLabel4;
    }
}
