// Starts the three stand-ins (central SQL Server, face-recognition service, internet) in one
// process and keeps it alive until it is killed (SIGTERM) or interrupted (Ctrl+C).
//   mono StandIns.exe --api-key KEY [--data DIR]
// KEY and DIR may also come from STANDINS_API_KEY and STANDINS_DATA; DIR defaults to the
// working folder and holds faces.json, the face enrolments.
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace StandIns;

public static class Program
{
    public static int Main(string[] args)
    {
        string key = Environment.GetEnvironmentVariable("STANDINS_API_KEY");
        string data = Environment.GetEnvironmentVariable("STANDINS_DATA");
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--api-key") key = args[i + 1];
            else if (args[i] == "--data") data = args[i + 1];
            else { Console.Error.WriteLine("unknown argument " + args[i]); return 2; }
        }
        if (string.IsNullOrEmpty(key))
        {
            Console.Error.WriteLine("usage: StandIns.exe --api-key KEY [--data DIR]");
            return 2;
        }
        data = Path.GetFullPath(string.IsNullOrEmpty(data) ? "." : data);
        Directory.CreateDirectory(data);

        try
        {
            new SqlServerFront(1433, 5432).Start();
            new FaceService("http://127.0.0.1:8765/", key, Path.Combine(data, "faces.json")).Start();
            new Internet(3128).Start();
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine("StandIns failed to start: " + ex.Message);
            return 1;
        }
        Console.WriteLine("StandIns ready: T-SQL front 1433, face service 8765, internet 3128; data " + data);
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }

    /// <summary>Accepts connections on a background thread, each handled on a background thread of its own.</summary>
    internal static void Serve(TcpListener listener, Action<TcpClient> handle)
    {
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => handle(client)) { IsBackground = true }.Start();
            }
        }) { IsBackground = true }.Start();
    }
}
