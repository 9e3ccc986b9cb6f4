/*
 * Hosts the standardisation Thrift server in the foreground or as a Windows service. In console
 * mode Main builds the server, runs it on a task tied to a cancellation token and blocks until it
 * stops.
 */
using System;
using System.IO;
using System.ServiceProcess;
using System.Threading;

using Thrift.Server;

namespace Synonor.Drademex.Standardize.Standalone
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            if (RunInteractive(args))
            {
                Console.WriteLine("Starting Thrift server...");

                var source = new CancellationTokenSource();
                // Ctrl+C cancels the token, which stops the Thrift server and lets Main fall
                // through to the shutdown message; the process is kept alive until then.
                Console.CancelKeyPress += (s, ea) => { ea.Cancel = true; source.Cancel(); };

                // A failure to build the server ends the process with exit code 1 before RunAsync
                // is reached.
                TServer server = null;
                try
                {
                    server = DrademexInitialize.CreateServer();
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("Unable to start Drademex Standardize Server: " + ex.Message);
                    Environment.Exit(1);
                }

                var serverTask = server.RunAsync(source.Token);

                Console.WriteLine("Started");

                // Blocks until Serve returns after cancellation, and rethrows any exception Serve
                // raised.
                serverTask.GetAwaiter().GetResult();

                Console.WriteLine("Shutting down...");
            }
            else
            {
                // Makes relative paths resolve from the executable's folder, since a service does
                // not start there.
                Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
                ServiceBase.Run(new Service());
            }
        }


        private static bool RunInteractive(string[] args)
        {
            return Environment.UserInteractive || (args.Length == 1 && (args[0].Equals("/console", StringComparison.InvariantCultureIgnoreCase)));
        }
    }
}
