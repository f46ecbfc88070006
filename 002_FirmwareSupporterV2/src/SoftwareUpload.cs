/*
 * Uploads firmware files to a list of units in parallel over HTTP and reports progress per unit.
 * StartUpload queues one thread-pool work item per unit and counts them; each item checks the
 * unit's serial over TCP, refuses some product prefixes, reads its files from disk, posts each
 * file as multipart form data to the unit's upload page, parses the returned status and optionally
 * reboots the unit. Each step is skipped once an error occurs or Abort sets the shared flag, and
 * every item decrements the counter at its end so the last one to finish raises RunEnded.
 * StateUpdated is raised from the worker threads with one message per step.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Net;
using DALRIVIO.LibCom;
using System.Collections.Specialized;
using System.IO;
using System.Threading;

namespace OBLARIA.MellaLix
{
    public class SoftwareUpload
    {
        // unit definitions
        public class Unit
        {
            String serial;
            String ip;
            bool reboot;
            List<String> uploadFiles;

            public Unit(String serial, String ip, bool reboot, List<String> uploadFiles)
            {
                this.serial = serial;
                this.ip = ip;
                this.reboot = reboot;
                // Copies the list, so later changes to the caller's list do not affect this unit;
                // UploadFiles hands out this copy itself.
                this.uploadFiles = new List<string>(uploadFiles); // create new List as copy
            }

            public String Serial
            {
                get
                {
                    return serial;
                }
            }

            public String IP
            {
                get
                {
                    return ip;
                }

            }

            public bool Reboot
            {
                get
                {
                    return reboot;
                }
            }

            public List<String> UploadFiles
            {
                get
                {
                    return uploadFiles;
                }
            }
        }

        /// <summary>
        /// The constructor replaces this with the caller's list itself, not a copy.
        /// </summary>
        private List<Unit> units = new List<Unit>();

        // thread synchronization
        Mutex globalDataMutex = new Mutex();

        /// <summary>
        /// Set by Abort and polled between steps; a step already in progress, such as an HTTP
        /// upload, runs to its end.
        /// </summary>
        private volatile bool abortRun = false;
        /// <summary>
        /// Number of queued units not yet finished; RunEnded fires when it returns to zero.
        /// </summary>
        private int runningThreads = 0;

        /**
         * Definition of event handling
         */
        public delegate void RunEndedEventHandler(object sender);

        public delegate void StateUpdatedEventHandler(object sender, UploadLog.StateUpdatedEvtArgs e);

        /**
         * Events supported by this class
         */
        public event RunEndedEventHandler RunEnded;
        public event StateUpdatedEventHandler StateUpdated;


        /**
         * sets the list of units
         * Defines the parameters for the upload
         */
        public SoftwareUpload(List<Unit> units)
        {
            this.units = units;
            // Asks the process-wide thread pool, shared with every other pool user, for at most
            // five worker threads, which bounds how many units upload at once.
            ThreadPool.SetMaxThreads(5, 5);
        }

        /**
         * queues one upload per unit on the thread pool
         */
        public void StartUpload()
        {
            // Holding the mutex while queueing stops an early-finishing worker from seeing the
            // counter reach zero before all units are queued, which would raise RunEnded too soon;
            // with an empty unit list nothing is queued and RunEnded is not raised.
            globalDataMutex.WaitOne();

            foreach (Unit unit in this.units)
            {
                runningThreads++;
                ThreadPool.QueueUserWorkItem(StartUnit, unit);
            }

            globalDataMutex.ReleaseMutex();
        }

        /**
         * Aborts the current running threads BUT threads that already finished
         */
        public void Abort(object sender)
        {
            // Written without the mutex; being volatile, the new value is seen by each worker at
            // its next CheckAbort.
            abortRun = true;
        }

        /**
         * The callback for the thread. Real upload is done here
         */
        private void StartUnit(Object param)
        {
            // error short-circuits the later steps: each step runs only while error is false and
            // no abort is pending.
            bool error = false;
            Unit unit = (Unit)param;
            List<byte[]> upFiles = new List<byte[]>();
            int retVal = -1;

            // check if device is verified
            if (!CheckAbort())
            {
                // progress update
                StateUpdated(this, new UploadLog.StateUpdatedEvtArgs(unit.Serial, "Verifying serial...", UploadLog.StateUpdatedEvtArgs.ItemStatus.Normal));
                try
                {
                    byte[] serialBytes;
                    ComTCP comTCP = new ComTCP(unit.IP);
                    // The serial query gets a 10 second timeout.
                    comTCP.Timeout = 10000;

                    comTCP.Command((ushort)Command.GetSerialNo, 0, null, 0, 0, out serialBytes, true);

                    // The unit must answer with exactly 8 BCD bytes whose 16-character string
                    // equals the expected serial, so a different device now answering at that IP
                    // is not flashed.
                    if (serialBytes != null && serialBytes.Length == 8 && BCD.BCD2String(serialBytes, 0, 8) == unit.Serial)     
                    {
                      
                        // progress update
                        StateUpdated(this, new UploadLog.StateUpdatedEvtArgs(unit.Serial, "Verifying serial... done", UploadLog.StateUpdatedEvtArgs.ItemStatus.Normal));
                    }
                    else
                    {
                        // progress update
                        StateUpdated(this, new UploadLog.StateUpdatedEvtArgs(unit.Serial, "Verifying serial... failed!", UploadLog.StateUpdatedEvtArgs.ItemStatus.Error));

                        // abort
                        error = true;
                    }
                }
                catch (Exception)
                {
                    // progress update
                    StateUpdated(this, new UploadLog.StateUpdatedEvtArgs(unit.Serial, "Verifying serial... failed!", UploadLog.StateUpdatedEvtArgs.ItemStatus.Error));

                    error = true;
                }
            }

            // Make sure unit is supported
            if (!CheckAbort() && !error)
            {
                // progress update
                StateUpdated(this, new UploadLog.StateUpdatedEvtArgs(unit.Serial, "Verifying product id...", UploadLog.StateUpdatedEvtArgs.ItemStatus.Normal));
                // The first three serial digits identify the product; serials starting with 035 or
                // 042 are refused.
                switch(unit.Serial.Substring(0,3))
                {
                    case "035":
                    case "042":
                        // progress update
                        StateUpdated(this, new UploadLog.StateUpdatedEvtArgs(unit.Serial, "Verifying product id... failed! (unsupported product)", UploadLog.StateUpdatedEvtArgs.ItemStatus.Error));

                        // abort
                        error = true;
                        break;
                    default:
                        // progress update
                        StateUpdated(this, new UploadLog.StateUpdatedEvtArgs(unit.Serial, "Verifying product id... done", UploadLog.StateUpdatedEvtArgs.ItemStatus.Normal));
                        break;
                }

                // Read file from disk
                if (!error) StateUpdated(this, new UploadLog.StateUpdatedEvtArgs(unit.Serial, "Reading files...", UploadLog.StateUpdatedEvtArgs.ItemStatus.Normal));
                // Each file is read fully into memory in list order; the first unreadable file
                // stops reading and marks the unit failed.
                foreach (String file in unit.UploadFiles)
                {
                    try
                    {
                        upFiles.Add(File.ReadAllBytes(file));
                    }
                    catch (Exception)
                    {
                        // progress update
                        StateUpdated(this, new UploadLog.StateUpdatedEvtArgs(unit.Serial, "Reading file " + file + " failed", UploadLog.StateUpdatedEvtArgs.ItemStatus.Error));

                        // abort
                        error = true;
                        break;
                    }
                }

                // progress update
                if (!error)
                {
                     // progress update
                    StateUpdated(this, new UploadLog.StateUpdatedEvtArgs(unit.Serial, "Reading files... done", UploadLog.StateUpdatedEvtArgs.ItemStatus.Normal));
                }
            }
            else if (!error)
            {
                // progress update
                StateUpdated(this, new UploadLog.StateUpdatedEvtArgs(unit.Serial, "Aborted", UploadLog.StateUpdatedEvtArgs.ItemStatus.Error));
            }

            //if there were no files read do not send anything
            if (upFiles.Count == 0) error = true;

            if (!CheckAbort() && !error)
            {
                // progress update
                StateUpdated(this, new UploadLog.StateUpdatedEvtArgs(unit.Serial, "Uploading file...", UploadLog.StateUpdatedEvtArgs.ItemStatus.Normal));
                // Files go out in list order and the loop stops at the first failure; upFiles[i]
                // matches UploadFiles[i] because reading appended them in the same order without
                // gaps.
                for(int i = 0; i < upFiles.Count && !error; i++)
                {
                    // perform upload 
                    String error_message = null;
                    // Only the file name, without its directory, is sent as the form filename.
                    retVal = UploadSoftwareFile(upFiles[i], Path.GetFileName(unit.UploadFiles[i]), unit.IP, out error_message);

                    // 0 is success, -1 means the HTTP request itself failed, and any other value
                    // (the -2 from response parsing) comes with a message describing the unit's
                    // reply.
                    switch (retVal)
                    {
                        case 0:
                            // progress update okay
                            StateUpdated(this, new UploadLog.StateUpdatedEvtArgs(unit.Serial, "Uploading file... done", UploadLog.StateUpdatedEvtArgs.ItemStatus.Normal));
                            break;
                        case -1:
                            // progress update error
                            StateUpdated(this, new UploadLog.StateUpdatedEvtArgs(unit.Serial, "Uploading file... connection failed", UploadLog.StateUpdatedEvtArgs.ItemStatus.Error));
                            error = true;
                            break;
                        default:
                            // progress update error
                            StateUpdated(this, new UploadLog.StateUpdatedEvtArgs(unit.Serial, "Uploading file... failed (" + error_message + ")", UploadLog.StateUpdatedEvtArgs.ItemStatus.Error));
                            error = true;
                            break;
                    }
                }
            }
            else if(!error)
            {
                // user cancel
                StateUpdated(this, new UploadLog.StateUpdatedEvtArgs(unit.Serial, "Aborted", UploadLog.StateUpdatedEvtArgs.ItemStatus.Error));
            }

            if( !CheckAbort() && !error )
            {
                // reboot unit, if wanted
                if (unit.Reboot)
                {
                    // progress update
                    StateUpdated(this, new UploadLog.StateUpdatedEvtArgs(unit.Serial, "Rebooting unit...", UploadLog.StateUpdatedEvtArgs.ItemStatus.Normal));

                    // reboot unit

                    UnitConfig.RebootUnit(unit.Serial, unit.IP);
                }

                // progress update
                StateUpdated(this, new UploadLog.StateUpdatedEvtArgs(unit.Serial, "Complete", UploadLog.StateUpdatedEvtArgs.ItemStatus.Normal));
            }

            // close the running thread
            CloseRunningThread();
        }

        /**
         * Uploads one single software file to the unit
         */
        int UploadSoftwareFile(byte[] file, String fileName, String ipAddress, out String error)
        {
            String reply;
            // The unit answers the POST with a markup page; every p element is inspected and any
            // one whose statuscode span is not "0" fails the upload.
            String url = "http://" + ipAddress + "/upload.html";

            // prepare post data
            NameValueCollection post_data = new NameValueCollection();

            // upload file
            int result = HttpUploadFile(url, file, fileName, "filename", "application/octet-stream", post_data, out reply);

            // HttpUploadFile returns only 0 or -1, so a failed request comes back here as -1.
            if (result != 0)
            {
                error = "Error code " + result;
                return result;
            }

            // handle the response
            XmlDocument resultXml = new XmlDocument();
            try
            {
                // LoadXml needs well-formed XML; a reply that is not well-formed throws and yields
                // "Error handling response".
                resultXml.LoadXml(reply);

                XmlNodeList elementList = resultXml.GetElementsByTagName("p");
                if (elementList.Count > 0)
                {
                    foreach (XmlNode pnode in elementList)
                    {
                        String statusCode = null, description = null;
                        // Scans the paragraph's direct children for span elements and stops once
                        // both the status code and the description are found.
                        foreach (XmlNode node in pnode)
                        {
                            if (node.NodeType == XmlNodeType.Element && node.Name == "span")
                            {
                                foreach (XmlAttribute attrib in node.Attributes)
                                {
                                    if (attrib.Name == "id" && attrib.Value == "statuscode")
                                    {
                                        statusCode = node.InnerText;
                                        break;
                                    }
                                    else if (attrib.Name == "id" && attrib.Value == "description")
                                    {
                                        description = node.InnerText;
                                        break;
                                    }
                                }
                                if (statusCode != null && description != null)
                                {
                                    break;
                                }
                            }
                        }

                        // A paragraph without a statuscode span leaves statusCode null, which also
                        // counts as failure; e.g. <p><span id="statuscode">3</span><span
                        // id="description">bad image</span></p> returns -2 with error "bad image".
                        if (statusCode != "0")
                        {
                            error = (description != null) ? description : "Unknown file upload result";
                            return -2;
                        }
                    }
                }
                else
                {
                    // A reply with no p element at all cannot be judged and counts as failure.
                    error = "Unknown response format";
                    return -2;
                }
            }
            catch (Exception)
            {
                error = "Error handling response";
                return -2;
            }

            // Success only when every p element carried status code "0".
            error = "";
            return 0;
        }

        /**
         * Checks if the user has aborted the upload
         */
        bool CheckAbort()
        {
            bool back;

            // Uses the same mutex as StartUpload and CloseRunningThread.
            globalDataMutex.WaitOne();
            back = this.abortRun;
            globalDataMutex.ReleaseMutex();

            return back;
        }

        /**
         * This function is called at the end of each datathread
         */
        void CloseRunningThread()
        {
            globalDataMutex.WaitOne();

            this.runningThreads--;
            // The last worker to finish raises RunEnded on its pool thread while still holding the
            // mutex.
            if (this.runningThreads == 0)
            {
                // call end event
                RunEnded(this);
            }

            globalDataMutex.ReleaseMutex();
        }

        /**
         * This function gets called to upload data via http
         * @param url          The URL to upload the data
         * @param file         The file
         * @param fileName     The name the file is sent under
         * @param paramName    The name of the parameter used to send the filename
         * @param contentType  The header field content type, e.g. "application/octet-stream"
         * @param nvc          The contents of POST if some fields required
         * @param reply        The response of the server (if there was no error)
         * @return errorcode   0 if succesful, else -1
         */
        static int HttpUploadFile(string url, byte[] file, string fileName, string paramName, string contentType, System.Collections.Specialized.NameValueCollection nvc, out String reply)
        {
            reply = "";
            // The boundary is built from the current tick count in hex, making it unlikely to
            // occur inside the file data.
            string boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
            // The leading CRLF puts an empty line before the first part, which multipart parsers
            // skip as preamble.
            byte[] boundarybytes = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");
            HttpWebRequest wr = (HttpWebRequest)WebRequest.Create(url);
            wr.ContentType = "multipart/form-data; boundary=" + boundary;
            wr.Method = "POST";
            wr.KeepAlive = true;
            wr.Credentials = System.Net.CredentialCache.DefaultCredentials;
            // Both the request and the stream read/write timeouts are 20 × 60 × 1000 = 1,200,000
            // ms, i.e. 20 minutes.
            wr.Timeout = wr.ReadWriteTimeout = 20 * 60 * 1000;
            WebResponse wresp = null;
            try
            {
                using (System.IO.Stream rs = wr.GetRequestStream())
                {
                    string formdataTemplate = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";
                    // Plain form fields are written before the file part, each preceded by its own
                    // boundary.
                    foreach (string key in nvc.Keys)
                    {
                        string formitem = string.Format(formdataTemplate, key, nvc[key]);
                        byte[] formitembytes = System.Text.Encoding.UTF8.GetBytes(formitem);
                        rs.Write(boundarybytes, 0, boundarybytes.Length);
                        rs.Write(formitembytes, 0, formitembytes.Length);
                    }
                    rs.Write(boundarybytes, 0, boundarybytes.Length);
                    // Header of the file part: form field name, the filename sent to the unit and
                    // its content type.
                    string headerTemplate = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n";
                    string format = string.Format(headerTemplate, paramName, fileName, contentType);
                    byte[] formitembytes2 = System.Text.Encoding.UTF8.GetBytes(format);
                    rs.Write(formitembytes2, 0, formitembytes2.Length);
                    rs.Write(file, 0, file.Length);
                    // The closing boundary ends with "--", marking the last part.
                    byte[] trailer = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
                    rs.Write(trailer, 0, trailer.Length);
                    rs.Close();
                }
                // Connection or write failures, and HTTP error statuses (GetResponse throws
                // WebException for those), all land in the catch, return -1 and leave reply empty.
                wresp = wr.GetResponse();
                Stream s2 = wresp.GetResponseStream();
                StreamReader sr = new StreamReader(s2);
                reply = sr.ReadToEnd();
            }
            catch (Exception)
            {
                if (wresp != null)
                {
                    wresp.Close();
                    wresp = null;
                }
                return -1;
            }
            finally
            {
                // On success the response is closed here after the reply text has been read.
                if (wresp != null)
                    wresp.Close();
                wr = null;
            }
            return 0;
        }
    }
}
