/*
 * Runs the stand-in for the remote chat service (see ChatServer) on this machine:
 *   dotnet run --project stubs/YiyanChatServer -- [port]   (default 8790)
 * then set AiChatBaseUrl in SuperDesktop's config.json to http://127.0.0.1:<port>.
 */
using System;
using System.Threading;

namespace YiyanChatServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8790;
            using (var server = new ChatServer(port))
            {
                Console.WriteLine("Chat stand-in at " + server.BaseUrl + "; Ctrl+C stops it.");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
