/*
 * Downloads files in the background and installs them when they are newer than the local copies.
 * One shared BackgroundWorker runs DownloadFile for every request. Each public method first
 * attaches its own completion handler, then starts the worker with a FileToDownload describing the
 * source, the temp destination and an optional DLL. DownloadFile wraps the outcome in a
 * DownloadFileResult. The matching handler detaches itself, compares versions and copies the temp
 * file over the local one when the check passes. DLL downloads also raise dllDownloaded, whatever
 * the outcome.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Resources;
using System.Xml;
using System.Xml.Linq;

namespace ZalveRix
{
    internal static class Internet
    {
        /// <summary>
        /// Returns true when the system reports a connection; the Description flags are read but
        /// ignored.
        /// </summary>
        [DllImport("wininet.dll")]
        private static extern bool InternetGetConnectedState(out int Description, int ReservedValue);

        #region Delegates

        /// <summary>
        /// One worker serves every download, so only one can run at a time, and RunWorkerAsync
        /// throws while it is still busy.
        /// </summary>
        internal static BackgroundWorker FileDownloader;

        /// <summary>
        /// Raised after every DLL download attempt, including failed or skipped ones, with a null
        /// sender.
        /// </summary>
        internal static event EventHandler<dllDownloadededEventArgs> dllDownloaded;

        #endregion

        #region Constructors

        static Internet()
        {
            // Cancellation is enabled, but DownloadFile never checks for it.
            FileDownloader = new BackgroundWorker();
            FileDownloader.DoWork += new DoWorkEventHandler(DownloadFile);
            FileDownloader.WorkerSupportsCancellation = true;
        }

        #endregion // Constructors

        #region Methods

        public static bool IsAvalable()
        {
            int Description;
            return InternetGetConnectedState(out Description, 0);
        }

        public static void CheckSupportedModulesXMLIsUpToDate()
        {
            // Seeds the working directory from the embedded resource on first run, so the version
            // comparison in the completion handler always has a local file to read.
            if (!File.Exists("SupportedModules.xml"))
            {
                StreamResourceInfo sr = Application.GetResourceStream(new Uri("SupportedModules.xml", UriKind.Relative));
                using (XmlReader reader = XmlReader.Create(sr.Stream))
                {
                    XDocument xmldoc = XDocument.Load(reader);
                    xmldoc.Save("SupportedModules.xml");
                }
            }
            // The handler is attached before the worker starts so that the completion is routed to
            // the XML logic; the handler removes itself afterwards.
            FileDownloader.RunWorkerCompleted += new RunWorkerCompletedEventHandler(FileDownloader_SupportedModulesXMLDownloaded);
            string filename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Melmevo\\ModuleConfig\\temp\\SupportedModules.xml");
            FileDownloader.RunWorkerAsync(new FileToDownload(new Uri("https://www.modulevendor.example/_downloads/SupportedModules.xml"), filename, true));
        }

        public static void DownloadDLL(DLL RequiredDLL)
        {
            // The download is always written to the temp folder first, and only copied over the
            // installed DLL after the version check in FileDownloader_DLLDownloaded.
            FileDownloader.RunWorkerCompleted += new RunWorkerCompletedEventHandler(FileDownloader_DLLDownloaded);
            string url = "https://www.modulevendor.example/_downloads/" + RequiredDLL.Name;
            string filename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Melmevo\\ModuleConfig\\temp");
            filename = Path.Combine(filename, RequiredDLL.Name);
            FileDownloader.RunWorkerAsync(new FileToDownload(new Uri(url), filename, true, RequiredDLL));
        }

        #endregion

        #region Events, Deletages, Threads etc.

        private static void FileDownloader_SupportedModulesXMLDownloaded(object sender, RunWorkerCompletedEventArgs e)
        {
            FileDownloader.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(FileDownloader_SupportedModulesXMLDownloaded);
            // Result is either an Exception from the download, true for a saved file, or false
            // when offline or when the download was skipped.
            if (((DownloadFileResult)e.Result).Result is Exception)
            {
                MessageBox.Show(((DownloadFileResult)e.Result).Source.OriginalString + Environment.NewLine + Environment.NewLine + ((Exception)((DownloadFileResult)e.Result).Result).Message);
            }
            else
            {
                if ((bool)((DownloadFileResult)e.Result).Result)
                {
                    // A result of -1 from CompareVersions makes the downloaded file replace the
                    // local one; 0 or 1 leaves the local file unchanged.
                    switch (ExternalDLL.CompareVersions(ExternalDLL.ReadSupportedModulesXMLFileVersion("SupportedModules.xml"), ExternalDLL.ReadSupportedModulesXMLFileVersion(((DownloadFileResult)e.Result).DownloadedFile)))
                    {
                        case -1:
                            File.Copy(((DownloadFileResult)e.Result).DownloadedFile, "SupportedModules.xml", true);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        private static void FileDownloader_DLLDownloaded(object sender, RunWorkerCompletedEventArgs e)
        {
            FileDownloader.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(FileDownloader_DLLDownloaded);
            // Failures are not shown to the user here; the subscribers of dllDownloaded get the
            // result and can inspect it.
            if (!(((DownloadFileResult)e.Result).Result is Exception))
            {
                if ((bool)((DownloadFileResult)e.Result).Result)
                {
                    Version downloadedVersion = ExternalDLL.GetDLLVersion(((DownloadFileResult)e.Result).DownloadedFile);
                    Version installedVersion = ExternalDLL.GetDLLVersion(((DownloadFileResult)e.Result).requiredDLL.Name);
                    // The copy happens only when the installed version is older and the download
                    // is at least the required version. For example, installed 1.2, downloaded 1.3
                    // and required 1.3 copies; downloaded 1.3 and required 1.4 does not.
                    if (installedVersion.CompareTo(downloadedVersion) == -1 && downloadedVersion.CompareTo(((DownloadFileResult)e.Result).requiredDLL.version) != -1)
                        File.Copy(((DownloadFileResult)e.Result).DownloadedFile, ((DownloadFileResult)e.Result).requiredDLL.Name, true);
                }
            }
            if (dllDownloaded != null)
                dllDownloaded(null, new dllDownloadededEventArgs((DownloadFileResult)e.Result, ((DownloadFileResult)e.Result).requiredDLL));
        }

        /// <summary>
        /// Carries the outcome from the worker thread to the completion handlers; requiredDLL stays
        /// null for non-DLL downloads.
        /// </summary>
        internal class DownloadFileResult
        {
            internal readonly object Result;
            internal readonly Uri Source;
            internal readonly string DownloadedFile;
            internal readonly DLL requiredDLL;

            internal DownloadFileResult(object Result, Uri Source, string DownloadedFile, params object[] vars)
            {
                this.Result = Result;
                this.Source = Source;
                this.DownloadedFile = DownloadedFile;
                // Only the first extra argument is used, and only when it is a DLL.
                if (vars != null)
                    if (vars[0] is DLL)
                        requiredDLL = (DLL)vars[0];
            }
        }

        private static void DownloadFile(object sender, DoWorkEventArgs e)
        {
            // Starts as false so that being offline, or skipping an existing file, reports
            // "nothing downloaded" rather than an error.
            object result = false;
            if (IsAvalable())
            {
                // Creates the temp folder on first use; otherwise File.Open would fail on a
                // missing directory.
                if (!Directory.Exists(Path.GetDirectoryName(((FileToDownload)e.Argument).Destination)))
                    Directory.CreateDirectory(Path.GetDirectoryName(((FileToDownload)e.Argument).Destination));
                // Both callers pass Overwrite as true, so an earlier temp file is always replaced.
                if (!File.Exists(((FileToDownload)e.Argument).Destination) || ((FileToDownload)e.Argument).Overwrite)
                {
                    using (WebClient client = new WebClient())
                    {
                        try
                        {
                            // The whole file is held in memory before writing; FileMode.Create
                            // truncates any existing temp file.
                            byte[] rData = client.DownloadData(((FileToDownload)e.Argument).Source);
                            using (BinaryWriter writer = new BinaryWriter(File.Open(((FileToDownload)e.Argument).Destination, FileMode.Create)))
                            {
                                writer.Write(rData);
                            }
                            result = true;
                        }
                        catch (Exception exception)
                        {
                            result = exception;
                        }
                    }
                }
            }
            // The result is built on every path, so the completion handlers can always cast
            // e.Result.
            e.Result = new DownloadFileResult(result, ((FileToDownload)e.Argument).Source, ((FileToDownload)e.Argument).Destination, ((FileToDownload)e.Argument).requiredDLL);
        }

        #endregion // Events, Deletages, Threads etc.
    }

    /// <summary>
    /// Argument passed to RunWorkerAsync; requiredDLL is set only when a DLL is passed as the first
    /// extra argument.
    /// </summary>
    internal class FileToDownload
    {
        internal readonly Uri Source;
        internal readonly string Destination;
        internal readonly bool Overwrite;
        internal readonly DLL requiredDLL;

        internal FileToDownload(Uri Source, string Destination, bool Overwrite, params object[] vars)
        {
            this.Source = Source;
            this.Destination = Destination;
            this.Overwrite = Overwrite;
            if (vars.Length > 0)
                if (vars[0] is DLL)
                    requiredDLL = (DLL)vars[0];
        }
    }

    /// <summary>
    /// Event data pairing the download outcome with the DLL that was requested.
    /// </summary>
    internal class dllDownloadededEventArgs : EventArgs
    {
        internal readonly Internet.DownloadFileResult DownloadFileResult;
        internal readonly DLL RequiredDLL;

        internal dllDownloadededEventArgs(Internet.DownloadFileResult DownloadFileResult, DLL RequiredDLL)
        {
            this.DownloadFileResult = DownloadFileResult;
            this.RequiredDLL = RequiredDLL;
        }
    }
}
