// Stand-in for the e-invoicing provider's REST service: see ArubaWSServer.
using System;
using System.Linq;
using System.Threading;

namespace ArubaWS
{
    public static class Program
    {
        /// <summary>
        /// Arguments: the port, then one "username:password:vatcode" for each account.
        /// </summary>
        public static void Main(string[] args)
        {
            var server = new ArubaWSServer(args.Skip(1).ToArray());
            server.Start(int.Parse(args[0]));
            Console.WriteLine("Servizio simulato su http://127.0.0.1:{0}/", args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
