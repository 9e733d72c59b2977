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

            bool bRet = imServer.Initialize();
            if(!bRet)
            {
                Console.WriteLine("start server initialize failed\n");
                return;
            }

            imServer.StartServer();

            // Only prints the menu. No input is read for these options.
            UseControl();



            // Any key press ends Main. The timeout thread is a foreground thread, so the process
            // keeps running.
            Console.ReadKey();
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
