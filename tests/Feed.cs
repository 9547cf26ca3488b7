using System;
using System.Diagnostics;
using System.Threading;
using Xunit;

namespace ArcMapNav.Tests
{
    /// <summary>Serves lines from the navigation server stand-in on a free loopback port.</summary>
    public sealed class Feed : IDisposable
    {
        private readonly NavServer m_server;

        public Feed(params string[] lines)
        {
            m_server = new NavServer(0, lines);
            new Thread(m_server.Run) { IsBackground = true }.Start();
        }

        public string ConnectionString { get { return "127.0.0.1:" + m_server.Port; } }

        public void Start() { DataFeedThread.startThread(ConnectionString); }

        public void Dispose()
        {
            DataFeedThread.stopThread();
            m_server.Close();
        }

        public static void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed.TotalSeconds < 8) Thread.Sleep(50);
            Assert.True(condition());
        }
    }
}
