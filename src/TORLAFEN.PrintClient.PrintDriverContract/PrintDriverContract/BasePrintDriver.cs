using Polly;
using TORLAFEN.PrintClient.Api;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace TORLAFEN.PrintClient.PrintDriverContract
{
    public abstract class BasePrintDriver : IDisposable
    {
        private string printTerminalName;

        //Shared Members
        protected string printerName;

        protected string clientId;
        private Thread pollingThread;
        private volatile bool canContinue = true;

        public PrintLogInfo logger;

        private static readonly object PadLock = new object();
        private readonly ResiliencePipeline _resiliencePipeline = ResiliencePipelines.Retry3Times;

        private string machineName;
        private string actionIdentifier;
        private DateTime lastConfigReload;
        private DateTime lastSentHeartbeat;
        private PrintConfig pConfig;
        protected IPrintApiClient _printApiClient;
        private IDriverConfigurationHost _driverConfigurationHost;

        public string MachineName
        {
            get { return machineName; }
        }

        public string PrintTerminalName
        {
            get { return printTerminalName; }
        }

        public string ActionIdentifier
        {
            get { return actionIdentifier; }
        }

        public PrintConfig PConfig
        {
            get
            {
                // Config is fetched at most every 30 minutes. The timestamp is only set on
                // success, so after a failure every read retries the API.
                if (pConfig == null || (DateTime.UtcNow - lastConfigReload).TotalMinutes > 30)
                {
                    try
                    {
                        // Up to 3 retries with exponential backoff from 2 s (about 2, 4 and 8 s),
                        // so a dead server can block this getter for roughly 14 s plus call time.
                        pConfig = _resiliencePipeline.Execute(() => _printApiClient.GetPrintConfig());

                        lastConfigReload = DateTime.UtcNow;
                    }
                    catch (Exception)
                    {
                        // Fallback disables tracing. With buffer size 0 and interval 0, any
                        // buffered entry counts as due for flushing.
                        pConfig = new PrintConfig();
                        pConfig.TracingEnabled = false;
                        pConfig.TracingBufferSize = 0;
                        pConfig.TracingBufferFlushIntervalMs = 0;
                    }
                }
                return pConfig;
            }
        }

        public PrintLogInfo Logger
        {
            get
            {
                // The logger is built once and kept for the life of the driver, so later config
                // reloads do not change its buffer size or flush interval.
                if (logger != null)
                    return logger;
                try
                {
                    logger = new PrintLogInfo(
                                _printApiClient,
                                clientId,
                                PConfig.TracingBufferSize,
                                PConfig.TracingBufferFlushIntervalMs,
                                machineName
                            );
                }
                catch (Exception)
                {
                    // An empty client id makes every flush return early, so entries pile up in
                    // memory and are never sent.
                    logger = new PrintLogInfo(
                                 _printApiClient,
                                 string.Empty,
                                 0,
                                 0,
                                 string.Empty
                             );
                }
                return logger;
            }
        }

        public event EventHandler<FaultedEventArgs> Faulted;

        //Initialize the instance with the shared parameters...
        //This must always be done after the instance is created BEFORE it's asked to do anything.
        public void Initialize(
            IPrintApiClient printApiClient,
            IDriverConfigurationHost driverConfigurationHost,
            string printTerminalName,
            string printerName,
            string clientId
            )
        {
            _printApiClient = printApiClient;
            _driverConfigurationHost = driverConfigurationHost;
            this.printTerminalName = printTerminalName;
            this.printerName = printerName;
            this.clientId = clientId;
            machineName = Environment.MachineName;
            // For example, machine "WH01" and terminal "LBL2" give "WH01_LBL2".
            actionIdentifier = string.Join("_", new string[] { machineName, printTerminalName });
            lastSentHeartbeat = DateTime.MinValue;
        }

        public bool IsRunning
        {
            get
            {
                return canContinue;
            }
        }

        protected abstract void Process(string data);

        public bool Start()
        {
            // Initialize must have run first; without a terminal name there is nothing to poll
            // for.
            if (String.IsNullOrEmpty(printTerminalName))
            {
                throw new Exception("Cannot start print driver = Print terminal name must be set prior to starting");
            }

            canContinue = true;
            pollingThread = new Thread(Poll);
            try
            {
                pollingThread.Start();
            }
            catch (Exception ex)
            {
                // Thread start failures are reported through Faulted and give false. Any other
                // exception propagates and leaves no thread reference behind.
                if (ex is ThreadStateException || ex is OutOfMemoryException)
                {
                    OnFaulted(new FaultedEventArgs(ex.ToString(), MessageTypes.Exception));
                    return false;
                }
                else
                {
                    pollingThread = null;
                    throw;
                }
            }
            return true;
        }

        public void Stop()
        {
            // Clearing the flag before pulsing matters, so the woken poll loop sees false and
            // exits instead of waiting again.
            canContinue = false;
            // Signal to shut down if it's waiting for the next pollling interval. PadLock is shared
            // by every driver, so all are woken; the others poll once early and wait again.
            lock (PadLock)
            {
                try
                {
                    Monitor.PulseAll(PadLock);
                }
                catch (Exception ex) when (ex is ArgumentNullException || ex is SynchronizationLockException)
                {
                    OnFaulted(new FaultedEventArgs(ex.ToString(), MessageTypes.Exception));
                    throw;
                }
                finally
                {
                    pollingThread = null;
                }
            }
        }

        /// <summary>
        /// Runs on the polling thread: heartbeat, fetch, process each request, then wait one
        /// polling interval or until Stop pulses.
        /// </summary>
        private void Poll()
        {
            while (canContinue)
            {
                List<PrintRequestData> data = null;
                SendHeartbeat();

                try
                {
                    try
                    {
                        LogEvent(String.Format("{0} - Checking req for {1}", DateTime.UtcNow.ToString(), PrintTerminalName));
                        var versionId = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                        // The running assembly version goes with every request.
                        data = _printApiClient.GetPrintRequests(PrintTerminalName, versionId);
                    }

                    catch (Exception ex)
                    {
                        LogEvent(String.Format("{0} - Checking req error : {1}", DateTime.UtcNow.ToString(), ex));
                        //Sometimes the server is unresponsive, has an internal error, or the client is unable to connect for various reasons.

                        //This will just automatically handle it and try again on the next polling interval.
                        OnFaulted(new FaultedEventArgs(ex.ToString(), MessageTypes.Exception));
                    }

                    // A fetch failure leaves data null, so this cycle only waits.
                    if (data != null && data.Count > 0)
                    {
                        LogEvent(String.Format("{0} - {1} requests found", DateTime.UtcNow.ToString(), data.Count));

                        data.ForEach(r =>
                        {
                            try
                            {
                                LogEvent(String.Format("{0} - Processing {1}", DateTime.UtcNow.ToString(), r.DataXml));
                                // A "REMOVE" request (any case) deletes this terminal's
                                // configuration and stops the loop. Remaining requests in the
                                // batch still get processed, because return only leaves the
                                // lambda.
                                if (r.DataXml.ToUpper() == "REMOVE")
                                {
                                    RemoveTerminal();
                                    return;
                                }

                                //This is async for the hardware driver.
                                //It must be async, otherwise it will hold the thread until it has finished printing.
                                //It makes the hardware driver design  a little more complicated as it is more complicated when you build it like this,
                                //but it means that you can be printing, while at the same time polling for print requests also.
                                Process(r.DataXml);

                                // So the process above cannot guarantee that the print was actually completed.
                                // In effect what we have done here is say that there is a "hand-off" to the print action.
                                // This would be better if there was a "handshake" that was asynchronous where we could pass a callback
                                // to let us know it was actually done printing etc. That does require more resources so it would only
                                // make sense if there was a need for the accuracy. For now just hand it over and let the system carry on.
                                _printApiClient.ReportCompletion(r.Id);
                                Log(ActionIdentifier, "Print request completed", string.Empty, r.Id, printTerminalName);
                            }
                            catch (Exception ex)
                            {
                                LogEvent(String.Format("{0} - Failed to process with {1}", DateTime.UtcNow.ToString(), ex));
                                Log(ActionIdentifier, string.Format("Failed to process. Error: {0}", ex.Message), string.Empty, r.Id, printTerminalName);
                                // If this report itself throws, the outer catch handles it and the
                                // rest of the batch is skipped.
                                _printApiClient.ReportFault(r.Id, ex.Message);
                                OnFaulted(new FaultedEventArgs(ex.ToString(), MessageTypes.Exception));
                            }

                        });
                    }
                }
                catch (Exception ex)
                {
                    //We catch the global exception in case the service goes down...
                    OnFaulted(new FaultedEventArgs($"Service falied for {PrintTerminalName} due to error {ex}", MessageTypes.Exception));
                    Log(ActionIdentifier, "Service falied", $"Service falied for {PrintTerminalName} due to error {ex}", 0, printTerminalName);
                }
                finally
                {
                    if (data != null)
                        data.Clear();
                }

                lock (PadLock)
                {
                    try
                    {
                        // A PollingInterval of 0 makes this return at once, so the loop spins
                        // without pause.
                        Monitor.Wait(PadLock, TimeSpan.FromMilliseconds(JsonConfigManager.Settings.PollingInterval));
                    }
                    catch (Exception ex) when (ex is ArgumentNullException
                                        || ex is SynchronizationLockException
                                        || ex is ThreadInterruptedException
                                        || ex is ArgumentOutOfRangeException)
                    {
                        OnFaulted(new FaultedEventArgs(ex.ToString(), MessageTypes.Exception));
                        throw;
                    }
                }
            }
        }
        
        /// <summary>
        /// Does nothing while tracing is off, which may trigger a config reload first.
        /// </summary>
        public void Log(string actionIdentifier, string message, string detailInfo, int printRequestId, string printTerminalName)
        {
            if (!PConfig.TracingEnabled)
                return;
            if (Logger == null)
                return;
            Logger.Log(actionIdentifier, message, detailInfo, printRequestId, printTerminalName);
        }

        private void SendHeartbeat()
        {
            try
            {
                if (this.PConfig.TracingEnabled)
                {
                    // A heartbeat goes out at most every 30 minutes and is flushed at once.
                    // MinValue from Initialize makes the first cycle send one.
                    if ((DateTime.Now.ToUniversalTime() - lastSentHeartbeat).TotalMinutes > 30)
                    {
                        lastSentHeartbeat = DateTime.Now.ToUniversalTime();
                        Log(ActionIdentifier, "I'm alive", string.Empty, 0, printTerminalName);
                        if (Logger != null)
                            Logger.Flush();
                    }
                    else
                    {
                        if (Logger != null)
                            Logger.FlushIfApplicable();
                    }
                }
                else
                {
                    if (Logger != null)
                        Logger.FlushIfApplicable();
                }
            }
            catch (Exception ex)
            {
                // Heartbeat failures never stop polling.
                LogEvent(String.Format("Failed to send heartbeat. Exception: {0}", ex.ToString()));
            }
        }

        private void RemoveTerminal()
        {
            var dc = _driverConfigurationHost.DriverConfigurations.FirstOrDefault(driverConfiguration => driverConfiguration.PrintTerminalName == printTerminalName);
            if (dc != null)
            {
                _driverConfigurationHost.DriverConfigurations.Remove(dc);
            }

            // Called on the polling thread. Stop takes PadLock, which is free here because the
            // wait is outside this call.
            Stop();
        }

        public static void LogEvent(string msg)
        {
            // Writes only when today's file already exists in the working directory, so creating
            // the file turns this logging on.
            string fName = "debug_" + DateTime.Now.ToString("dd-MM-yyyy") + ".txt";
            try
            {
                if (File.Exists(fName))
                {
                    File.AppendAllText(fName, msg + Environment.NewLine);
                }
            }
            catch
            {
                //do nothing...this is a temporary debug logger
            }
        }


        /// <summary>
        /// PrintDriver is set on the args so handlers shared by several drivers can tell which one
        /// faulted.
        /// </summary>
        protected void OnFaulted(FaultedEventArgs e)
        {
            e.PrintDriver = this;
            if (Faulted != null)
            {
                Faulted(this, e);
            }
        }

        public void Dispose()
        {
            // PadLock is static, so disposing one driver contends with every driver's wait and
            // pulse. Monitor locks are reentrant, so the nested lock in Stop is fine.
            lock (PadLock)
            {
                if (canContinue)
                {
                    Stop();
                }
            }
        }
    }
}
