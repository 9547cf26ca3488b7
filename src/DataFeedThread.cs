/*
 * Runs at most one NavViaSocket connection on its own thread. startThread creates the socket and
 * thread under a lock only when none exists. stopThread disconnects the socket, aborts the thread
 * and clears the field, so a later startThread opens a new connection.
 */
using System.Threading;

namespace ArcMapNav
{
    public sealed class DataFeedThread
    {
        private static Thread threadInstance = null;

        private static readonly object padlock = new object();
        private static NavViaSocket m_navviasocket;

        public static void startThread(string connStr)
        {
            lock (padlock)
            {
                if (threadInstance == null)
                {
                    m_navviasocket = new NavViaSocket(connStr);
                    threadInstance = new Thread(new ThreadStart(m_navviasocket.connect));
                    // A second startThread before stopThread keeps the running connection.
                    threadInstance.Start();
                }
            }
        }

        public static void stopThread()
        {
            if (threadInstance != null)
            {
                m_navviasocket.disconnect();
                threadInstance.Abort();
                threadInstance = null;
            }
        }
    }
}
