// Stands in for "the internet": an HTTP responder (used as http_proxy) that answers every
// request with 200 OK, so the program's connectivity check sees the network as up.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace StandIns;

public sealed class Internet
{
    private readonly TcpListener listener;

    public Internet(int port) => listener = new TcpListener(IPAddress.Loopback, port);

    public void Start() => Program.Serve(listener, Answer);

    /// <summary>
    /// Unlike a real proxy, this never forwards the request or reads its body, and every request,
    /// CONNECT included, gets the same 200 reply.
    /// </summary>
    private static void Answer(TcpClient client)
    {
        using (client)
        {
            try
            {
                client.ReceiveTimeout = 5000;
                var stream = client.GetStream();
                var head = new StringBuilder();
                var buffer = new byte[4096];
                while (!head.ToString().Contains("\r\n\r\n") && head.Length < 65536)
                {
                    int n = stream.Read(buffer, 0, buffer.Length);
                    if (n <= 0) break;
                    head.Append(Encoding.ASCII.GetString(buffer, 0, n));
                }
                string firstLine = head.ToString().Split('\n')[0].Trim();
                byte[] body = Encoding.ASCII.GetBytes("ok: " + firstLine + "\n");
                string reply = "HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + body.Length +
                               "\r\nConnection: close\r\n\r\n";
                var bytes = Encoding.ASCII.GetBytes(reply);
                stream.Write(bytes, 0, bytes.Length);
                stream.Write(body, 0, body.Length);
            }
            catch (Exception) { }
        }
    }
}
