// Stand-in for the game's server: started as `dotnet run --project stubs/IgorServer -- <port>`.
using System;
using System.Threading;

static class Program
{
    public static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 7000;
        using (var server = new GameServer(port))
        {
            Console.WriteLine("Game server stand-in listening on 127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
