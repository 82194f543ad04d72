using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using Ninject.Core;
using Ninject.Core.Infrastructure;
using Ninject.Core.Logging;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Services;

namespace Allalio.Bf.Client.App.UrlHandlers
{
    [Singleton]
    public class BfcUrlPrtocolServer : DisposableObject, IInitializable
    {
        private Thread serverThread;

        public static string PipeName
        {
            get
            {
                string pipeName = "VSUrlProtocolPipe";

#if DEBUG
                pipeName += "Debug";
#endif
                return pipeName;
            }
        }

        [Inject]
        public IMvcTimerManager TimerManager { get; set; }

        [Inject]
        public IKernel Kernel { get; set; }

        [Inject]
        public ILogger Logger { get; set; }

        public void Initialize()
        {
            serverThread = new Thread(Do);
            serverThread.Name = "Url protcol pipe server";
            serverThread.IsBackground = true;
            serverThread.Start();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (serverThread != null && serverThread.IsAlive)
                {
                    serverThread.Abort();
                    serverThread.Join(2000);
                }

                serverThread = null;
            }

            base.Dispose(disposing);
        }

        private void ProcessUrl(string url)
        {
            Logger.Debug("Try to process url: {0}", url);

            Kernel.HandleUrl(url, false);
        }

        private void Do()
        {
            try
            {
                // a pipe another program serves stays its own (Windows refuses a second server of it, Mono would take it over)
                using (var other = new NamedPipeClientStream(".", PipeName, PipeDirection.Out))
                    try { other.Connect(100); return; } catch (TimeoutException) { } catch (IOException) { }

                while (true)
                {
                    string pipeName = PipeName;

                    Logger.Debug("Starting new instance of pipe server stream '{0}'", pipeName);
                    using (
                        var serverPipe = new NamedPipeServerStream
                            (pipeName, PipeDirection.In))
                    {
                        Logger.Debug("Waiting connect");
                        serverPipe.WaitForConnection();

                        Logger.Debug("Connected");

                        try
                        {
                            using (var sr = new StreamReader(serverPipe))
                            {
                                Logger.Debug("Reading data");

                                while (true)
                                {
                                    string line = sr.ReadLine();
                                    if (line == null)
                                    {
                                        break;
                                    }

                                    Logger.Debug("Receive: {0}", line);

                                    TimerManager.SetTimer
                                        ("ProcessUrl", 1, (i) => ProcessUrl(i as string), line);
                                }
                            }
                        }
                        catch (IOException ex)
                        {
                            Logger.Error(ex, ex.Message);
                        }
                        
                        Logger.Debug("Disconnect");
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                if (ex is OutOfMemoryException)
                {
                    throw;
                }

                Logger.Warn(ex, ex.Message);
            }
        }
    }
}
