/*
 * Runs the TCP server as a service. Ctrl+C and SIGTERM both cancel the default termination and set
 * one event. The main thread waits on that event, then stops the server before the process exits.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using BigDataClientLib;
using BigDataServerLib;

namespace BigDataService
{
    /// <summary>
    /// The start of the BigData service: runs the TCP server until Ctrl+C or SIGTERM.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            using ManualResetEventSlim stop = new ManualResetEventSlim();
            // Cancelling keeps the process alive so that the server is stopped on the main thread.
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            using PosixSignalRegistration term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => { context.Cancel = true; stop.Set(); });

            TCPServer server = new TCPServer(eServerType.Service);
            server.StartServer();
            Console.WriteLine($"BigDataService listens on {TCPServer.DEFAULT_SERVER}:{TCPServer.DEFAULT_PORT}");

            stop.Wait();
            server.StopServer();
            Console.WriteLine("BigDataService stopped");
        }
    }
}
