/*
 * Fetches podcast RSS feeds on a BackgroundWorker, one queued job per run, and turns each download
 * into a ChannelInfo plus a FeedFailReason. Request queues a FeedJob and starts the worker if it
 * is idle; FeedThreadFunc runs RequestAddChannel for one job, and FeedJobChain ends it and
 * restarts the worker while jobs remain, raising EndAllCallback when the queue drains.
 * ReadRemoteRSS downloads through RequestDataToRemote, refetches unparsable XML, answers HTTP 401
 * with a login from CredManager or the Windows credential dialog, and maps web errors to failure
 * reasons. The _jobs queue is shared across threads and locked where the worker and callers meet.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using System.Xml;
using Evvinor.Common.Metadata;
using Evvinor.Common.Util;
using Evvinor.Interface.MainUI;
using Evvinor.Interface.Multimedia.Metadata;
using Evvinor.Interface.Multimedia.Podcast;
using Evvinor.Interface.Util;
using Evvinor.Locale.Resources;
using Evvinor.Plugin.Podcaster.Common;
using Evvinor.Plugin.Podcaster.ViewModel;
using System.Security.Cryptography;
using System.IO;
using System.Runtime.InteropServices;

namespace Evvinor.Plugin.Podcaster.Util
{
    public class PodcastFeedManager : IDisposable
    {
        /// <summary>
        /// True from the moment Request starts an idle worker until FeedJobChain finds the queue
        /// empty.
        /// </summary>
        public bool IsUsing;

        #region Internet Connection Check
        /// <summary>
        /// Flag bits that WinINet's InternetGetConnectedState writes; only the function's return
        /// value is used here.
        /// </summary>
        [Flags]
        enum InternetConnectionState : int
        {
            INTERNET_CONNECTION_MODEM = 0x1,
            INTERNET_CONNECTION_LAN = 0x2,
            INTERNET_CONNECTION_PROXY = 0x4,
            INTERNET_RAS_INSTALLED = 0x10,
            INTERNET_CONNECTION_OFFLINE = 0x20,
            INTERNET_CONNECTION_CONFIGURED = 0x40,      
        }
       
        [DllImport("WININET", CharSet = CharSet.Auto)]
        private static extern bool InternetGetConnectedState(ref InternetConnectionState lpdwFlags, int dwReserved);

        /// <summary>
        /// Returns WinINet's verdict; the flag bits written into conn are not inspected.
        /// </summary>
        private bool IsNetworkAvailable()
        {
            InternetConnectionState conn = 0;
            return PodcastFeedManager.InternetGetConnectedState(ref conn, 0);
        }
        #endregion

        #region Credential
        [DllImport("credui.dll", CharSet = CharSet.Unicode)]
        private static extern CredUIReturnCodes CredUIConfirmCredentials(string targetName, [MarshalAs(UnmanagedType.Bool)]bool confirm);

        /// <summary>
        /// With CharSet.Ansi the call binds to the ANSI entry point, and the StringBuilder buffers
        /// come back as ANSI text.
        /// </summary>
        [DllImport("credui.dll", CharSet = CharSet.Ansi)]
        private static extern CredUIReturnCodes CredUIPromptForCredentials( ref CREDUI_INFO credUI, string targetName, IntPtr reserved1, int iError, StringBuilder userName, int maxUserName, StringBuilder password, int maxPassword, [MarshalAs(UnmanagedType.Bool)]ref bool pfSave, CREDUI_FLAGS flags);

        /// <summary>
        /// Bit flags combined with | and passed straight to CredUIPromptForCredentials.
        /// </summary>
        [Flags] public enum CREDUI_FLAGS { 
        INCORRECT_PASSWORD         = 0x1,
        DO_NOT_PERSIST             = 0x2,
        REQUEST_ADMINISTRATOR      = 0x4,
        EXCLUDE_CERTIFICATES       = 0x8,
        REQUIRE_CERTIFICATE        = 0x10,
        SHOW_SAVE_CHECK_BOX        = 0x40,
        ALWAYS_SHOW_UI             = 0x80,
        REQUIRE_SMARTCARD          = 0x100,
        PASSWORD_ONLY_OK           = 0x200,
        VALIDATE_USERNAME          = 0x400,
        COMPLETE_USERNAME          = 0x800,
        PERSIST                    = 0x1000,
        SERVER_CREDENTIAL          = 0x4000,
        EXPECT_CONFIRMATION        = 0x20000,
        GENERIC_CREDENTIALS        = 0x40000,
        USERNAME_TARGET_CREDENTIALS= 0x80000,
        KEEP_USERNAME              = 0x100000,
    }

        /// <summary>
        /// Win32 codes the prompt can return; callers here test only for NO_ERROR.
        /// </summary>
        public enum CredUIReturnCodes
        {
            NO_ERROR = 0,
            ERROR_CANCELLED = 1223,
            ERROR_NO_SUCH_LOGON_SESSION = 1312,
            ERROR_NOT_FOUND = 1168,
            ERROR_INVALID_ACCOUNT_NAME = 1315,
            ERROR_INSUFFICIENT_BUFFER = 122,
            ERROR_INVALID_PARAMETER = 87,
            ERROR_INVALID_FLAGS = 1004,
        }

        /// <summary>
        /// Layout handed to the prompt; cbSize must hold the struct's marshalled size before the
        /// call, which PromptForCredentials sets.
        /// </summary>
        public struct CREDUI_INFO
        {
            public int    cbSize;
            public IntPtr hwndParent;
            public string pszMessageText;
            public string pszCaptionText;
            public IntPtr hbmBanner;
        }

        /// <summary>
        /// Wraps the native prompt with fixed 100-character buffers for user name and password,
        /// passing 100 as both maximum lengths. It copies the buffers back into the ref strings
        /// even when the result is not NO_ERROR.
        /// </summary>
        private static CredUIReturnCodes PromptForCredentials(
                                                ref CREDUI_INFO credUI,
                                                string targetName,
                                                int netError,
                                                ref string userName,
                                                ref string password,
                                                ref bool save,
                                                CREDUI_FLAGS flags)
        {
            StringBuilder userNameBuf = new StringBuilder(100);
            StringBuilder passwordBuf = new StringBuilder(100);

            // Set on the caller's ref copy so the native side sees the correct size.
            credUI.cbSize = Marshal.SizeOf(credUI);

            CredUIReturnCodes result = PodcastFeedManager.CredUIPromptForCredentials(
                                                                    ref credUI,
                                                                    targetName,
                                                                    IntPtr.Zero,
                                                                    netError,
                                                                    userNameBuf,
                                                                    100,
                                                                    passwordBuf,
                                                                    100,
                                                                    ref save,
                                                                    flags);
            userName = userNameBuf.ToString();
            password = passwordBuf.ToString();
            return result;
        }

        /// <summary>
        /// Shows the dialog for the URL's host, parented to PodcasterMainVM.WindowHandler and
        /// captioned with the host. The host is also the target name; isSaveCred returns the save
        /// choice from the dialog.
        /// </summary>
        public static CredUIReturnCodes AskCredential(Uri inputURL, ref string username, ref string password, ref bool isSaveCred)
        {
            string domain = inputURL.Host;

            CREDUI_INFO credUI = new CREDUI_INFO();
            credUI.hwndParent = PodcasterMainVM.WindowHandler;
            credUI.pszCaptionText = domain;
            credUI.pszMessageText = Evvinor.Locale.Resources.Res.MNU_ChannelAddress + " : " + domain;

            CREDUI_FLAGS flags = CREDUI_FLAGS.ALWAYS_SHOW_UI
                        | CREDUI_FLAGS.EXPECT_CONFIRMATION
                        | CREDUI_FLAGS.GENERIC_CREDENTIALS;

            CredUIReturnCodes result = PodcastFeedManager.PromptForCredentials( ref credUI, domain, 0, ref username, ref password, ref isSaveCred, flags);

            return result;
        }
        #endregion

        public delegate void OnStartFeedCallBack();
        public delegate void OnEndAllFeedingCallBack();

        /// <summary>
        /// StartCallback is raised from Request when an idle worker is started; EndAllCallback is
        /// raised from FeedJobChain once the queue is empty.
        /// </summary>
        public event OnStartFeedCallBack StartCallback;
        public event OnEndAllFeedingCallBack EndAllCallback;
        
        private Evvinor.Common.Metadata.MetadataManagerFacade _metadataManager;
        private ILogger _logger;
        private IProgressManager _progressManager;
        /// <summary>
        /// Pending jobs; Request enqueues on the caller's thread while FeedThreadFunc dequeues on
        /// the worker, so both do so under a lock on this queue.
        /// </summary>
        private Queue<FeedJob> _jobs;
        /// <summary>
        /// Runs one job per RunWorkerAsync; FeedJobChain starts the next run.
        /// </summary>
        private BackgroundWorker _feedThread;

        /// <summary>
        /// Wires the worker so each completed run flows into FeedJobChain; nothing runs until the
        /// first Request.
        /// </summary>
        public PodcastFeedManager(ILogger logger, IProgressManager progressManager)
        {
            this._logger = logger;
            this._progressManager = progressManager;
            this._metadataManager = new MetadataManagerFacade();
            this._jobs = new Queue<FeedJob>();
            this._feedThread = new BackgroundWorker();
            this._feedThread.WorkerSupportsCancellation = true;
            this._feedThread.DoWork += new DoWorkEventHandler(this.FeedThreadFunc);
            this._feedThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.FeedJobChain);
        }

        /// <summary>
        /// Enqueueing and progress registration happen together under the lock, so the worker never
        /// dequeues a job that has not been registered. If the worker is busy, the job waits until
        /// FeedJobChain picks it up.
        /// </summary>
        public void Request(string URLPath, string initPath, FeedJobType jobType, FeedingComplete callBack, JobFrom from)
        {
            FeedJob job;
            
            lock (_jobs)
            {
                _jobs.Enqueue(job = new FeedJob(URLPath, initPath, jobType, callBack, from));
                _progressManager.RegisterTask(job);
            }

            // If a run is already in progress, the new job is reached through FeedJobChain instead
            // of a second start.
            if (!_feedThread.IsBusy)
            {
                if (this.StartCallback != null)
                    StartCallback();

                IsUsing = true;
                _feedThread.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Runs on the worker thread and takes at most one job. With an empty queue it returns
        /// without setting a result, so FeedJobChain then receives null.
        /// </summary>
        private void FeedThreadFunc(object sender, DoWorkEventArgs e)
        {
            FeedJob job = null;

            lock (_jobs)
            {
                if (_jobs.Count > 0)
                    job = _jobs.Dequeue();
            }

            if (job == null)
                return;

            try
            {
                this.RequestAddChannel(job);
            }
            catch (Exception ex)
            {
                // A job that throws still ends, as an unknown failure.
                Log(string.Format("RequestAddChannel - {0}", ex.ToString()));
                job.JobResult = FeedFailReason.Unknown;
            }
            // The job itself is the result, so FeedJobChain can end and deregister it.
            e.Result = job;
        }

        /// <summary>
        /// Completion handler for each run: it ends the job, removes it from the progress manager,
        /// then either schedules another run or, with the queue empty, raises EndAllCallback and
        /// clears IsUsing. When e.Result is null, End is skipped but DeRegisterTask still receives
        /// null.
        /// </summary>
        private void FeedJobChain(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Result is FeedJob)
                (e.Result as FeedJob).End();

            this._progressManager.DeRegisterTask(e.Result as FeedJob);

            lock (_jobs)
            {
                if (_jobs.Count > 0)
                {
                    // The next run is posted to the application dispatcher at Background priority
                    // instead of being started here. IsBusy is checked again because Request may
                    // have started the worker in the meantime, and RunWorkerAsync throws on a busy
                    // worker.
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => 
                        { 
                        if(!_feedThread.IsBusy) 
                            _feedThread.RunWorkerAsync();
                        }));
                }
                else
                {
                    if (this.EndAllCallback != null)
                    {
                        this.EndAllCallback();
                    }
                    IsUsing = false;
                }
            }
        }

        /// <summary>
        /// Steps run in order: network check, download, parse through ChannelInfo.Init, then
        /// thumbnail. ResultParam is set first so the job carries a ChannelInfo even when a step
        /// fails. ChannelState records the outcome: DownloadFail for no network or a failed
        /// download, ConnectionFail for content Init rejects, and Normal on success.
        /// </summary>
        private void RequestAddChannel(FeedJob job)
        {
            ChannelInfo newChannel = new ChannelInfo();
            newChannel.ChannelURL = job.URLPath;
            job.ResultParam = newChannel;

            if (!IsNetworkAvailable())
            {
                job.JobResult = FeedFailReason.NetworkFail;
                newChannel.ChannelState = ChannelStatus.DownloadFail;
                return;
            }

            string data = string.Empty;
            job.JobResult = this.ReadRemoteRSS(job.URLPath, ref data);
            
            if (job.JobResult != FeedFailReason.None)
            {
                newChannel.ChannelState = ChannelStatus.DownloadFail;
                return;
            }

            if (!newChannel.Init(job.URLPath, data, job.InitFolderPath))
            {
                Log("LoadXML - FAILED");
                job.JobResult = FeedFailReason.InValid;
                newChannel.ChannelState = ChannelStatus.ConnectionFail;
                return;
            }

            ImageMetadata imageMetadata = new ImageMetadata();
            // The thumbnail is optional; a failed metadata read leaves ThumbnailImage unset
            // without failing the job.
            if (this._metadataManager.GetImageMetadata(newChannel.LocalImagePath, ref imageMetadata))
            {
                newChannel.ThumbnailImage = imageMetadata.Image;
            }
            job.JobResult = FeedFailReason.None;

            newChannel.ChannelState = ChannelStatus.Normal;


            Log("LoadXML - SUCCESS");
        }

        /// <summary>
        /// Returns None on success with the feed text in data, or a failure reason otherwise;
        /// exceptions do not escape. The inner try fetches and checks the XML, the middle catch
        /// handles HTTP 401 by supplying credentials, and the outer catches classify whatever is
        /// left.
        /// </summary>
        private FeedFailReason ReadRemoteRSS(string URLPath, ref string data)
        {
            FeedFailReason result = FeedFailReason.None;

            try
            {
                try
                {
                    // The first attempt uses the current Windows login. A 401 from the server
                    // throws a WebException with ProtocolError status and goes to the
                    // authentication branch.
                    data = RequestDataToRemote(URLPath, CredentialCache.DefaultCredentials);
                    // An empty body is marked TimeOut for now; the parse loop below resets it to
                    // None if a refetch parses.
                    if (string.IsNullOrEmpty(data))
                        result = FeedFailReason.TimeOut;

                    // Up to five tries: each parse failure, including on empty data, which LoadXml
                    // rejects, refetches and logs. If no attempt parses, result keeps the value
                    // set above and data holds the last fetch.
                    for (int i = 0; i < 5; i++)
                    {
                        try
                        {
                            XmlDocument doc = new XmlDocument();
                            doc.LoadXml(data);
                            result = FeedFailReason.None;
                            break;
                        }
                        catch (Exception ex)
                        {
                            data = RequestDataToRemote(URLPath, CredentialCache.DefaultCredentials);
                            Log(string.Format("ReadRemoteRSS - {0}", ex.ToString()));
                        }
                    }
                }
                catch (WebException webE)
                {
                    // Only a 401 with ProtocolError status enters the credential loop; any other
                    // WebException is rethrown at the end of this branch.
                    HttpWebResponse errorResponse = webE.Response as HttpWebResponse;

                    // Authentication error
                    if (errorResponse != null && errorResponse.StatusCode == HttpStatusCode.Unauthorized && webE.Status == WebExceptionStatus.ProtocolError)
                    {
                        // Loops until a fetch with credentials returns, the user cancels the
                        // prompt (AuthFail), or a non-401 error occurs. Each 401 removes the
                        // stored entry for the host, so the next pass shows the prompt. When
                        // nothing was stored, RemoveCred changes nothing and the prompt appears
                        // again.
                        while (true)
                        {
                            try
                            {
                                string userID = "";
                                string userPW = "";
                                CredUIReturnCodes ret;
                                bool isSave = false;

                                // Get stored cred information.
                                CredManager.CredInfo credInfo = CredManager.Instance.GetCredInfo(URLPath);
                                // A stored login is used without prompting; isSave then stays
                                // false, so it is not written again.
                                if (credInfo == null)
                                {
                                    Uri inputPath = new Uri(URLPath);
                                    ret = AskCredential(inputPath, ref userID, ref userPW, ref isSave);
                                }
                                else
                                {
                                    userID = credInfo.UserID;
                                    userPW = credInfo.UserPW;
                                    ret = CredUIReturnCodes.NO_ERROR;
                                }

                                if (ret == CredUIReturnCodes.NO_ERROR)
                                {
                                    // SetCredInfo runs only after this fetch returns, because
                                    // RequestDataToRemote throws on a refused login before the
                                    // save is reached.
                                    data = RequestDataToRemote(URLPath, new NetworkCredential(userID, userPW));
                                    if (isSave == true)
                                        CredManager.Instance.SetCredInfo(URLPath, userID, userPW);
                                }
                                else
                                {
                                    result = FeedFailReason.AuthFail;
                                }

                                break;
                            }
                            catch (WebException webEx)
                            {
                                // Only a retry refused with 401 drops the login and asks again.
                                HttpWebResponse retryResponse = webEx.Response as HttpWebResponse;
                                if (retryResponse != null && retryResponse.StatusCode == HttpStatusCode.Unauthorized && webEx.Status == WebExceptionStatus.ProtocolError)
                                {
                                    CredManager.Instance.RemoveCred(URLPath);
                                    continue;
                                }
                                else
                                {
                                    // Leaves the whole credential branch and lands in the outer
                                    // WebException handler.
                                    throw webEx;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Anything else, such as a malformed URL passed to new Uri or a
                                // settings failure, ends the loop as Unknown.
                                Log(string.Format("ReadRemoteRSS - {0}", ex.ToString()));
                                result = FeedFailReason.Unknown;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Non-401 errors from the first fetch or the parse loop reach the outer
                        // handler from here.
                        throw webE;
                    }
                }
            }
            catch (WebException Ex)
            {
                // Causes are classified in order: an inner SocketException first (timeout versus
                // anything else), then the WebException status, then the HTTP status code of the
                // response. For example, a 404 response without an inner exception reaches the
                // status-code check and becomes InValid.
                Log(Ex.ToString());
                Log(string.Format("WebException - {0}", Ex.Status.ToString()));

                if (Ex.InnerException != null)
                {
                    Log(Ex.InnerException.ToString());
                    // An inner exception of another type leaves result as it was.
                    if (Ex.InnerException is SocketException)
                    {
                        if ((Ex.InnerException as SocketException).SocketErrorCode == SocketError.TimedOut)
                        {
                            result = FeedFailReason.TimeOut;
                        }
                        else
                        {
                            result = FeedFailReason.NetworkFail;
                        }
                    }
                }
                else if (Ex.Status == WebExceptionStatus.Timeout)
                {
                    result = FeedFailReason.TimeOut;
                }
                else if (Ex.Status == WebExceptionStatus.NameResolutionFailure)
                {
                    result = FeedFailReason.NetworkFail;
                }
                else
                {
                    HttpWebResponse errorResponse = Ex.Response as HttpWebResponse;
                    Log(string.Format("Web Response - {0}", errorResponse));

                    if (errorResponse == null)
                    {
                        result = FeedFailReason.NetworkFail;
                    }
                    else
                    {
                        // Gateway and request timeouts count as NetworkFail, not TimeOut.
                        if (errorResponse.StatusCode == HttpStatusCode.BadGateway
                            || errorResponse.StatusCode == HttpStatusCode.GatewayTimeout
                            || errorResponse.StatusCode == HttpStatusCode.RequestTimeout)
                            result = FeedFailReason.NetworkFail;
                        else if (errorResponse.StatusCode == HttpStatusCode.NotFound)
                            result = FeedFailReason.InValid;
                        else if (errorResponse.StatusCode == HttpStatusCode.Unauthorized && Ex.Status == WebExceptionStatus.ProtocolError)
                            result = FeedFailReason.AuthFail;
                        else
                            result = FeedFailReason.NetworkFail;

                    }
                }
            }
            catch (UriFormatException Ex2)
            {
                // WebRequest.Create throws this for a malformed URL, so the feed address is
                // reported as invalid.
                Log(string.Format("Exception - {0}", Ex2.Message));
                result = FeedFailReason.InValid;
            }
            catch (Exception Ex3)
            {
                Log(string.Format("Exception - {0}", Ex3.Message));
                result = FeedFailReason.Unknown;
            }

            return result;
        }

        /// <summary>
        /// Downloads the URL as text with a two-minute limit (2 * 60 * 1000 = 120000 ms) on both
        /// the response and stream reads. The text is decoded with the HTTP charset, or with
        /// Encoding.Default when that charset is missing or unknown. It then looks for a charset or
        /// encoding declaration inside the text and, if that names a different encoding, fetches
        /// the whole document again and decodes it with that one.
        /// </summary>
        private string RequestDataToRemote(string URLPath, ICredentials cred)
        {
            string data;
            HttpWebRequest myReq = null;
            HttpWebResponse response = null;
            int TIMEOUTVALUE = 2 * 60 * 1000;
            try
            {
                myReq = WebRequest.Create(URLPath) as HttpWebRequest;
                Log("WebRequest Create");
                myReq.Timeout = TIMEOUTVALUE;
                myReq.Method = "GET";
                myReq.UserAgent = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 6.1; Trident/4.0; SLCC2; .NET CLR 2.0.50727; .NET CLR 3.5.30729; .NET CLR 3.0.30729; .NET4.0C; MS-RTC LM 8; Tablet PC 2.0)";
                // ReadRemoteRSS passes the Windows login first and a NetworkCredential after a
                // 401.
                myReq.Credentials = cred;

                // GetResponse throws WebException for HTTP error statuses such as 401 or 404,
                // which is how callers see those failures.
                response = myReq.GetResponse() as HttpWebResponse;

                string charSet = response.CharacterSet;

                using (System.IO.Stream receiveStream = response.GetResponseStream())
                {
                    Encoding encType = Encoding.Default;
                    try
                    {
                        // CharacterSet may be empty or unknown; GetEncoding then throws and
                        // Encoding.Default stays.
                        encType = Encoding.GetEncoding(charSet);
                    }
                    catch { }// do nothing

                    
                    Log("WebRequest GetResponse");
                    receiveStream.ReadTimeout = TIMEOUTVALUE;
                    // Pipes the stream to a higher level stream reader with the required encoding format. 
                    using (System.IO.StreamReader readStream = new System.IO.StreamReader(receiveStream, encType))
                    {
                        data = readStream.ReadToEnd();
                        Log("XML Stream Read");
                    }
                }

                // Bodies of 10 characters or fewer skip the declared-encoding check.
                if (data != null && data.Length > 10)
                {
                    // charset= is searched first, and encoding= only if charset= is absent; for
                    // encoding=, a match at index 0 is treated as absent.
                    int charSetEndPos = data.IndexOf("charset=");
                    if (charSetEndPos == -1)
                    {
                        charSetEndPos = data.IndexOf("encoding=");
                        if (charSetEndPos > 0)
                            charSetEndPos += "encoding=".Length;
                    }
                    else
                    {
                        charSetEndPos += "charset=".Length;
                    }

                    if (charSetEndPos > 0)
                    {
                        // Example with encoding="utf-8": charSetEndPos lands on the opening quote,
                        // the search for the closing delimiter starts one past it, and the
                        // substring from charSetEndPos + 1 up to the closing quote yields utf-8.
                        int charSetValueEndPos = data.IndexOfAny(new char[] { ' ', '\"', ';', '\'', '?' }, charSetEndPos + 1);
                        string newCharSet = data.Substring(charSetEndPos + 1, charSetValueEndPos - charSetEndPos - 1);
                        // Refetches only when the declared name differs from the HTTP charset
                        // (ignoring case) and from the web name of the system default encoding.
                        if (newCharSet.ToUpper() != (charSet ?? string.Empty).ToUpperInvariant() && !newCharSet.Equals(Encoding.Default.WebName, StringComparison.OrdinalIgnoreCase))
                        {
                            try
                            {
                                // An unknown name throws here and is logged, keeping the text from
                                // the first read.
                                Encoding.GetEncoding(newCharSet); // Check Validity

                                HttpWebRequest charSetReq = WebRequest.Create(URLPath) as HttpWebRequest;
                                Log("WebRequest Create");
                                charSetReq.Timeout = TIMEOUTVALUE;
                                charSetReq.Method = "GET";
                                charSetReq.UserAgent = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 6.1; Trident/4.0; SLCC2; .NET CLR 2.0.50727; .NET CLR 3.5.30729; .NET CLR 3.0.30729; .NET4.0C; MS-RTC LM 8; Tablet PC 2.0)";
                                charSetReq.Credentials = cred;

                                // A second full GET; data is replaced only once this read
                                // completes.
                                response = charSetReq.GetResponse() as HttpWebResponse;

                                using (System.IO.Stream receiveStream = response.GetResponseStream())
                                {
                                    Encoding encType = Encoding.Default;
                                    try
                                    {
                                        encType = Encoding.GetEncoding(newCharSet);
                                    }
                                    catch { } // do nothing


                                    Log("WebRequest GetResponse");
                                    receiveStream.ReadTimeout = TIMEOUTVALUE;
                                    // Pipes the stream to a higher level stream reader with the required encoding format. 
                                    using (System.IO.StreamReader readStream = new System.IO.StreamReader(receiveStream, encType))
                                    {
                                        data = readStream.ReadToEnd();
                                        Log("XML Stream Read");
                                    }
                                }
                            }
                            catch (Exception readEx)
                            {
                                Log(readEx.ToString());
                            }
                        }
                    }
                }
            }
            finally
            {
                // The first request is aborted and the response held in response is closed,
                // whether or not an exception occurred.
                if (myReq != null)
                {
                    myReq.Abort();
                    myReq = null;
                }
                if (response != null)
                {
                    response.Close();
                    response = null;
                }
            }
            return data;
        }

        /// <summary>
        /// Drops pending jobs and unhooks the worker handlers, so a run still in progress no longer
        /// chains into FeedJobChain. It then requests cancellation if the worker is busy and
        /// disposes it; afterwards _jobs is null.
        /// </summary>
        public void Dispose()
        {
            if (this._jobs != null)
            {
                if (this._jobs.Count > 0)
                {
                    this._jobs.Dequeue();
                }
                this._jobs.Clear();
                this._jobs = null;
            }
            this._feedThread.DoWork -= new DoWorkEventHandler(this.FeedThreadFunc);
            this._feedThread.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(this.FeedJobChain);
            if (this._feedThread.IsBusy)
            {
                this._feedThread.CancelAsync();
            }
            this._feedThread.Dispose();
        }

        private void Log(string message)
        {
            // Does nothing without a logger; every message gets the same prefix and the level
            // value 3.
            if (this._logger != null)
                this._logger.Log(string.Format("[NEW Podcaster] : {0}", message), 3);
        }
    }
}
