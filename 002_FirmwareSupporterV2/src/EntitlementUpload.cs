/*
 * Writes entitlement data to a list of networked units in parallel on the thread pool, reporting
 * progress per serial through StateUpdated. StartUpload queues one StartUnit work item per unit.
 * Each work item verifies the unit's serial over TCP, then gathers entitlement bytes either from
 * local files or from an HTTPS list request followed by one download per sequence number. It then
 * writes each blob to the unit and reboots it. A mutex guards the shared running-thread counter
 * and abort flag, and the last worker to finish raises RunEnded.
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Threading;
using DALRIVIO.LibCom;

namespace OBLARIA.MellaLix
{
    public class EntitlementUpload
    {
        #region Structs / Classes
        /// <summary>
        /// Describes one unit's job. The constructor copies the file list, so later changes to the
        /// caller's list do not reach a running upload, and a null list throws even when
        /// entitlements come from the server.
        /// </summary>
        public class Unit
        {
            public Unit(string serial, string ip, bool entFromServer, List<string> entFiles)
            {
                this.serial = serial;
                this.ip = ip;
                this.entFromServer = entFromServer;
                this.entFiles = new List<string>(entFiles);
            }

            public string Serial
            {
                get { return serial; }
            }
            public string IP
            {
                get { return ip; }
            }
            public bool EntitlementFromServer
            {
                get { return entFromServer; }
            }
            public List<string> EntitlementFiles
            {
                get { return entFiles; }
            }

            private string serial;
            private string ip;
            private List<string> entFiles;
            private bool entFromServer;
        }
        #endregion
        #region Delegates
        public delegate void RunEndedEventHandler(Object sender);
        public delegate void StateUpdatedEventHandler(object sender, UploadLog.StateUpdatedEvtArgs e);
        #endregion
        #region Events
        /// <summary>
        /// Raised once, on a pool thread, by whichever unit finishes last.
        /// </summary>
        public event RunEndedEventHandler RunEnded;
        /// <summary>
        /// Raised from pool threads, possibly for several units at the same moment; the serial in
        /// the arguments tells which unit a message belongs to.
        /// </summary>
        public event StateUpdatedEventHandler StateUpdated;
        #endregion
        #region Constructors
        public EntitlementUpload(List<Unit> units)
        {
            this.units = units;
            // SetMaxThreads sets a process-wide limit of five worker and five I/O threads, which
            // bounds how many units run at once and also affects every other thread pool user.
            ThreadPool.SetMaxThreads(5, 5);
        }
        #endregion

        #region Public Methods
        public void StartUpload()
        {
            // Holding the mutex while queueing makes a fast worker wait in CloseRunningThread
            // until every unit is counted, so the counter cannot reach zero and raise RunEnded
            // early. With an empty unit list nothing is queued and RunEnded is never raised.
            globalDataMutex.WaitOne();

            foreach (Unit u in units)
            {
                runningThreads++;
                ThreadPool.QueueUserWorkItem(new WaitCallback(StartUnit), u);
            }

            globalDataMutex.ReleaseMutex();
        }

        /// <summary>
        /// Only sets the flag. Workers see it at their next CheckAbort, so a stage already in
        /// progress, such as a TCP command or a download, runs to completion first.
        /// </summary>
        public void Abort(object sender)
        {
            abortRun = true;
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Runs one unit through verify, gather, upload and reboot. The local done flag carries a
        /// failure forward so that later stages are skipped, but CloseRunningThread is still
        /// reached at the end so the shared counter drops.
        /// </summary>
        private void StartUnit(object param)
        {
            bool done = false;
            Unit u = (Unit)param;
            List<byte[]> entFiles = new List<byte[]>();
            int result = -1;

            #region Connect device & confirm Serialnumber
            // An abort seen here reports nothing; the next stage's else branch prints Aborted
            // instead.
            if (!CheckAbort())
            {
                if (!done)
                {
                    StateUpdated(this, new UploadLog.StateUpdatedEvtArgs(u.Serial, "Verifying serial...",
                                                 UploadLog.StateUpdatedEvtArgs.ItemStatus.Normal));
                    try
                    {
                        byte[] serialRes;
                        ComTCP tcp_com = new ComTCP(u.IP);
                        tcp_com.Timeout = 10000;
                        tcp_com.Command((ushort)Command.GetSerialNo, 0, null, 0, 0, out serialRes, true);
                        // The unit must answer with exactly 8 bytes whose BCD.BCD2String
                        // conversion equals the expected serial. A null, short or mismatching
                        // reply, or any exception, fails the unit before anything is written.
                        if ((serialRes != null) && (serialRes.Length == 8) && (BCD.BCD2String(serialRes, 0, 8) == u.Serial))
                        {
                            StateUpdated(this, new UploadLog.StateUpdatedEvtArgs(u.Serial, "Verifying serial... done",
                                                                                 UploadLog.StateUpdatedEvtArgs.ItemStatus.Normal));
                        }
                        else
                        {
                            StateUpdated(this, new UploadLog.StateUpdatedEvtArgs(u.Serial, "Verifying serial... failed!",
                                                                                 UploadLog.StateUpdatedEvtArgs.ItemStatus.Error));
                            done = true;
                        }
                    }
                    catch (Exception)
                    {
                        StateUpdated(this, new UploadLog.StateUpdatedEvtArgs(u.Serial, "Verifying serial... failed!",
                                                                             UploadLog.StateUpdatedEvtArgs.ItemStatus.Error));
                        done = true;
                    }
                }
            }
            #endregion
            #region Get / Check entitlement file
            if (!CheckAbort())
            {
                if (!done)
                {
                    if (u.EntitlementFromServer)
                    {
                        StateUpdated(this, new UploadLog.StateUpdatedEvtArgs(u.Serial, "Reading from server...",
                                                         UploadLog.StateUpdatedEvtArgs.ItemStatus.Normal));
                        try
                        {
                            // The server path never sets done itself. An empty result, whether
                            // from failed requests or a cleared partial list, is turned into done
                            // by the count check after this region.
                            DownloadEntitlements(u.Serial, ref entFiles);

                            if (entFiles.Count == 0)
                                StateUpdated(this, new UploadLog.StateUpdatedEvtArgs(u.Serial, "Reading from server... failed!",
                                                                                     UploadLog.StateUpdatedEvtArgs.ItemStatus.Error));
                            else
                                StateUpdated(this, new UploadLog.StateUpdatedEvtArgs(u.Serial, "Reading from server... done",
                                                                                     UploadLog.StateUpdatedEvtArgs.ItemStatus.Normal));
                        }   
                        catch (Exception)
                        {
                            StateUpdated(this, new UploadLog.StateUpdatedEvtArgs(u.Serial, "Reading from server... failed!",
                                                                                 UploadLog.StateUpdatedEvtArgs.ItemStatus.Error));
                        }                    
                    }
                    else
                    {
                        // Reading entitlement file(s)
                        StateUpdated(this, new UploadLog.StateUpdatedEvtArgs(u.Serial, "Reading files...",
                                                        UploadLog.StateUpdatedEvtArgs.ItemStatus.Normal));
                        // Files are read in listed order, and the first unreadable one sets done,
                        // so a partial set is never uploaded.
                        foreach (string ef in u.EntitlementFiles)
                        {
                            try
                            {
                                entFiles.Add(File.ReadAllBytes(ef));
                            }
                            catch (Exception)
                            {
                                StateUpdated(this, new UploadLog.StateUpdatedEvtArgs(u.Serial, "Reading file " + ef + " failed",
                                                                                     UploadLog.StateUpdatedEvtArgs.ItemStatus.Error));
                                done = true;
                                break;
                            }
                        }
                        if (!done)
                            StateUpdated(this, new UploadLog.StateUpdatedEvtArgs(u.Serial, "Reading files... done",
                                                                                 UploadLog.StateUpdatedEvtArgs.ItemStatus.Normal));
                    }
                }

            }
            else if (!done)
                StateUpdated(this, new UploadLog.StateUpdatedEvtArgs(u.Serial, "Aborted",
                                         UploadLog.StateUpdatedEvtArgs.ItemStatus.Error));

            // This check also covers an abort caught above: nothing was gathered, so done becomes
            // true and the next stage does not print a second Aborted. A unit with an empty local
            // file list stops here silently after reporting the read as done.
            if (entFiles.Count == 0)
                done = true;
            #endregion
            #region Write entitlement file
            if (!CheckAbort())
            {
                if (!done)
                {
                    StateUpdated(this, new UploadLog.StateUpdatedEvtArgs(u.Serial, "Uploading file...",
                                                     UploadLog.StateUpdatedEvtArgs.ItemStatus.Normal));
                    // Files are written in order, and the loop condition stops at the first
                    // non-zero result. Each success reports its own done line, so three files
                    // produce three such lines.
                    for (int i = 0; (i < entFiles.Count) && (!done); i++)
                    {
                        result = UploadEntitlement(entFiles[i], u.IP);

                        // A result of -1 means the TCP connection could not be created. Other
                        // values are the negated Command result, so a Command return of 2 reaches
                        // case -2, and any unlisted value falls to default.
                        switch (result)
                        {
                            case 0:
                                StateUpdated(this, new UploadLog.StateUpdatedEvtArgs(u.Serial, "Uploading file... done",
                                                                                     UploadLog.StateUpdatedEvtArgs.ItemStatus.Normal));
                                break;
                            case -1:
                                StateUpdated(this, new UploadLog.StateUpdatedEvtArgs(u.Serial, "Uploading file... connection failed",
                                                                                     UploadLog.StateUpdatedEvtArgs.ItemStatus.Error));
                                done = true;
                                break;
                            case -2:
                                StateUpdated(this, new UploadLog.StateUpdatedEvtArgs(u.Serial, "Uploading file... failed to verify",
                                                                                     UploadLog.StateUpdatedEvtArgs.ItemStatus.Error));
                                done = true;
                                break;
                            case -3:
                                StateUpdated(this, new UploadLog.StateUpdatedEvtArgs(u.Serial, "Uploading file... write failed",
                                                                                     UploadLog.StateUpdatedEvtArgs.ItemStatus.Error));
                                done = true;
                                break;
                            default:
                                StateUpdated(this, new UploadLog.StateUpdatedEvtArgs(u.Serial, "Uploading file... failed",
                                                                                     UploadLog.StateUpdatedEvtArgs.ItemStatus.Error));
                                done = true;
                                break;
                        }
                    }
                }
            }
            else if (!done)
                StateUpdated(this, new UploadLog.StateUpdatedEvtArgs(u.Serial, "Aborted",
                                         UploadLog.StateUpdatedEvtArgs.ItemStatus.Error));
            #endregion
            #region Reboot device
            // The upload loop does not poll for an abort. An abort that arrives during it lets
            // every remaining write finish, but the reboot is then skipped without a message.
            if (!CheckAbort())
            {
                if (!done)
                {
                    StateUpdated(this, new UploadLog.StateUpdatedEvtArgs(u.Serial, "Rebooting unit...",
                                                                         UploadLog.StateUpdatedEvtArgs.ItemStatus.Normal));
                    UnitConfig.RebootUnit(u.Serial, u.IP);
                    StateUpdated(this, new UploadLog.StateUpdatedEvtArgs(u.Serial, "Complete",
                                                                         UploadLog.StateUpdatedEvtArgs.ItemStatus.Normal));
                }
            }
            #endregion

            CloseRunningThread();
        }

        /// <summary>
        /// Fills entFiles with every entitlement listed for the serial. Up to two attempts are
        /// made: a WebException aborts that request and retries, while any response that is read
        /// ends the loop, because ParseEntitlementList handles its own errors. If both attempts
        /// fail, entFiles is left unchanged.
        /// </summary>
        private void DownloadEntitlements(string serial, ref List<byte[]> entFiles)
        {
            byte[] responseBuffer = new byte[32768];

            for (int retryCount = 0; retryCount < 2; retryCount++)
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(LIST_ENT_BASE_URL + @"serial=" + serial);
                // HttpWebRequest.Timeout is in milliseconds, so each attempt waits at most 10
                // seconds for a response.
                request.Timeout = 10000;

                try
                {
                    WebResponse response = request.GetResponse();
                    Stream responseStream = response.GetResponseStream();

                    using (response)
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // Starting at 1 forces the first Read. The stream is then drained in
                        // 32768-byte chunks until Read returns 0, so the response size is not
                        // limited by the buffer.
                        int count = 1;
                        while (count > 0)
                        {
                            count = responseStream.Read(responseBuffer, 0, responseBuffer.Length);
                            if (count > 0)
                                ms.Write(responseBuffer, 0, count);
                        }
                        response.Close();

                        ParseEntitlementList(serial, ms.ToArray(), ref entFiles);
                    }
                    break;
                }
                catch (WebException)
                {
                    request.Abort();
                }
            }
        }

        /// <summary>
        /// Expects entitlements elements whose sequence children hold integer text. For example,
        /// children holding 1 and 2 trigger downloads of sequence 1 and then 2, appended in that
        /// order. Other child names and non-integer text are skipped.
        /// </summary>
        private void ParseEntitlementList(string serial, byte[] data, ref List<byte[]> entFiles)
        {
            int sequence;
            XmlDocument xdoc = new XmlDocument();
            // A null resolver stops the parser from fetching external DTDs or entities that the
            // response refers to.
            xdoc.XmlResolver = null;

            try
            {
                xdoc.LoadXml(Encoding.UTF8.GetString(data));
                XmlNodeList nodelist = xdoc.GetElementsByTagName("entitlements");

                foreach (XmlNode node in nodelist)
                {
                    foreach (System.Xml.XmlNode entSequence in node.ChildNodes)
                    {
                        if ((entSequence.Name == @"sequence") && int.TryParse(entSequence.InnerText, out sequence))
                        {
                            // The sequence is re-formatted from the parsed integer, so text such
                            // as 007 is requested as 7.
                            byte[] ent = DownloadEntitlement(serial, sequence.ToString());
                            if (ent != null)
                                entFiles.Add(ent);
                            else
                                throw new WebException("Entitlement " + sequence + " not downloaded");
                        }
                    }
                }
            }
            catch (Exception)
            {
                // no partial list
                entFiles.Clear();
            }
        }

        /// <summary>
        /// Uses the same two-attempt rule as the list request. It returns the full body, which can
        /// be empty, or null once both attempts have thrown WebException.
        /// </summary>
        private byte[] DownloadEntitlement(string serial, string seq)
        {
            byte[] responseBuffer = new byte[32768];

            for (int retryCount = 0; retryCount < 2; retryCount++)
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(GET_ENT_BASE_URL + @"serial=" + serial + @"&sequence=" + seq);
                request.Timeout = 10000;

                try
                {
                    WebResponse response = request.GetResponse();
                    Stream responseStream = response.GetResponseStream();

                    using (response)
                    using (MemoryStream ms = new MemoryStream())
                    {
                        int count = responseStream.Read(responseBuffer, 0, responseBuffer.Length);
                        while (count > 0)
                        {
                            ms.Write(responseBuffer, 0, count);
                            count = responseStream.Read(responseBuffer, 0, responseBuffer.Length);
                        }
                        response.Close();
                        return ms.ToArray();
                    }
                }
                catch (WebException)
                {
                    request.Abort();
                }
            }
            return null;
        }

        private int UploadEntitlement(byte[] file, string IPAddress)
        {
            ComTCP tcp_com;

            try
            {
                tcp_com = new ComTCP(IPAddress);
            }
            catch (Exception)
            {
                return (-1);
            }
            tcp_com.Timeout = 10000;
            // Negation turns a Command return of 3 into -3, the write-failed case in StartUnit,
            // while 0 stays 0 for success.
            return -tcp_com.Command((ushort)Command.WriteFile, (ushort)Device.DeviceManager, file, file.Length);
        }

        private bool CheckAbort()
        {
            globalDataMutex.WaitOne();
            bool done = abortRun;
            globalDataMutex.ReleaseMutex();

            return done;
        }

        private void CloseRunningThread()
        {
            globalDataMutex.WaitOne();
            {
                runningThreads--;
                // Only the worker that drops the counter to zero raises RunEnded, and it does so
                // while still holding the mutex.
                if (runningThreads == 0)
                    RunEnded(this);

                globalDataMutex.ReleaseMutex();
            }
        }
        #endregion
        #region Class Variables
        private const string LIST_ENT_BASE_URL = @"https://entitlement.vendor-portal.example/api/entitlement?";
        private const string GET_ENT_BASE_URL = @"https://entitlement.vendor-portal.example/api/entitlement?";

        private List<Unit> units = new List<Unit>();

        /// <summary>
        /// Written by Abort and read by CheckAbort. It is never reset, so an aborted instance stays
        /// aborted for any later StartUpload.
        /// </summary>
        private bool     abortRun = false;
        private int      runningThreads = 0;
        private Mutex    globalDataMutex = new Mutex();
        #endregion
    } 
}
