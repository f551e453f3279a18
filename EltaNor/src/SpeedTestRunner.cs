/*
 * Measures download and upload throughput against speed test servers, and picks a server by ping
 * latency. The expected call order is InitialiseCore, RefreshServerList to fill the server list,
 * UpdateLatencyData to ping each server, and GetBestServerForTesting to choose one. The chosen
 * server is then passed to CalcDownloadSpeed or CalcUploadSpeed. Each test starts worker threads
 * or tasks that loop on HTTP transfers and add to shared byte counters until a cancellation timer
 * fires. A one-second timer turns counter deltas into per-second bit samples and keeps a trimmed
 * average in a result field, which the test returns once every worker has finished.
 */
using EltaNor.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace EltaNor {

    /// <summary>
    /// SpeedTest Core Interface Entry Point
    /// </summary>
    public class SpeedTestRunner : ISpeedTestCore {
        /// <summary>
        /// Singleton Instance of Class
        /// </summary>
        public static ISpeedTestCore Instance { get; private set; }

        /// <summary>
        /// Collection of servers
        ///  Default Empty List rx'ed by clients !!
        /// </summary>
        public IEnumerable<ISpeedTestServer> ServerList => _servers;

        /// <summary>
        /// Supplies the API host, SSL and port settings, thread count, test lengths and the Debug
        /// flag that gates Debug logging.
        /// </summary>
        SpeedTestConfig _config = null;
        /// <summary>
        /// Starts as an empty list in the constructor and is replaced only by RefreshServerList
        /// with a non-empty list, so ServerList is never null.
        /// </summary>
        List<ISpeedTestServer> _servers = null;
        /// <summary>
        /// May be null; the private logging wrappers at the end of the class check for that before
        /// every call.
        /// </summary>
        ISpeedTestLogger _logger = null;
        /// <summary>
        /// Assigned a new value at the start of each download test and sent as TestID on download
        /// and upload requests, so the requests of one run share it; CalcUploadSpeed does not
        /// assign it.
        /// </summary>
        Guid _testGuid;

        /// <summary>
        /// Class ctor
        /// </summary>
        /// <param name="configuration">Core Config</param>
        /// <param name="logger">Interface to Logger</param>
        SpeedTestRunner(SpeedTestConfig configuration, ISpeedTestLogger logger) {
            // Only InitialiseCore can reach this constructor, since it is private.
            _config = configuration;
            _servers = new List<ISpeedTestServer>();
            _logger = logger;
        }

        /// <summary>
        /// Internal Helper function to construct the SpeedTest API BaseURL
        /// </summary>
        /// <returns>API BaseURL</returns>
        public string GetSpeedTestAPIBaseURL() {
            string Protocol = _config.UseSSL ? "https" : "http";
            // Any port of 0 or below falls back to the scheme's default, 443 or 80.
            string Port = _config.APIHostPort > 0 ? _config.APIHostPort.ToString() : _config.UseSSL ? "443" : "80";
            return $"{Protocol}://{_config.APIHostDomainName}:{Port}";
        }

        /// <summary>
        /// Construct an API base URL from the server details
        /// </summary>
        /// <param name="server">Target Server</param>
        /// <returns>Server API BaseURL</returns>
        public static string GetServerAPIBaseURL(ISpeedTestServer server) {
            // Uses the same rule as the API URL: a ServerPort of 0 or below becomes 443 with SSL
            // and 80 without.
            string Protocol = server.ServerSSL ? "https" : "http";
            string Port = server.ServerPort > 0 ? server.ServerPort.ToString() : server.ServerSSL ? "443" : "80";
            return $"{Protocol}://{server.ServerDomainName}:{Port}";
        }

        // The default testing delay 2sec, this can tried and tweaked as necessary etc
        int DownloadBackoffDelayInSeconds = 2;

        #region Interface Impls

        /// <summary>
        /// Return the server flagged as the best for testing advice
        /// </summary>
        /// <returns>Best server interface</returns>
        public ISpeedTestServer GetBestServerForTesting() {
            // Stays null when the list is empty or no server is available, so callers must handle
            // a null result.
            ISpeedTestServer bestServer = null;
            foreach (ISpeedTestServer server in _servers) {
                if (server.IsAvailable) {
                    // The first available server is taken as it is; each later one replaces it
                    // only if it has a measured ping (above -1) strictly lower, so ties keep the
                    // earlier server.
                    if (bestServer == null) {
                        bestServer = server;
                    } else if (bestServer != null && server.LastLatencyPing > -1 && server.LastLatencyPing < bestServer.LastLatencyPing) {
                        bestServer = server;
                    }
                }
            }
            return bestServer;
        }

        /// <summary>
        /// API Entry Point to Core initialisation
        /// </summary>
        /// <param name="configuration">Core Config</param>
        /// <param name="logger">Interface to Logger</param>
        /// <returns>Class Instance or Interface type</returns>
        public static ISpeedTestCore InitialiseCore(SpeedTestConfig configuration, ISpeedTestLogger logger) {
            // Only the first call builds the instance; later calls return it and ignore their
            // configuration and logger arguments.
            if (Instance == null) {
                Instance = new SpeedTestRunner(configuration, logger);
            }
            return Instance;
        }

        /// <summary>
        /// The server with this ID from the list, or null
        /// </summary>
        /// <param name="ServerID"></param>
        /// <returns></returns>
        public ISpeedTestServer GetServerByID(string ServerID) {
            // String equality here is exact and case sensitive; the first match wins and null is
            // returned when nothing matches.
            return _servers.FirstOrDefault(s => s.ServerID == ServerID);
        }

        /// <summary>
        /// DI Call to overwrite logger
        /// </summary>
        /// <param name="logger"></param>
        public void SetLogger(ISpeedTestLogger logger) {
            _logger = logger;
        }

        /// <summary>
        /// Retrieve the server list from the Speedtest API host
        /// </summary>
        public bool RefreshServerList() {
            // The fetch runs as a task and is then waited on, so this method blocks until the list
            // arrives or the request fails.
            Task<int> Refresher;
            try {
                Refresher = Task.Run(async () => {
                    string URL = GetSpeedTestAPIBaseURL();
                    using (HttpClient httpClient = new HttpClient()) {
                        //Use the Provided Generated Client
                        Client Client = new Client(URL, httpClient);

                        // Client is built over the API base URL and the local HttpClient, which is
                        // disposed when this block ends.
                        var Items = await Client.GetServerListAsync().ConfigureAwait(false);

                        // An empty response leaves the previous list in place instead of clearing
                        // it.
                        if (Items.Count > 0) {
                            List<ISpeedTestServer> List = new List<ISpeedTestServer>();
                            foreach (var Item in Items) {
                                // Each new entry starts marked available with a ping of -1 until
                                // UpdateLatencyData measures it.
                                List.Add(new SpeedTestServer(Item));
                            }
                            // The finished list is assigned in one step, so ServerList never shows
                            // a half-built list.
                            _servers = List;
                        }

                        // Reports the list now held, which is still the old one when the response
                        // was empty.
                        Debug($"Found {_servers.Count} known servers");

                        return Items.Count;
                    }
                });
                // Any failure inside the task reaches the catch below wrapped in an
                // AggregateException.
                Task.WaitAll(Refresher);
            } catch (Exception E) {
                // Any failure is logged and reported as false; the old server list is kept.
                _logger.Error("error", E);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Iteration through local list doing a network ping on each saving their latency
        /// </summary>
        /// <returns>Always 0</returns>
        public int UpdateLatencyData() {
            Debug("UpdateLatencyData Started");

            // An empty list skips all pinging and still returns 0.
            if (_servers != null && _servers.Count > 0) {
                Debug($"UpdateLatencyData -> Found {_servers.Count} servers to query");

                List<Task<bool>> AllTasks = new List<Task<bool>>();

                foreach (ISpeedTestServer Item in _servers) {
                    // Each server gets its own HttpClient with a no-cache header, so the ping goes
                    // to the server itself.
                    Task<bool> Updater = Task.Run(() => {
                        using (HttpClient httpClient = new HttpClient()) {
                            //Give each server a short time to respond
                            httpClient.DefaultRequestHeaders.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue() { NoCache = true };
                            // A server that takes longer than five seconds throws a timeout, which
                            // the catch below treats as unavailable.
                            httpClient.Timeout = new TimeSpan(0, 0, 5);
                            try {
                                // Both values are reset before the request, so any failure path
                                // leaves the server marked unavailable with a ping of -1.
                                Item.LastLatencyPing = -1;
                                Item.IsAvailable = false;

                                DateTime Start = DateTime.Now;
                                // A new GUID in the query string makes every ping URL distinct, so
                                // no cache along the way can answer it.
                                var Req = new HttpRequestMessage(HttpMethod.Get, $"{GetServerAPIBaseURL(Item)}/apiv1/Ping?spludge={Guid.NewGuid()}");
                                // The elapsed time covers the whole request and the response
                                // headers, because Result blocks until SendAsync completes.
                                var Resp = httpClient.SendAsync(Req).Result;
                                double TotalMS = (DateTime.Now - Start).TotalMilliseconds;
                                if (Resp.StatusCode == System.Net.HttpStatusCode.OK) {
                                    using (var ReadStream = Resp.Content.ReadAsStreamAsync().Result) {
                                        StreamReader SR = new StreamReader(ReadStream, Encoding.UTF8);
                                        // Exactly four characters are read; a shorter body fails
                                        // the length check and counts as an invalid response.
                                        char[] Buffer = new char[4];
                                        if (SR.ReadBlock(Buffer, 0, 4) == 4) {
                                            string Response = new string(Buffer);
                                            Debug("Got Response " + Response);
                                            if (Response == "PONG") {
                                                // The cast to int happens before the division, so a
                                                // round trip of 85.7 ms becomes 85 and then 42 ms,
                                                // an estimate of one-way latency.
                                                Item.LastLatencyPing = (int)TotalMS / 2;
                                                Item.IsAvailable = true;
                                                Debug($"Server {Item.ServerName} reponded well in {Item.LastLatencyPing}ms");
                                            } else {
                                                Debug($"Server " + Item.ServerName + " gave invalid response");
                                            }
                                        } else {
                                            Debug($"Server " + Item.ServerName + " gave invalid response");
                                        }
                                    }
                                } else {
                                    // Any status other than 200 marks the server unavailable and
                                    // clears its ping.
                                    Item.IsAvailable = false;
                                    Item.LastLatencyPing = -1;
                                    Debug($"Server {Item.ServerName} failed to respond - code {Resp.StatusCode}");
                                }
                            } catch (Exception) {
                                //If we timeout
                                Item.IsAvailable = false;
                                // Timeouts, refused connections and read errors all land here.
                                Item.LastLatencyPing = -1;
                                Debug("Server " + Item.ServerName + " failed to respond");
                            }
                        }
                        return true;
                    });
                    AllTasks.Add(Updater);
                    Task.WaitAll(AllTasks.ToArray());
                }
            }

            Debug("UpdateLatencyData Finished");
            return 0;
        }

        /// <summary>
        /// Shared by a test run, its workers and the one-second timer callback. LastSample and
        /// Cooked hold the sampling state, the byte counters are bumped by the workers, and the ret
        /// fields hold the latest averaged result.
        /// </summary>
        long LastSample;
        /// <summary>
        /// Each test builds a new timer and sets this back to null after stopping it.
        /// </summary>
        System.Timers.Timer CookSample = null;
        List<double> Cooked;
        long TotalBytesRead;
        long TotalBytesWritten;
        long ThreadCount;
        long CurrentThreadCount;
        double retDownloadSpeed;
        double retUploadSpeed;
        DateTime TestStartTime;

        /// <summary>
        /// Called every second during an upload test; it records one bit-count sample and
        /// recomputes the trimmed average into retUploadSpeed.
        /// </summary>
        void HandleUploadSample(object sender, ElapsedEventArgs e) {
            // Sampling happens only while the number of running upload tasks equals ThreadCount,
            // so ticks while tasks are still starting or ending are skipped.
            if (CurrentThreadCount == ThreadCount) {//Bail if any threads exited

                // Because the timer ticks each second, the byte delta since the last tick is a
                // bytes-per-second figure.
                long BytesTransfered = TotalBytesWritten - LastSample;//Work out the difference
                // A tick with no new bytes adds no sample and leaves LastSample unchanged, so the
                // next delta covers both seconds.
                if (BytesTransfered == 0) {
                    return;
                }
                else {
                    LastSample = TotalBytesWritten;
                }

                // Multiplying by 8 converts bytes to bits; 1,250,000 bytes in one tick becomes a
                // sample of 10,000,000 bits per second.
                double Bits = BytesTransfered * 8;

                Cooked.Add(Bits);

                double BitsPerSecond = 0;

                // After sorting ascending, the entries skipped at the start are the smallest
                // samples, not the earliest ones.
                Cooked.Sort();//Yeah so I'm lazy !

                //Don't want to cover up transfer issues by including zero or missing entries

                //Disregard the last two percent of samples and
                //Ignore the first 50% of samples on the basis that TCP speed test apps always
                //overload TCP windows early on
                //This is a "test" of assuming IO is consistent on the most favourable hardware available
                int StartOffset = (int)(((double)Cooked.Count / 100) * 50);
                // With 10 samples StartOffset is 5 and EndOffset is 0, so samples 5 to 9 are
                // averaged; with 100 samples StartOffset is 50 and EndOffset is 2, so samples 50
                // to 97 are averaged, 48 in all.
                int EndOffset = (int)(((double)Cooked.Count / 100) * 2);
                double UsedSamples = 0;

                // StartOffset is at most half of Count and EndOffset at most 2 percent of it, so
                // at least one sample is always used and the division below never divides by zero.
                for (int Smp = StartOffset; Smp < Cooked.Count - EndOffset; ++Smp) {
                    UsedSamples++;
                    BitsPerSecond += Cooked[Smp];
                }

                retUploadSpeed = (BitsPerSecond / UsedSamples);
                Debug($"Upload Avg Speed {BitsPerSecondDisplayStr(retUploadSpeed)} TotalBytesWritten: {TotalBytesWritten} UsedSamples: {UsedSamples}");
            }
        }

        /// <summary>
        /// Holds the bytes sent by every upload; UploadAsync sends only its first sizeInBytes
        /// bytes, so that size must not exceed this array's length or the MemoryStream constructor
        /// throws.
        /// </summary>
        byte[] uploadbuffer;

        /// <summary>
        /// Times a single 65535-byte upload and returns the rate in bytes per millisecond, which
        /// CalcUploadSpeed uses to size its buffer.
        /// </summary>
        public async Task<double> PreTestUploadSpeed(ISpeedTestServer server) {
            // The buffer must exist before UploadAsync runs, since the upload body is read from
            // it.
            uploadbuffer = new byte[262144];
            double EstSpeed = 0;
            // The single upload is cancelled if it outlasts the configured upload test length.
            CancellationTokenSource Canc = new CancellationTokenSource(TimeSpan.FromSeconds(_config.UploadTestLengthInSeconds));
            using (HttpClient httpClient = new HttpClient()) {
                string URL = GetServerAPIBaseURL(server);
                httpClient.DefaultRequestHeaders.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue() { NoCache = true };

                DateTime Start = DateTime.Now;
                // This call also adds to TotalBytesWritten and the server counters, which
                // CalcUploadSpeed resets afterwards so the estimate does not count toward the
                // result.
                await UploadAsync(httpClient, URL, Guid.NewGuid(), _testGuid, 65535, Canc.Token).ConfigureAwait(false);
                double End = (DateTime.Now - Start).TotalMilliseconds;
                if (End > 0) {
                    // For example, 65535 bytes in 100 ms gives 655.35, which CalcUploadSpeed maps
                    // to the 262144-byte buffer.
                    EstSpeed = 65535 / End;
                    Debug($"EstSpeed {EstSpeed}");
                } else
                    EstSpeed = 65535;
            }

            return EstSpeed;
        }

        /// <summary>
        /// Running totals parsed from the server's upload replies: bytes received and milliseconds
        /// spent, as the server reports them.
        /// </summary>
        long ServerUploadBytes;
        double ServerUploadMS;

        /// <summary>
        /// Execute Upload Test Vs Target Server
        /// </summary>
        /// <param name="server"></param>
        /// <returns></returns>
        public double CalcUploadSpeed(ISpeedTestServer server) {
            Task<double> EstTask = PreTestUploadSpeed(server);
            EstTask.Wait();
            // An estimate above 10000 bytes per ms picks 524288 bytes, one above 50 picks 262144,
            // and anything else picks 65536.
            if (EstTask.Result > 10000) {
                uploadbuffer = new byte[524288];
            } else if (EstTask.Result > 50) {
                uploadbuffer = new byte[262144];
            } else {
                uploadbuffer = new byte[65536];
            }
            Debug($"Using upload buffer size {uploadbuffer.Length}");

            // The counters and samples are reset only after the estimate upload, so the estimate's
            // bytes are not part of the measured speed.
            LastSample = 0;
            TotalBytesWritten = 0;
            // The list is created with room for 500 samples, so it rarely needs to grow while the
            // test runs.
            Cooked = new List<double>(500);//Pre-Allocate buffers to remove GC delay
            // The timer fires every second on a thread pool thread and runs HandleUploadSample
            // against the counters the upload tasks update.
            CookSample = new System.Timers.Timer(1000);
            CookSample.Elapsed += HandleUploadSample;
            // HandleUploadSample records samples only while CurrentThreadCount equals this value.
            ThreadCount = _config.MaxThreads; CurrentThreadCount = 0;
            ServerUploadBytes = 0;
            ServerUploadMS = 0;
            // Every upload task stops starting new uploads once this token is cancelled after the
            // configured upload length; an upload in flight is cancelled with it.
            CancellationTokenSource Canc = new CancellationTokenSource(TimeSpan.FromSeconds(_config.UploadTestLengthInSeconds));

            List<Task> AllTasks = new List<Task>();
            for (int i = 0; i < ThreadCount; ++i) {
                // Each task owns its own HttpClient and uploads back to back until the token is
                // cancelled.
                var UploadTask = Task.Run(async () => {
                    try {
                        string URL = GetServerAPIBaseURL(server);
                        using (HttpClient httpClient = new HttpClient()) {
                            httpClient.DefaultRequestHeaders.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue() { NoCache = true };
                            // Counted only once the client exists, so the timer waits until every
                            // task is ready before taking samples.
                            Interlocked.Increment(ref CurrentThreadCount);

                            // Each pass posts the current buffer with a new GUID in the query
                            // string, so no request can be answered from a cache.
                            while (!Canc.IsCancellationRequested)
                                await UploadAsync(httpClient, URL, Guid.NewGuid(), _testGuid, uploadbuffer.Length, Canc.Token).ConfigureAwait(false);

                            Interlocked.Decrement(ref CurrentThreadCount); CurrentThreadCount--;
                        }
                    } catch (TaskCanceledException) {  } catch (Exception E) { Error(E.Message, E); }
                }, Canc.Token);

                AllTasks.Add(UploadTask);
            }

            // The timer starts only after all tasks are launched, so the first samples come once
            // uploads are running.
            CookSample.Start();

            // This blocks until every upload task has ended or been cancelled; after that the
            // timer is stopped and the sample list is logged.
            Task.WaitAll(AllTasks.ToArray());

            CookSample.Stop();
            CookSample = null;

            foreach (double d in Cooked)
                Debug($"Upload Sample - {d}");

            // The result is the average stored by the last timer tick that recorded a sample, not
            // a value computed here.
            return retUploadSpeed;
        }

        /// <summary>
        /// A blocking upload of the whole buffer through HttpWebRequest. On an OK response it adds
        /// the buffer length to TotalBytesWritten.
        /// </summary>
        public void Test(string BaseUrl, Guid? spludge, Guid? testID, int? sizeInBytes, CancellationToken cancellationToken) {
            var urlBuilder_ = new StringBuilder();
            urlBuilder_.Append(BaseUrl != null ? BaseUrl.TrimEnd('/') : "").Append("/apiv1/Upload?");

            if (spludge != null) {
                urlBuilder_.Append(Uri.EscapeDataString("Spludge") + "=").Append(Uri.EscapeDataString(spludge.ToString())).Append("&");
            }

            if (testID != null) {
                urlBuilder_.Append(Uri.EscapeDataString("TestID") + "=").Append(Uri.EscapeDataString(testID.ToString())).Append("&");
            }

            if (sizeInBytes != null) {
                urlBuilder_.Append(Uri.EscapeDataString("SizeInBytes") + "=").Append(Uri.EscapeDataString(sizeInBytes.ToString())).Append("&");
            }

            // Every added parameter ends with '&', so removing the last character drops the final
            // '&', or the '?' when no parameter was given. With only sizeInBytes 65536 the URL
            // ends "/apiv1/Upload?SizeInBytes=65536".
            urlBuilder_.Length--;

            var url_ = urlBuilder_.ToString();
            var Req = WebRequest.CreateHttp(url_);
            Req.SendChunked = true;
            Req.AllowWriteStreamBuffering = false;
            Req.Method = "POST";
            // The length is the full buffer length, which matches the single Write below.
            Req.ContentLength = uploadbuffer.GetLongLength(0);
            Req.ContentType = "application/octet-stream";
            using (Stream writeStream = Req.GetRequestStream()) {
                writeStream.Write(uploadbuffer, 0, uploadbuffer.Length);
                writeStream.Close();
            }
            HttpWebResponse response = (HttpWebResponse)Req.GetResponse();
            if (response.StatusCode == HttpStatusCode.OK) {
                // Only an OK status counts the bytes; other responses add nothing.
                TotalBytesWritten += uploadbuffer.GetLongLength(0);
            } 
        }

        /// <summary>
        /// Posts the first sizeInBytes bytes of uploadbuffer to the server's Upload endpoint. It
        /// returns true only for a status other than 200 or 204; every other path returns false.
        /// </summary>
        public async Task<bool> UploadAsync(System.Net.Http.HttpClient httpClient, string BaseUrl, Guid? spludge, Guid? testID, int sizeInBytes, System.Threading.CancellationToken cancellationToken) {
            var urlBuilder_ = new System.Text.StringBuilder();
            urlBuilder_.Append(BaseUrl != null ? BaseUrl.TrimEnd('/') : "").Append("/apiv1/Upload?");
            if (spludge != null) {
                urlBuilder_.Append(System.Uri.EscapeDataString("Spludge") + "=").Append(System.Uri.EscapeDataString(spludge.ToString())).Append("&");
            }
            if (testID != null) {
                urlBuilder_.Append(System.Uri.EscapeDataString("TestID") + "=").Append(System.Uri.EscapeDataString(testID.ToString())).Append("&");
            }
            // SizeInBytes is always added here, unlike the optional GUID parameters, so the URL
            // always ends with at least that parameter after the trim below.
            urlBuilder_.Append(System.Uri.EscapeDataString("SizeInBytes") + "=").Append(System.Uri.EscapeDataString(sizeInBytes.ToString())).Append("&");
            urlBuilder_.Length--;

            var client_ = httpClient;
            try {
                using (var request_ = new HttpRequestMessage()) {
                    request_.Method = new HttpMethod("POST");
                    var url_ = urlBuilder_.ToString();
                    // The MemoryStream wraps the shared buffer without copying it and is marked
                    // read-only; its length is the sizeInBytes argument.
                    var Content = new StreamContent(new MemoryStream(uploadbuffer, 0, sizeInBytes, false));

                    // The cancellation token aborts the post when the test period ends, which
                    // surfaces as a TaskCanceledException in the caller.
                    var response_ = await client_.PostAsync(new Uri(url_, System.UriKind.RelativeOrAbsolute), Content, cancellationToken);
                    try {
                        var headers_ = response_.Headers.ToDictionary(h_ => h_.Key, h_ => h_.Value);
                        if (response_.Content != null && response_.Content.Headers != null) {
                            foreach (var item_ in response_.Content.Headers)
                                headers_[item_.Key] = item_.Value;
                        }

                        var status_ = ((int)response_.StatusCode).ToString();
                        if (status_ == "200") {
                            // The counter grows by the whole buffer length through an atomic add,
                            // because several upload tasks and the timer callback touch it at
                            // once.
                            Interlocked.Add(ref TotalBytesWritten, uploadbuffer.GetLongLength(0));
                            string InBuffer = await response_.Content.ReadAsStringAsync().ConfigureAwait(false);

                            // The reply is read as comma-separated values: the first is a byte
                            // count and the second a duration in milliseconds. For example
                            // "65536,12.5" adds 65536 to ServerUploadBytes and 12.5 to
                            // ServerUploadMS.
                            string[] Values = InBuffer.Split(',');
                            long ret;
                            // A value that does not parse is skipped rather than stopping the
                            // upload loop.
                            if (long.TryParse(Values[0], out ret)) {
                                //Skip any failures
                                ServerUploadBytes += ret;
                            }

                            double retd;
                            if (double.TryParse(Values[1], out retd)) {
                                //Ideally we'd use a mutex here but a threading race could cause the node MS to be understated
                                ServerUploadMS += retd;
                            }
                        } else if (status_ != "200" && status_ != "204") {
                            //Windows 7 doesnt like chunked, which is screwing back to back tests up
                            return true;
                        }
                    }
                    finally {
                        if (response_ != null)
                            response_.Dispose();
                    }
                }
            }
            finally {
            }

            // A 200 or 204 reply ends here with false, which the upload loop ignores.
            return false;
        }

        public double CalcDownloadSpeed(ISpeedTestServer server) {
            // A null server logs an error and returns 0 without starting any threads.
            if (server == null) {
                Error("CalcDownloadFileSizeForServer Passed in Server is NULL", null);
                return 0;
            }
            // A new test GUID per run is sent with every download request of this run.
            _testGuid = Guid.NewGuid();

            retDownloadSpeed = 0;

            List<WaitHandle> AllWH = new List<WaitHandle>();

            LastSample = 0;
            // The timer runs HandleCookSample every second, which turns TotalBytesRead deltas into
            // samples and updates retDownloadSpeed.
            CookSample = new System.Timers.Timer(1000);
            CookSample.Elapsed += HandleCookSample;
            Cooked = new List<double>(500);
            TotalBytesRead = 0;
            ThreadCount = _config.MaxThreads; CurrentThreadCount = 0;
            Debug($"Starting Testing using {_config.MaxThreads} Threads...");

            //All test functions should finish and mark a WaitHandle set within DownloadTestLengthInSeconds plus the backoff delay
            CancellationTokenSource Canc = new CancellationTokenSource(TimeSpan.FromSeconds(_config.DownloadTestLengthInSeconds + DownloadBackoffDelayInSeconds));

            this.TestStartTime = DateTime.Now;

            //Using Good Old Threads because SUP is a nightmare chasing down async errors until we get to the true runner funcs
            for (int i = 0; i < _config.MaxThreads; ++i) {
                // Each worker gets its own event, the shared token and the target server; the
                // event is set when its download loop ends.
                ThreadParams Params = new ThreadParams();
                Params.Event = new ManualResetEvent(false);
                Params.Token = Canc.Token;
                Params.Server = server;

                // Each worker is a dedicated thread running DownloadThreadRunCode, which starts
                // the async download loop.
                Thread WorkThread = new Thread(new ParameterizedThreadStart(DownloadThreadRunCode));
                WorkThread.Start(Params);

                AllWH.Add(Params.Event);
            }

            CookSample.Start();

            // This blocks until every worker has set its event, meaning each loop saw the token
            // cancelled after the test length plus the backoff delay.
            WaitHandle.WaitAll(AllWH.ToArray());

            CookSample.Stop();
            CookSample = null;

            foreach (double d in Cooked)
                Debug($"Download Sample - {d}");

            // The result is the trimmed average from the last timer tick that recorded a sample.
            return retDownloadSpeed;
        }

        /// <summary>
        /// The argument is a ThreadParams despite the parameter name. The method is async void, so
        /// the starting thread returns at the first await, and completion is signalled only through
        /// the event.
        /// </summary>
        public async void DownloadThreadRunCode(object Canc) {
            string URL = GetServerAPIBaseURL(((ThreadParams)Canc).Server);
            using (HttpClient httpClient = new HttpClient()) {
                httpClient.DefaultRequestHeaders.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue() { NoCache = true };

                // Each pass asks for a 20000-byte download with a new GUID, and loops until the
                // shared token is cancelled.
                while (!((ThreadParams)Canc).Token.IsCancellationRequested)
                    await DownloadAsync(httpClient, URL, Guid.NewGuid(), _testGuid, 20000, ((ThreadParams)Canc).Token).ConfigureAwait(true);

                ((ThreadParams)Canc).Event.Set();
            }
        }

        /// <summary>
        /// A task-based download test. It shares the sampling timer, counters and result field with
        /// CalcDownloadSpeed, so the two must not run at the same time.
        /// </summary>
        public double CalcDownloadSpeed2(ISpeedTestServer server) {
            if (server == null) {
                Error("CalcDownloadFileSizeForServer Passed in Server is NULL", null);
                return 0;
            }
            _testGuid = Guid.NewGuid();

            retDownloadSpeed = 0;

            List<Task> AllTasks = new List<Task>();

            LastSample = 0;
            CookSample = new System.Timers.Timer(1000);
            CookSample.Elapsed += HandleCookSample;
            Cooked = new List<double>(500);
            TotalBytesRead = 0;
            // ThreadCount is set to 1 here, so HandleCookSample records a sample only on ticks
            // when exactly one response body is being read.
            ThreadCount = 1; CurrentThreadCount = 0;
            Debug($"Starting Testing...");

            // This source times out after the configured download length plus the backoff delay,
            // which ends the download loops.
            CancellationTokenSource Canc = new CancellationTokenSource(TimeSpan.FromSeconds(_config.DownloadTestLengthInSeconds + DownloadBackoffDelayInSeconds));//Download until the test length has passed

            // The task count still comes from MaxThreads; each task loops on 20000-byte downloads
            // until the token is cancelled.
            for (int i = 0; i < _config.MaxThreads; ++i) {
                var downloadTask = Task.Run(async () => {
                    try {
                        string URL = GetServerAPIBaseURL(server);
                        using (HttpClient httpClient = new HttpClient()) {
                            httpClient.DefaultRequestHeaders.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue() { NoCache = true };

                            while (!Canc.IsCancellationRequested)
                                await DownloadAsync(httpClient, URL, Guid.NewGuid(), _testGuid, 20000, Canc.Token).ConfigureAwait(false);
                        }
                    } catch (TaskCanceledException) {  } catch (Exception E) { Error(E.Message, E); }
                }, Canc.Token);

                AllTasks.Add(downloadTask);
            }

            CookSample.Start();

            Task.WaitAll(AllTasks.ToArray());

            CookSample.Stop();
            CookSample = null;

            return retDownloadSpeed;
        }

        /// <summary>
        /// Called every second during a download test; it mirrors HandleUploadSample but trims only
        /// 1 percent from the top instead of 2.
        /// </summary>
        void HandleCookSample(object sender, ElapsedEventArgs e) {
            // In download tests CurrentThreadCount counts the response bodies being read at that
            // moment, so ticks between requests are skipped.
            if (CurrentThreadCount == ThreadCount) {//Bail if any threads exited

                // The tick is one second, so this byte delta is bytes per second; a zero delta
                // adds no sample and leaves LastSample where it was.
                long BytesTransfered = TotalBytesRead - LastSample;//Work out the difference
                if (BytesTransfered == 0) {
                    return;
                }
                else {
                    LastSample = TotalBytesRead;
                }

                // For example, 2,500,000 bytes read in one tick becomes a sample of 20,000,000
                // bits per second.
                double Bits = BytesTransfered * 8;

                Cooked.Add(Bits);

                double BitsPerSecond = 0;

                // Sorting ascending means the skipped lower half holds the slowest samples and the
                // trimmed end holds the fastest.
                Cooked.Sort();//Yeah so I'm lazy !

                //Don't want to cover up transfer issues by including zero or missing entries

                //Disregard the last one percent of samples and
                //Ignore the first 50% of samples on the basis that TCP speed test apps always
                //overload TCP windows early on
                //This is a "test" of assuming IO is consistent on the most favourable hardware available
                int StartOffset = (int)(((double)Cooked.Count / 100) * 50);
                // With 100 samples StartOffset is 50 and EndOffset is 1, so samples 50 to 98 are
                // averaged, 49 in all; below 100 samples EndOffset is 0.
                int EndOffset = (int)(((double)Cooked.Count / 100));
                double UsedSamples = 0;

                for (int Smp = StartOffset; Smp < Cooked.Count - EndOffset; ++Smp) {
                    UsedSamples++;
                    BitsPerSecond += Cooked[Smp];
                }

                // UsedSamples is at least 1 whenever this runs, since StartOffset stays at or
                // below half the count.
                retDownloadSpeed = (BitsPerSecond / UsedSamples);

                Debug($"Download Avg Speed {BitsPerSecondDisplayStr(retDownloadSpeed)} TotalBytesRead: {TotalBytesRead} UsedSamples: {UsedSamples}");
            }
        }

        /// <summary>
        /// Formats a bits-per-second value with up to two decimals and a Kbs, Mbs or Gbs suffix,
        /// using powers of 1024 as divisors.
        /// </summary>
        public string BitsPerSecondDisplayStr(double BitsPerSecondValue) {
            // 300000 gives "292.97Kbs", 1000000 gives "0.95Mbs" and 1000000000 gives "0.93Gbs";
            // the cut-overs sit at 512000 and 524288000.
            if (BitsPerSecondValue <= 512000)
                return (BitsPerSecondValue / 1024).ToString("0.##") + "Kbs";
            else if (BitsPerSecondValue < 524288000)
                return (BitsPerSecondValue / 1048576).ToString("0.##") + "Mbs";
            else
                return (BitsPerSecondValue / 1073741824).ToString("0.##") + "Gbs";
        }

        /// <summary>
        /// Downloads one response from the server's Download endpoint and adds every byte read to
        /// TotalBytesRead. Errors are logged, and cancellation is swallowed so the caller's loop
        /// can check its token.
        /// </summary>
        public async Task DownloadAsync(System.Net.Http.HttpClient httpClient, string BaseUrl, Guid? spludge, Guid? testID, int? sizeInBytes, System.Threading.CancellationToken cancellationToken) {
            var urlBuilder_ = new System.Text.StringBuilder();
            urlBuilder_.Append(BaseUrl != null ? BaseUrl.TrimEnd('/') : "").Append("/apiv1/Download?");
            if (spludge != null) {
                urlBuilder_.Append(System.Uri.EscapeDataString("Spludge") + "=").Append(System.Uri.EscapeDataString(spludge.ToString())).Append("&");
            }
            if (testID != null) {
                urlBuilder_.Append(System.Uri.EscapeDataString("TestID") + "=").Append(System.Uri.EscapeDataString(testID.ToString())).Append("&");
            }
            if (sizeInBytes != null) {
                urlBuilder_.Append(System.Uri.EscapeDataString("SizeInBytes") + "=").Append(System.Uri.EscapeDataString(sizeInBytes.ToString())).Append("&");
            }
            // Removes the final '&', or the '?' when no parameter was given.
            urlBuilder_.Length--;

            var client_ = httpClient;
            try {
                using (var request_ = new HttpRequestMessage()) {
                    request_.Method = new HttpMethod("GET");
                    var url_ = urlBuilder_.ToString();

                    try {
                        // ResponseHeadersRead returns as soon as the headers arrive, so the body
                        // is streamed and counted as it comes instead of being buffered first.
                        var response_ = await client_.GetAsync(new Uri(url_, System.UriKind.RelativeOrAbsolute), HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(true);
                        try {
                            var headers_ = response_.Headers.ToDictionary(h_ => h_.Key, h_ => h_.Value);
                            if (response_.Content != null && response_.Content.Headers != null) {
                                foreach (var item_ in response_.Content.Headers)
                                    headers_[item_.Key] = item_.Value;
                            }

                            var status_ = ((int)response_.StatusCode).ToString();
                            if (status_ == "200") {
                                // The body is read in 2048-byte chunks, and each chunk is counted
                                // at once so the one-second samples follow arrival closely.
                                var buffer = new byte[2048];
                                using (var stream = await response_.Content.ReadAsStreamAsync().ConfigureAwait(true)) {

                                    int bytesread = 1;

                                    // Marks a body as being read; HandleCookSample samples only
                                    // when this count equals ThreadCount.
                                    Interlocked.Increment(ref CurrentThreadCount);

                                    // A read of zero bytes marks the end of the body; the loop
                                    // starts at 1 so the first read always happens.
                                    while (bytesread > 0) {
                                        bytesread = await stream.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(true);
                                        // Atomic because many download loops and the timer
                                        // callback touch this counter at once; the final zero-byte
                                        // read adds nothing.
                                        Interlocked.Add(ref TotalBytesRead, bytesread);
                                    }

                                    Interlocked.Decrement(ref CurrentThreadCount);
                                }
                            }
                            else if (status_ != "200" && status_ != "204") {
                                // A status other than 200 or 204 is logged as an error, with no
                                // bytes counted.
                                Error("Failed", null);
                            }
                        }
                        finally {
                            if (response_ != null)
                                response_.Dispose();
                        }
                    } catch (TaskCanceledException) {
                    } catch (Exception E) {
                        Error("Background Exception in Download", E);
                    }
                }
            }
            finally {
            }
        }
        #endregion

        #region Logger Impls
        /// <summary>
        /// Each wrapper does nothing when no logger is set, so the class works without one.
        /// </summary>
        void Error(string message, Exception exception) {
            if (_logger != null)
                _logger.Error(message, exception);
        }
        void Warn(string message) {
            if (_logger != null)
                _logger.Warn(message);
        }
        void Debug(string message) {
            // Debug output also needs the Debug flag in the configuration.
            if (_logger != null && _config.Debug)
                _logger.Debug(message);
        }
        void Info(string message) {
            if (_logger != null)
                _logger.Info(message);
        }
        #endregion
    }
}
