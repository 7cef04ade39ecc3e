/*
 * Entry point. It configures log4net from the file named by Globals.configFileName, runs
 * Service.Work with the command-line arguments and passes the returned code to ProgramExit. An
 * exception from any of these steps is logged as fatal. The process then ends through
 * DelayExit(3000), with 3000 as the exit code.
 */
using Google.Cloud.Firestore;
using Google.Cloud.PubSub.V1;
using Grpc.Core;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Threading.Channels;
using System.Threading.Tasks;
using galrozaOneLib;
using galrozaOne.Ex;
using static calbeTia.Global;
using static calbeTia.StgBase;
using log4net;
using log4net.Config;

namespace calbeTia
{
    public class Program
    {
        public static async Task Main(string[] args)
        {
            try
            {
                XmlConfigurator.Configure(new FileInfo(Globals.configFileName));  //v.1.0.5f                
                ProgramExit(await Service.Work(args));
            }
            catch (Exception ex)
            {
                Log.FatalFormat("!!! Exception -> {0}", ex.ToStringWithType());
            }
            await DelayExit(3000);
        }

        public static void ProgramExit(int code)
        {
            Util.AddMessage($"ProgramExit ({code})");
            DelayExit(code);
        }

        public static async Task DelayExit(int code)   //v.1.0.9 make it async to let AddMessage() done!
        {
            await Task.CompletedTask;
            // Environment.Exit normally does not return, so the warning loop below runs only if
            // the process is still alive; it then sleeps three times for 3 seconds each.
            System.Environment.Exit(code);
            for (int i = 0; i < 3; i++)
            {
                //v.1.0.9 keep waiting to prevent the crash while CloudFirestore use the callback!
                Log.WarnFormat($"System.Environment.Exit({code}) does not work! ... waiting ... ");
                System.Threading.Thread.Sleep(3 * 1000);
            }
        }
    }
}
