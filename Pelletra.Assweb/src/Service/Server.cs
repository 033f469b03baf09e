/*
 * Self-hosts the Nancy service on the addresses in Address, by default loopback port 55122. Start
 * rebuilds the URI list through Prepare, starts a NancyHost and then blocks on a local event that
 * is never set. If anything throws, the error is logged and the loop retries after two seconds.
 */
using log4net;
using Nancy.Hosting.Self;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace Pelletra.Assweb.Service
{
    public class Server
    {
        private List<Uri> _url = new List<Uri>();
        private HostConfiguration _config = new HostConfiguration();

        /// <summary>
        /// Change this before calling Start. Each entry is parsed as a Uri in Prepare, so a
        /// malformed string throws inside the retry loop and is logged again every two seconds.
        /// </summary>
        public List<String> Address { get; set; } = new List<String>()
        {
            "http://127.0.0.1:55122"
        };

        static Server()
        {
            // Runs once per type and gives log4net its basic console setup before any logger is
            // used.
            log4net.Config.BasicConfigurator.Configure();
        }

        public ILog Logger
        {
            get
            {
                // GetCurrentMethod's declaring type is Server, so every access looks up the same
                // named logger.
                return LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            }
        }

        public void Prepare()
        {
            // Cleared first so that each retry of Start does not pile up duplicate URIs.
            _url.Clear();
            Address.ForEach(a => {
                _url.Add(new Uri(a));
            });

            // Asks Nancy to create any HTTP URL reservations it needs for the listening addresses.
            _config.UrlReservations = new UrlReservations { CreateAutomatically = true };
        }

        public void Start()
        {
            do
            {
                try
                {
                    Logger.Info("Preparando as configurações do servidor");
                    Prepare();

                    using (var host = new NancyHost(_config, _url.ToArray()))
                    {
                        using (var hostRunningEvent = new ManualResetEventSlim(false))
                        {
                            Logger.Info("Iniciando o servidor...");
                            host.Start();

                            Logger.Info("Servidor iniciado. Aguardando requisições...");

                            // The event is never set, so this wait keeps the host alive
                            // indefinitely; the host is disposed only if an exception escapes.
                            hostRunningEvent.Wait();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(String.Format("Problema ao iniciar o servidor: {0}", ex.Message), ex);
                }

                // Pause before rebuilding the host, so repeated startup failures do not spin; the
                // loop condition stays true while this thread runs.
                Thread.Sleep(2000);
            }
            while (Thread.CurrentThread.IsAlive);
        }
    }
}
