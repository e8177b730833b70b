/*
 * Runs an endless console loop that sends a readiness message to each region's message handler and
 * queues the replies. Main may first set a proxy from the command line. It then asks whether to
 * delete old logs, fetches each configured config file, and attaches a sent-event handler to each
 * region client that is a RemoteProcessClient. Each round, SendReceive builds a message with a
 * random padding buffer and the last queued messages, awaits the reply, and pushes it onto the
 * queue that later messages read from. Errors in a round are logged, and the loop waits the
 * configured delay before the next round.
 */
using ReadinessTool.Interface;
using ReadinessTool.Interface.Messages;
using Obvivan.Logging;
using Zalritro.Net.ProxyManager;
using Zalritro.PSM.Core.Interfaces;
using Zalritro.RemoteProcess.Client;
using Zalritro.RemoteProcess.Messaging;
using Zalritro.RPM.Client.Factory;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace ReadinessTool.Client
{
    static class Program
    {
        /// <summary>
        /// Both fields are set once in the static constructor. If SendingDelayInSeconds is missing
        /// or not a number, int.Parse throws and the type fails to initialize.
        /// </summary>
        private static readonly int SendingDelayInSeconds;
        private static readonly string LocalSiteName;

        [GeneralLogginigAspect(LogLevel.Error)]
        static Program()
        {
            SendingDelayInSeconds = int.Parse(ConfigurationManager.AppSettings["SendingDelayInSeconds"]);
            LocalSiteName = ConfigurationManager.AppSettings["SiteName"];
        }

        /// <summary>
        /// args: proxy url, proxy port, [username, password]
        /// </summary>
        [GeneralLogginigAspect(LogLevel.Error)]
        static void Main(string[] args)
        {
            // log4net applies the XmlConfigurator attribute of the assembly whose call creates its
            // repository, so this assembly calls it before the libraries' loggers do.
            log4net.LogManager.GetLogger(typeof(Program));
            // Two or more arguments are read as proxy URL and port. With zero or one argument no
            // proxy is set.
            if (args.Length > 1)
                SetProxySettings(args);
            DeleteLogFiles();
           
            List<string> regions = ServiceFactory.Instance.GetRegions();
            var configFileUrlList = GetConfigFileUrls();
            // The default is 5 retries. A non-numeric setting makes TryParse write 0 rather than
            // keep 5.
            var getConfigMaxRetry = 5;
            if (ConfigurationManager.AppSettings["getConfigMaxRetry"] != null)
                int.TryParse(ConfigurationManager.AppSettings["getConfigMaxRetry"], out getConfigMaxRetry);
            foreach (var configFileUrl in configFileUrlList)
            {
                // Every config file is fetched in order before any message is sent.
                MessageHandling.GetConfig(configFileUrl, getConfigMaxRetry);
            }
            foreach (string region in regions)
            {
                IMessageHandler<RpcMessageRequest, RpcMessageResponse> client = MessageHandlerFactory.GetClient(region);
                // The lambda captures this iteration's region, so each client's handler reports
                // its own region.
                EventHandler<bool> handler = (s, e) => MessageHandling.HandleSenseMessageSentEvent(s, e, region);
                if (client is RemoteProcessClient)
                    (client as RemoteProcessClient).SenseMessageSent += handler;
            }
            while (true)
            {
                try
                {
                    // Regions are served one after another. An exception in one region ends the
                    // round, so later regions are skipped until the next round.
                    foreach (string region in regions)
                    {
                        IMessageHandler<RpcMessageRequest, RpcMessageResponse> handler = MessageHandlerFactory.GetClient(region);

                        // Blocks until the send finishes, so a failure surfaces here wrapped in an
                        // AggregateException.
                        SendReceive(handler, region).Wait();
                    }
                }
                catch (Exception ex)
                {
                    MessageHandling.ForLog(ex);
                }
                finally
                {
                    // Wait SendingDelayInSeconds between send\receive
                    Task.Delay(SendingDelayInSeconds * 1000).Wait();
                }
            }
        }

        [GeneralLogginigAspect(LogLevel.Error)]
        private static async Task SendReceive(IMessageHandler<RpcMessageRequest, RpcMessageResponse> handler, string region)
        {
            // The buffer is messageSizeKB × 1000 uppercase letters, so a setting of 4 gives 4000
            // characters and a missing key gives an empty buffer. limitLastMessages has no
            // default, and parsing it throws if the key is absent.
            int messageSizeKB = ConfigurationManager.AppSettings["messageSizeKB"] == null ? 0 : int.Parse(ConfigurationManager.AppSettings["messageSizeKB"]);

            ReadinessMessage msg = new ReadinessMessage
            {
                Header = new Zalritro.Messaging.RPC.RpcHeader { TrackId = Guid.NewGuid() },
                SiteName = LocalSiteName,
                Buffer = RandomGenerationHelper.RandomString(messageSizeKB * 1000),
                LastMessages = MessagesQueueManagement.GetLastMessages(int.Parse(ConfigurationManager.AppSettings["limitLastMessages"])),
                Region = region
            };
            ReadinessMessage response = await MessageHandling.SendMessageAsync(handler, msg);
            // A null response adds nothing to the queue, so the next message carries the same
            // history.
            if (response != null)
                MessagesQueueManagement.PushMessageToQueue(response);
        }

        /// <summary>
        /// Delete all log files from local dir
        /// </summary>
        [GeneralLogginigAspect(LogLevel.Error)]
        private static void DeleteLogFiles()
        {
            Console.Write("Do you want to delete the existing log files [y/n]?");
            var key = Console.ReadKey(false);
            Console.WriteLine("");
            // Only a lowercase 'y' deletes the logs; any other key keeps them.
            if (key.KeyChar == 'y')
            {
                FileInfoHelper.Delete(ConfigurationManager.AppSettings["logFilesPath"]);
                Console.WriteLine("Existing log files are deleted");

            }
            Console.WriteLine("Start send messages ...");
        }

        /// <summary>
        /// read config file urls list from app.config
        /// </summary>
        /// <returns></returns>
        [GeneralLogginigAspect(LogLevel.Error)]
        private static List<string> GetConfigFileUrls()
        {
            List<string> configFileUrlList = new List<string>();
            if (ConfigurationManager.AppSettings["configFiles"] != null)
                configFileUrlList = ConfigurationManager.AppSettings["configFiles"].Split(new[] { ',' }).ToList();
            return configFileUrlList;
        }


        /// <summary>
        /// get proxy settings  from args and use it for proxy manager settings
        /// </summary>
        /// <param name="args"></param>
        [GeneralLogginigAspect(LogLevel.Error)]
        private static void SetProxySettings(string[] args)
        {
            var logger = log4net.LogManager.GetLogger("");
            logger.Info("Proxy settings received");
            try
            {
                ProxySettings proxySettings = new ProxySettings()
                {
                    ProxyURL = args[0],
                    Port = int.Parse(args[1]),
                    Username = args.Length > 3 ? args[2] : string.Empty,
                    Password = args.Length > 3 ? args[3] : string.Empty
                };
                var proxyManager = new ProxyManager();
                proxyManager.SetProxy(proxySettings);
            }
            catch (Exception ex)
            {
                // The failure is only logged, and the run goes on without the proxy.
                logger.Error("Set default proxy failed ,", ex);
            }
        }
    }


    public static class RandomGenerationHelper
    {
        public static string RandomString(int size)
        {
            StringBuilder builder = new StringBuilder();
            Random random = new Random();
            char ch;
            for (int i = 0; i < size; i++)
            {
                // 26 × NextDouble() + 65 lies in [65, 91) and floors to 65–90, the codes of
                // 'A'–'Z'. For example, 0.5 gives 78, which is 'N'.
                ch = Convert.ToChar(Convert.ToInt32(Math.Floor(26 * random.NextDouble() + 65)));
                builder.Append(ch);
            }

            return builder.ToString();
        }


    }
}
