/*
 * Helpers shared by the test classes. Feed runs a NavServer on a background thread, exposes its
 * loopback address, and starts and stops the process-wide DataFeedThread against it, while WaitFor
 * polls a condition with a timeout. Dialogs closes the modal windows an action opens, collects
 * their messages, and finds controls by name.
 */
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
            // Port 0 lets the server take a free port, which is read back through Port.
            m_server = new NavServer(0, lines);
            // A background thread, so a server still waiting cannot keep the test process alive.
            new Thread(m_server.Run) { IsBackground = true }.Start();
        }

        public string ConnectionString { get { return "127.0.0.1:" + m_server.Port; } }

        /// <summary>
        /// startThread is called on the type, so the feed thread belongs to the process rather than
        /// to this Feed.
        /// </summary>
        public void Start() { DataFeedThread.startThread(ConnectionString); }

        public void Dispose()
        {
            // Stopping the shared thread here keeps a later test from reading this server's
            // records.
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

namespace ArcMapNav.Tests
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;

    public static class Dialogs
    {
        /// <summary>Runs the action, closing each modal window it opens; returns their messages.</summary>
        public static List<string> Closing(Action action)
        {
            List<string> texts = new List<string>();
            // A Windows Forms timer ticks on this thread's message loop, and that loop keeps
            // running inside a modal dialog, so ticks arrive while action is blocked on the
            // dialog.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    // Uses the private msgbox_text field when the form type has one, otherwise the
                    // window title.
                    FieldInfo message = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                    texts.Add(message != null ? (string)message.GetValue(form) : form.Text);
                    // Closing the modal form ends its loop and lets action continue.
                    form.Close();
                }
            };
            timer.Start();
            try { action(); }
            finally { timer.Dispose(); }
            return texts;
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            // Searches nested controls too, and Single throws unless exactly one control has the
            // name.
            return (T)parent.Controls.Find(name, true).Single();
        }
    }
}
