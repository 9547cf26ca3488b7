/*
 * Polls a UDP navigation feed and writes the parsed ship and vehicle positions into the shared
 * PositionSingleton. The constructor splits a "host:port" string. connect resolves the host, sends
 * "HEADER" until a reply arrives or the ten-second window passes, then loops sending "DATA" and
 * passes each reply, with the stored header, to parseData. AdvSndRcvData does one send/receive
 * exchange with retries and fills the static dataReturned buffer that connect reads right after,
 * so the two must run in that order on one thread. parseData picks a column layout from the header
 * tokens and converts pressure to depth with dbarToMeters.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Forms;

namespace ArcMapNav
{
    /// <summary>
    /// Each instance holds its own socket and host, but the buffers, endpoints and header string
    /// are static, so every instance in the process shares them.
    /// </summary>
    public sealed class NavViaSocket
    {
        private Socket m_server;
        private static IPEndPoint m_ipep;
        private static byte[] messageSent = new byte[1024];
        /// <summary>
        /// Receive buffer, replaced by a new array of size bytes on every try in AdvSndRcvData;
        /// connect decodes the reply bytes from it after each call.
        /// </summary>
        private static byte[] dataReturned = new byte[1024];
        private static IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
        /// <summary>
        /// ReceiveFrom overwrites this with the sender of the last datagram, and AdvSndRcvData
        /// compares it against the server endpoint.
        /// </summary>
        private static EndPoint Remote = sender;  
        /// <summary>
        /// Current receive buffer length; it grows by 10 bytes each time a datagram is too large,
        /// and because it is static the growth carries over to later calls.
        /// </summary>
        private static int size = 1024;
        private PositionSingleton posInstance = PositionSingleton.Instance;
        /// <summary>
        /// Column names from the HEADER reply; parseData tests its tokens to choose which data
        /// layout applies.
        /// </summary>
        private static string m_headerString;
        private string m_hostName;
        private int m_socketNum;

        /// <summary>
        /// Splits on the first colon only, so "host:5000" gives host "host" and port 5000. A
        /// missing or non-numeric port is reported to the trace and a message box, and m_socketNum
        /// stays 0 while m_hostName may already be set.
        /// </summary>
        public NavViaSocket(string connectionStr)
        {            
            try
            {
                string[] connection = connectionStr.Split(new char[] {':'}, 2);
                m_hostName = connection[0];
                m_socketNum = Convert.ToInt32(connection[1]);                                
            } 
            catch (Exception ) 
            {
                string err = "Invalid connection string: " + connectionStr;
                Trace.TraceError(err);
                MessageBox.Show(err, "Error");
            }
        }

        /// <summary>
        /// Holds the calling thread for the life of the feed: it returns only when the header
        /// request fails or one of the caught exceptions ends it, and each catch logs the error and
        /// closes the socket.
        /// </summary>
        public void connect()
        {
            string dataStr;
            int ret = 0;
            // The feed's numbers have a dot for decimals, whatever the machine's locale.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try 
            {
                            
                IPHostEntry ipHostEntry = null;
                try 
                {
                    // An IP literal parses directly; any other text throws FormatException and is
                    // resolved through DNS in the catch.
                    m_ipep = new IPEndPoint(IPAddress.Parse(m_hostName), m_socketNum);                
                } 
                catch (System.FormatException ) 
                {
                    // address wasn't an IP address - could be a hostname
                    ipHostEntry = Dns.GetHostEntry(m_hostName);
                    // then take the first IPv4 address, as the socket below is IPv4
                    m_ipep = new IPEndPoint(Array.Find(ipHostEntry.AddressList, a => a.AddressFamily == AddressFamily.InterNetwork) ?? ipHostEntry.AddressList[0], m_socketNum);
                }
                
                // Socket to manage client connections
                m_server = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                // Each ReceiveFrom waits at most 3000 ms and then throws a timeout
                // SocketException, which AdvSndRcvData counts as a failed try.
                m_server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 3000);                

                // Get the header string, allow 10 seconds, then fail
                DateTime startTime = DateTime.Now;
                double timeOutSecs = 10;
                TimeSpan deltaTime;
                // Repeats until a reply arrives or the window runs out. One AdvSndRcvData call can
                // make five tries of up to 3 s each, so about 15 s can pass before the time is
                // checked.
                do {
                    messageSent = Encoding.ASCII.GetBytes("HEADER");
                    ret = AdvSndRcvData(m_server, messageSent, m_ipep);
                    deltaTime = DateTime.Now - startTime;
                }while (ret == 0 && deltaTime.Seconds < timeOutSecs);
                
                // ret is 0 after a failed exchange, which gives an empty string; a -1 result makes
                // GetString throw ArgumentOutOfRangeException, which is caught below.
                m_headerString = Encoding.ASCII.GetString(dataReturned, 0, ret);
                // An empty reply or one starting with a NUL byte counts as no server, so the
                // socket is closed and connect returns without polling.
                if ("".Equals(m_headerString) || m_headerString.StartsWith("\0", StringComparison.Ordinal))
                {                    
                    dataStr = "No response from " + m_hostName + ":" + m_socketNum + ".  Is there a network problem?";
                    Trace.TraceError(dataStr);
                    MessageBox.Show(dataStr, "Error");
                    disconnect();
                    return;
                }
                
                // Polls until m_server is null. A reply of length 0 is skipped, but the loop still
                // waits out the sleep before the next request.
                while (m_server != null) {                                                                        
                    messageSent = Encoding.ASCII.GetBytes("DATA");
                    ret = AdvSndRcvData(m_server, messageSent, m_ipep);
                    
                    if (ret > 0) 
                    {
                        dataStr = Encoding.ASCII.GetString(dataReturned, 0, ret);
                        // parseData writes straight into the shared position; a reply with too few
                        // fields for its layout throws IndexOutOfRangeException, which is caught
                        // below.
                        parseData(m_headerString, dataStr);
                    }

                    // update rate in seconds
                    Thread.Sleep(Properties.Settings.Default.updateRate * 1000);
                }
            } 
            catch (SocketException socketException) 
            {
                dataStr = "Cannot connect to host " + m_hostName + " (" + socketException.Message + ")";
                Trace.TraceError(dataStr);                
                MessageBox.Show(dataStr, "Error");
                disconnect();
            }
            catch(ThreadAbortException abortException)
            {
                dataStr = "NavViaSocket and DataFeedThread aborted for host = " + m_hostName + " (" + abortException.Message + ")";
                Trace.TraceError(dataStr);                                
                disconnect();
            }
            catch (ArgumentOutOfRangeException outOfRangeException)
            {
                dataStr = "ArgumentOutOfRangeException for host = " + m_hostName + " (" + outOfRangeException.Message + ")";
                Trace.TraceError(dataStr);
                MessageBox.Show(dataStr + "\n\n" + outOfRangeException.StackTrace, "Error");
                disconnect();
            }
            catch (NullReferenceException nreException)
            {
                dataStr = "NullReferenceException for host = " + m_hostName + " (" + nreException.Message + ")";
                Trace.TraceError(dataStr);
                MessageBox.Show(dataStr + "\n\n" + nreException.StackTrace, "Error");
                disconnect();
            }
            catch (IndexOutOfRangeException indexOutOfRangeException) 
            {
                dataStr = "IndexOutOfRangeException for host = " + m_hostName + " (" + indexOutOfRangeException.Message + ")";
                Trace.TraceError(dataStr);
                MessageBox.Show(dataStr + "\n\n" + indexOutOfRangeException.StackTrace, "Error");
                disconnect();
            }
        }

        /// <summary>
        /// Closes the socket if one was created; if closing fails, the error is reported and
        /// disconnect is called again.
        /// </summary>
        public void disconnect() 
        {
            string data;
            try 
            {
                if (m_server != null) 
                    m_server.Close();
            } 
            catch (Exception ex) 
            {
                data = "Cannot connect to host " + m_hostName + " (" + ex.Message + ")";
                Trace.TraceError(data);
                MessageBox.Show(data, "Error");
                disconnect();
            }
        }

        /// <summary>
        /// Sends message to rmtdevice and waits for one reply, with up to five tries. Returns the
        /// byte count now in dataReturned, 0 when every try fails, or -1 when the socket is
        /// disposed and not connected. A reply from another endpoint, a connection reset, an
        /// oversize datagram or a timeout each counts as a failed try.
        /// </summary>
        private static int AdvSndRcvData(Socket s, byte[] message, EndPoint rmtdevice)
        {
            int recv = 0;
            int retry = 0;
            while (true)
            {
                try
                {
                    s.SendTo(message, message.Length, SocketFlags.None, rmtdevice);
                    // Because the buffer is rebuilt on each try, a size increased after a
                    // MessageSize error is used on the retry.
                    dataReturned = new byte[size];
                    recv = s.ReceiveFrom(dataReturned, ref Remote);
                    // IPEndPoint equality compares both address and port, so a reply from the
                    // right host but another port is dropped as well.
                    if (recv > 0 && !rmtdevice.Equals(Remote))
                    {
                        // reply did not come from the navigation server, ignore it
                        recv = 0;
                    }
                }
                catch (SocketException socketException)
                {
                    if (socketException.SocketErrorCode == SocketError.ConnectionReset)
                    {
                        // connection reset by the remote host
                        recv = 0;
                    }
                    else if (socketException.SocketErrorCode == SocketError.MessageSize)
                    {
                        // message too long for the buffer, grow it and retry
                        size += 10;
                        // For example, a 1030-byte reply with size 1024 fails once and size
                        // becomes 1034; the request is sent again on the next try, and a reply of
                        // the same length then fits.
                        recv = 0;
                    }
                }
                catch (ObjectDisposedException disposedException)
                {
                    // A disposed socket that is not connected ends the exchange with -1; otherwise
                    // the error is shown and the exchange counts as a failed try.
                    if (!s.Connected)
                        return -1;
                    MessageBox.Show("AdvSndRcvData() Exception caught: " + disposedException.ToString(), "Error");
                }

                if (recv > 0)
                    return recv;

                retry++;
                // retry reaches 5 after the fifth failure, so there are five tries in all.
                if (retry > 4)
                    return 0;
            }
        }

        /// <summary>
        /// Splits header and data on commas and trims every token, then picks the layout: a third
        /// header column ending in PRESSURE, a third column starting with TIBURON or ROV, or a
        /// sixth column starting with DRIFTER. A data field that starts with NO marks a missing
        /// value, which becomes an empty time string or NaN. When the ship time is missing, the
        /// ship position and heading keep their previous values.
        /// </summary>
        private void parseData(string headerStr, string dataStr)
        {
            const string TIBURONMODE = "TIBURON";
            const string ROVMODE = "ROV";
            const string DRIFTERMODE = "DRIFTER";
            char[]sep = {','};
            string[] headerTokens = headerStr.Split(sep);
            string[] dataTokens = dataStr.Split(sep);
            for (int i = 0; i < headerTokens.Length; ++i) {
                headerTokens[i] = headerTokens[i].Trim();
            }
            for (int i = 0; i < dataTokens.Length; ++i) {
                dataTokens[i] = dataTokens[i].Trim();
            }

            // A reply with one field or none is ignored and the shared position stays unchanged;
            // otherwise headerTokens[2] is read, so a header with fewer than three columns throws
            // IndexOutOfRangeException.
            if (dataTokens.Length > 1)
            {
                if (headerTokens[2].EndsWith("PRESSURE"))
                {
                    // Pressure-based format
                    posInstance.ShipName = OBVAREXEnvironment.RACHELCARSON;
                    posInstance.RovName = OBVAREXEnvironment.VENTANA;

                    if (dataTokens[1].StartsWith("NO"))
                    {
                        posInstance.ShipTime = "";
                        posInstance.ShipDate = "";
                    } else {
                        // Field 0 holds seconds since the 1970 epoch, so 90061 gives ShipTime
                        // "01:01:01" and a ShipDate one day after the epoch; the ship latitude,
                        // longitude and heading come from fields 4, 5 and 10.
                        DateTime dateVal = new DateTime(1970, 1, 1).AddSeconds(double.Parse(dataTokens[0]));
                        posInstance.ShipEsecs = double.Parse(dataTokens[0]);
                        posInstance.ShipDateTime = dateVal;
                        posInstance.ShipTime = String.Format("{0}", dateVal.TimeOfDay);
                        posInstance.ShipDate = String.Format("{0:yyyy-MM-dd}", dateVal);
                        posInstance.ShipLat = double.Parse(dataTokens[4]);
                        posInstance.ShipLon = double.Parse(dataTokens[5]);
                        posInstance.ShipHeading = float.Parse(dataTokens[10]);
                    }
                    if (dataTokens[14].StartsWith("NO"))
                    {
                        posInstance.RovTime = "";
                        posInstance.RovDate = "";
                    } else {
                        // The vehicle time comes from field 14, read as seconds since the epoch in
                        // the same way as the ship time.
                        DateTime dateVal = new DateTime(1970, 1, 1).AddSeconds(double.Parse(dataTokens[14]));
                        posInstance.RovTime = String.Format("{0}", dateVal.TimeOfDay);
                        posInstance.RovDate = String.Format("{0:yyyy-MM-dd}", dateVal);
                    }
                    // Fields 15 to 18 hold the vehicle latitude, longitude, pressure and heading;
                    // any of them may be NO and then becomes NaN.
                    posInstance.RovLat = (dataTokens[15].StartsWith("NO")) ?  double.NaN  : double.Parse(dataTokens[15]);
                    posInstance.RovLon = (dataTokens[16].StartsWith("NO")) ?  double.NaN  : double.Parse(dataTokens[16]);
                    posInstance.RovHeading = (dataTokens[18].StartsWith("NO")) ?  float.NaN  : float.Parse(dataTokens[18]);
                    double pressure = (dataTokens[17].StartsWith("NO")) ?  double.NaN  : double.Parse(dataTokens[17]);
                    // Depth uses the ship's latitude, which may be left over from an earlier
                    // reply, and is NaN if either the pressure or that latitude is NaN.
                    posInstance.RovDepth = (float) dbarToMeters(pressure, posInstance.ShipLat);
                } else if ((headerTokens[2].StartsWith(TIBURONMODE)) || (headerTokens[2].StartsWith(ROVMODE))) {
                    // ROV mode, perhaps with Singlebeam and DropCam
                    posInstance.ShipName = OBVAREXEnvironment.WESTERNFLYER;
                    posInstance.RovName = OBVAREXEnvironment.DOCRICKETTS;
                    if (dataTokens[1].StartsWith("NO"))
                    {
                        posInstance.ShipTime = "";
                        posInstance.ShipDate = "";
                    } else {
                        // Same fields as above, but shifted: ship time is field 1; ship latitude,
                        // longitude and heading are 3, 4 and 9; vehicle time, latitude, longitude,
                        // pressure and heading are 13, 14, 15, 16 and 17.
                        DateTime dateVal = new DateTime(1970, 1, 1).AddSeconds(double.Parse(dataTokens[1]));
                        posInstance.ShipEsecs = double.Parse(dataTokens[1]);                        
                        posInstance.ShipDateTime = dateVal;
                        posInstance.ShipTime = String.Format("{0}", dateVal.TimeOfDay);
                        posInstance.ShipDate = String.Format("{0:yyyy-MM-dd}", dateVal);
                        posInstance.ShipLat = double.Parse(dataTokens[3]);
                        posInstance.ShipLon = double.Parse(dataTokens[4]);
                        posInstance.ShipHeading = float.Parse(dataTokens[9]);
                    }
                    if (dataTokens[13].StartsWith("NO"))
                    {
                        posInstance.RovTime = "";
                        posInstance.RovDate = "";
                    } else {
                        DateTime dateVal = new DateTime(1970, 1, 1).AddSeconds(double.Parse(dataTokens[13]));
                        posInstance.RovTime = String.Format("{0}", dateVal.TimeOfDay);
                        posInstance.RovDate = String.Format("{0:yyyy-MM-dd}", dateVal);                        
                    }
                    posInstance.RovLat = (dataTokens[14].StartsWith("NO")) ?  double.NaN  : double.Parse(dataTokens[14]);
                    posInstance.RovLon = (dataTokens[15].StartsWith("NO")) ?  double.NaN  : double.Parse(dataTokens[15]);
                    posInstance.RovHeading = (dataTokens[17].StartsWith("NO")) ?  float.NaN  : float.Parse(dataTokens[17]);
                    double pressure = (dataTokens[16].StartsWith("NO")) ?  double.NaN  : double.Parse(dataTokens[16]);
                    posInstance.RovDepth = (float) dbarToMeters(pressure, posInstance.ShipLat);
                    // Each offset moves the position by up to ±0.0025 degrees; this layout also
                    // goes through the general offset after the if-chain, so both offsets apply.
                    if (Properties.Settings.Default.testWithRandomROVPos) {
                        // Offset the ROV position 
                        Random rGen = new Random();
                        posInstance.RovLat += (rGen.NextDouble() - 0.5) * 0.005;
                        posInstance.RovLon += (rGen.NextDouble() - 0.5) * 0.005;
                        posInstance.RovHeading = (float)rGen.NextDouble() * 360;
                    }
                } else if (headerTokens[5].StartsWith(DRIFTERMODE)) {
                    // DTN drifter
                    posInstance.ShipName = "Ship";
                    posInstance.RovName = "Drifter";
                    if (dataTokens[1].StartsWith("NO"))
                    {
                        posInstance.ShipTime = "";
                        posInstance.ShipDate = "";
                    } else {
                        DateTime dateVal = new DateTime(1970, 1, 1).AddSeconds(double.Parse(dataTokens[1]));
                        posInstance.ShipEsecs = double.Parse(dataTokens[1]);
                        posInstance.ShipDateTime = dateVal;
                        posInstance.ShipTime = String.Format("{0}", dateVal.TimeOfDay);
                        posInstance.ShipDate = String.Format("{0:yyyy-MM-dd}", dateVal);
                        posInstance.ShipLat = double.Parse(dataTokens[2]);
                        posInstance.ShipLon = double.Parse(dataTokens[3]);
                        posInstance.ShipHeading = float.Parse(dataTokens[4]);
                    }
                    if (dataTokens[5].StartsWith("NO"))
                    {
                        posInstance.RovTime = "";
                        posInstance.RovDate = "";
                    } else {
                        DateTime dateVal = new DateTime(1970, 1, 1).AddSeconds(double.Parse(dataTokens[5]));
                        posInstance.RovTime = String.Format("{0}", dateVal.TimeOfDay);
                        posInstance.RovDate = String.Format("{0:yyyy-MM-dd}", dateVal);                        
                    }
                    posInstance.RovLat = (dataTokens[6].StartsWith("NO")) ?  double.NaN  : double.Parse(dataTokens[6]);
                    posInstance.RovLon = (dataTokens[7].StartsWith("NO")) ?  double.NaN  : double.Parse(dataTokens[7]);
                    posInstance.RovHeading = (dataTokens[9].StartsWith("NO")) ?  float.NaN  : float.Parse(dataTokens[9]);
                    double pressure = (dataTokens[8].StartsWith("NO")) ?  double.NaN  : double.Parse(dataTokens[8]);
                    posInstance.RovDepth = (float)dbarToMeters(pressure, posInstance.ShipLat);
                }
                // Runs for whichever layout matched, and also when none matched, so it offsets
                // whatever values are already stored.
                if (Properties.Settings.Default.testWithRandomROVPos) {
                    // Offset the ROV position 
                    Random rGen = new Random();
                    posInstance.RovLat += (rGen.NextDouble() - 0.5) * 0.005;
                    posInstance.RovLon += (rGen.NextDouble() - 0.5) * 0.005;
                    posInstance.RovHeading = (float)rGen.NextDouble() * 360;
                }
            }
        }

        /// <summary>
        /// Converts pressure in decibars to depth in meters at a latitude in degrees. Gravity g
        /// rises with sin² of the latitude plus a small pressure term, and depth is a fourth-order
        /// polynomial in pressure divided by g. For example, 0 dbar gives 0 m, and 1000 dbar at 30°
        /// gives g ≈ 9.7943, d ≈ 9704.30 and a depth of about 990.8 m.
        /// </summary>
        private double dbarToMeters(double pressure, double latitude)
        {
            // These are the constants in Unesco D series equation
            double c1 = 9.72659, c2 = -2.2512E-05, c3 = 2.279E-10, c4 = -1.82E-15;
            double g45 = 9.780318, g1 = 5.2788E-03, g2 = 2.36E-05, g3 = 2.184E-06;
            double pi = 3.14159265358979;

            if ((double.IsNaN(pressure) || double.IsNaN(latitude)))
            {
                return(double.NaN);
            }
            // The following equations are all from the
            // UNESCO Technical Papers in Marine
            // Science #44: Algorithms for computation
            // of fundamental properties of seawater,
            // 1983, page 27.
            double g = g45 * (1.0 + (g1 + g2 * Math.Pow((Math.Sin(pi * latitude / 180.0)), 2.0)) * Math.Pow((Math.Sin(pi * latitude / 180.0)), 2.0)) + g3 / 2.0 * pressure;
            double d = (c1 + (c2 + (c3 + c4 * pressure)*pressure)*pressure)*pressure;
            double depth = (d / g);
            return(depth);
        }

    }
}
