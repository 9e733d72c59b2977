/*
 * Starts the IM server and drives it from the console. Main builds an IMServer and calls
 * Initialize, and only when that succeeds calls StartServer, which begins accepting and starts the
 * timeout thread. The console loop then maps typed commands to reloading config, printing
 * statistics or exiting.
 */
using System;
using IM.Common;
using IM.Net;
using IM.Logic;


namespace IM
{
    class Program
    {
        static void Main(string[] args)
        {
            IMServer imServer = new IMServer();
            Console.WriteLine("start server...");

            // LoadConfig always returns true, so this fails only when the logic module cannot be
            // created.
            if(!imServer.Initialize())
            {
                Console.WriteLine("start server initialize failed\n");
                return;
            }

            imServer.StartServer();

            // Prints the menu, then runs each typed command. When input ends, Main returns and the
            // server's foreground threads keep it serving.
            UseControl();
            string strLine;
            while ((strLine = Console.ReadLine()) != null)
            {
                switch (strLine.Trim())
                {
                    case "1":
                        // Only the config fields are rewritten; the endpoint, slots and pool that
                        // Initialize built stay as they are.
                        Console.WriteLine(imServer.LoadConfig() ? "reload config succeeded" : "reload config failed");
                        break;
                    case "2":
                        imServer.PrintStatistic();
                        break;
                    case "3":
                        Console.WriteLine("stop server");
                        // Exit is needed to stop the process, since the timeout thread is a
                        // foreground thread that loops forever.
                        Environment.Exit(0);
                        break;
                    default:
                        UseControl();
                        break;
                }
            }
        }

        private static void UseControl()
        {
            Console.WriteLine("<<<<<<<<<<<<<<<<<<< IM Server >>>>>>>>>>>>>>>>>");
            Console.WriteLine("<<<                 1. reload config");
            Console.WriteLine("<<<                 2. print statistic");
            Console.WriteLine("<<<                 3. stop server");
        }
    }
}
