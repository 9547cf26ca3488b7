// Stand-in for the ship's UDP navigation server, which can't be had here. On 127.0.0.1 it
// answers "HEADER" with the first line of a data file and each "DATA" with the file's next line,
// starting over after the last. It computes nothing else.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

public class NavServer
{
    private readonly UdpClient m_udp;
    private readonly string[] m_lines;
    private int m_next = 1;

    public NavServer(int port, string[] lines)
    {
        m_lines = lines.Where(line => line.Trim().Length > 0).ToArray();
        m_udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
    }

    public int Port { get { return ((IPEndPoint)m_udp.Client.LocalEndPoint).Port; } }

    /// <summary>Answers requests until the socket is closed.</summary>
    public void Run()
    {
        try
        {
            while (true)
            {
                IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                string request = Encoding.ASCII.GetString(m_udp.Receive(ref from)).Trim();
                string reply = null;
                if (request == "HEADER") reply = m_lines[0];
                if (request == "DATA")
                {
                    reply = m_lines[m_next];
                    m_next = m_next + 1 < m_lines.Length ? m_next + 1 : 1;
                }
                if (reply == null) continue;
                byte[] bytes = Encoding.ASCII.GetBytes(reply);
                m_udp.Send(bytes, bytes.Length, from);
            }
        }
        catch (ObjectDisposedException) { }
        catch (SocketException) { }
    }

    public void Close() { m_udp.Close(); }

    public static void Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.WriteLine("usage: mono NavServer.exe PORT DATAFILE");
            return;
        }
        NavServer server = new NavServer(int.Parse(args[0]), File.ReadAllLines(args[1]));
        Console.WriteLine("Serving " + args[1] + " on 127.0.0.1:" + server.Port);
        server.Run();
    }
}
