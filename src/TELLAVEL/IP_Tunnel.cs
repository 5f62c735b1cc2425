/*
 * Keeps one TCP connection to a host and port, reading from it on a background thread and writing
 * byte frames to it. Connect runs the blocking TcpClient constructor on its own thread and waits
 * up to the timeout, raising NotConnected when no connection results. Once connected, a pool work
 * item waits one second and starts Tcp_Client_Thread, which hands each 1024-byte read to
 * DataReceivedEvent and disconnects after 100 reads in a row whose first five bytes are zero. When
 * a write in send throws, the connection is disposed, and on a first try CreateNewIpTunnel
 * reconnects, restarts the reader and resends the same bytes once.
 */
using System;
using System.Threading;
using System.Net.Sockets;
using Linn;

namespace TELLAVEL
{
    public class IP_Tunnel:IDisposable
    {
        public event DataReceived DataReceivedEvent;
        public event NotConnected NotConnected;
        protected string _hostname;
        protected int _port;
        /// <summary>
        /// Upper bound in milliseconds that Connect waits for the connect thread before treating
        /// the host as unreachable.
        /// </summary>
        protected int _timeout_milliseconds = 3000;
        /// <summary>
        /// Written by BeginConnect on the connect thread and read by Connect after Join; Connect
        /// clears both before each attempt.
        /// </summary>
        protected bool connected;
        protected Exception exception;
        /// <summary>
        /// Held by the reader loop around each read and its handling.
        /// </summary>
        private object mutex = new object();
        private TcpClient client;
        private NetworkStream netStream;
        /// <summary>
        /// Stop flag for the reader loop, set by Dispose, Disconnect and read errors and cleared
        /// just before a new reader thread starts; volatile so the loop sees writes made on other
        /// threads.
        /// </summary>
        private volatile bool abort = false;
        private bool disposed = false;
        private Thread thread;
        /// <summary>
        /// Port used by Connect and in log messages; the constructor overwrites this default.
        /// </summary>
        private int port = 50001;
        /// <summary>
        /// Number of consecutive reads whose first five bytes are zero; any other read resets it to
        /// 0.
        /// </summary>
        private int buffcounter = 0;


        public IP_Tunnel(string url, int port, string from_id)
        {
            _hostname = url;
            this.port = port;
            try
            {
                Connect();
                // Connect leaves client null after a timeout or error, so a second, blocking
                // attempt is made here with no time limit; if it throws, the catch below logs and
                // raises NotConnected.
                if (client == null)
                {
                   client = new TcpClient(_hostname, port);
                }
                netStream = client.GetStream();
                // The reader thread is started one second later from a pool thread, so the
                // constructor returns without waiting for it.
                ThreadPool.QueueUserWorkItem((o) =>
                {
                    Thread.Sleep(1000);
                    abort = false;
                    thread = new System.Threading.Thread(new System.Threading.ThreadStart(Tcp_Client_Thread));
                    thread.IsBackground = true;
                    thread.Priority = ThreadPriority.Highest;
                    thread.Start();
                });                
            }
            catch (Exception ex)
            {
                UserLog.WriteLine("IP_Tunnel  :  " + ex);
                if (NotConnected != null)
                    NotConnected();
            }
        }
        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {

            // The cleanup runs once for each connection. Later calls only suppress finalization
            // until CreateNewIpTunnel connects again.
            if (!disposed)
            {
                // Only a live connection sets abort and closes the stream; a client that is no
                // longer connected is just closed and dropped.
                if (client != null && client.Connected)
                {
                    abort = true;
                    // Close streams
                    if (netStream != null)
                    {
                        netStream.Close();
                        netStream.Dispose();
                        netStream = null;
                    }
                    // Close client
                    if (client != null)
                    {
                        client.Close();
                        client = null;
                    }
                }
                else if(client != null)
                {
                    client.Close();
                    client = null;
                }
                disposed = true;
            }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// destructor
        /// </summary>
        ~IP_Tunnel()
        {
            Dispose();
        }

        /// <summary>
        /// async data read from socket
        /// </summary>
        private void Tcp_Client_Thread()
        {
            while (!abort)
            {
                lock (mutex)
                {
                    byte[] data = null;
                    // A fresh zeroed buffer on each pass; the count returned by Read is not used,
                    // so subscribers always get all 1024 bytes, with zeros after whatever arrived.
                    data = new byte[1024];  // async data
                    try
                    {
                        netStream.Read(data, 0, data.Length);
                        
                        if (DataReceivedEvent != null)
                        {
                            DataReceivedEvent(data);
                        }
                        // A read that returns no bytes leaves the fresh buffer all zero, so it is
                        // counted here too; 100 such reads in a row call Disconnect.
                        if (data[0] == 0 && data[1] == 0 && data[2] == 0 && data[3] == 0 && data[4] == 0)
                        {                           
                            buffcounter++;
                            if (buffcounter >= 100)
                            {
                                Disconnect();
                            }
                        }
                        else
                        {
                            buffcounter = 0;
                        }
                    }
                    catch (Exception ex)
                    {                       
                        UserLog.WriteLine("TCP_Client : " + ex);
                        abort = true;
                        // Only errors whose message contains one of these phrases lead to a
                        // two-byte zero write; if that write throws, send disposes and, since
                        // is_second_try is false, calls CreateNewIpTunnel.
                        if (ex.Message.Contains("is down") || ex.Message.Contains("reset by peer") || ex.Message.Contains("shut down"))
                        {
                            byte[] probe = new byte[2];
                            probe[0] = 0;
                            probe[1] = 0;
                            send(probe, 2, false);
                        }                                               
                    }
                }
            }
        }

        public void SendLanguage(int language_code)
        {
            byte[] send_buffer = new byte[8];
            // With no stream, nothing is sent and nothing is logged.
            if (netStream != null)
            {
                // Locking the stream makes concurrent SendLanguage calls write their frames one at
                // a time.
                lock (netStream)
                {
                    try
                    {
                        send_buffer[0] = 169;
                        send_buffer[1] = 0;
                        send_buffer[2] = 228;
                        send_buffer[3] = 3;
                        send_buffer[4] = 136;
                        send_buffer[5] = 3;
                        // Codes above 255 keep only their low byte.
                        send_buffer[6] = (byte)language_code;
                        // Byte 7 is the sum of bytes 0 to 6 wrapped to a byte: the fixed bytes add
                        // to 539, which wraps to 27, so language code 1 gives a checksum of 28.
                        for (int count = 0; count < 7; count++)
                        {
                            send_buffer[7] += send_buffer[count];
                        }
                        send(send_buffer, send_buffer.Length,false);
                    }
                    catch (Exception ex)
                    {                        
                        UserLog.WriteLine("Tunnel\t\t: SendLa : " + ex);
                    }
                }
            }
        }
        /// <summary>
        /// Send
        /// </summary>
        public bool send(byte[] data, int len,bool is_second_try)
        {
            try
            {
               // Returns true only when the stream cannot be written; a successful write, a null
               // client and a failed write all return false.
               if (client != null)
               {
                   if (netStream.CanWrite)
                   {
                       netStream.Write(data, 0, len);
                   }
                   else
                   {
                       return true;
                   }
               }
            }
            catch (Exception ex)
            {                
                UserLog.WriteLine("Send : " + ex);
                // Dispose drops the client and stream so CreateNewIpTunnel starts from a fresh
                // connection; the is_second_try flag limits this to one reconnect and resend per
                // call.
                Dispose();
                Thread.Sleep(100);
                if (!is_second_try)
                CreateNewIpTunnel(data,len);
            }
            return false;
        }

        public void CreateNewIpTunnel(byte[] data, int length)
        {
            // Nothing reconnects unless TA_Net_API.net_api.connectedIP is set; otherwise only the
            // final log line runs.
            if (TA_Net_API.net_api.connectedIP != null)
            {
                UserLog.WriteLine("tunnel :\t\t CreateNewTun :\t\t" + _hostname);
                Connect();
                // A null client here means Connect timed out or failed; the data is dropped and
                // the final log line is skipped.
                if (client == null)
                {
                    return;
                }
                // Cleared so that the next Dispose closes this new connection.
                disposed = false;
                netStream = client.GetStream();
                ThreadPool.QueueUserWorkItem((o) =>
                {
                    Thread.Sleep(1000);
                    abort = false;
                    thread = new System.Threading.Thread(new System.Threading.ThreadStart(Tcp_Client_Thread));
                    thread.IsBackground = true;
                    thread.Priority = ThreadPriority.Highest;
                    thread.Start();
                });
                // Passing true keeps a failure of this resend from reconnecting again.
                send(data, length,true);

            }
            UserLog.WriteLine("tunnel :\t\t CreateNewTun");
        }


        public void Disconnect()
        {
           
            // Unlike Dispose, a live connection is closed while client and netStream keep their
            // references and disposed is unchanged; only a client that already reports
            // disconnected is set to null.
            if (client != null)
            {
                if (client.Connected)
                {
                    abort = true;
                    if (netStream != null)
                    {
                        netStream.Close();
                    }
                    if (client != null)
                    {
                        client.Close();
                    }
                }
                else
                {
                    client.Close();
                    client = null;
                }
            }
           
        }

        public bool Connected()
        {
            try
            {
                if (client != null)
                {
                    // The flag is set true whenever a client object exists, even when
                    // client.Connected returns false.
                    TA_Net_API.net_api.TunnelConnected = true;
                    return client.Connected;
                }
                else
                {
                    TA_Net_API.net_api.TunnelConnected = false;
                    return false;
                }
            }
            catch (Exception ex)
            {
                UserLog.WriteLine("ConnCli : " + ex);
                TA_Net_API.net_api.TunnelConnected = false;
                return false;
            }
        }

        /// <summary>
        /// Connects
        /// </summary>
        private void Connect()
        {
            connected = false;
            exception = null;
            // The blocking TcpClient constructor runs on its own thread so that Join can bound the
            // wait by _timeout_milliseconds.
            Thread t = new Thread(new ThreadStart(BeginConnect));
            t.Priority = ThreadPriority.Highest;
            t.IsBackground = true;
            t.Name = "TCP Conn Thread";
            t.Start();
            t.Join(_timeout_milliseconds);

            // A failed connect also leaves connected false, so errors are logged with the
            // timed-out message and raise NotConnected too.
            if (!connected)
            {
                t.Abort();
                string message = string.Format("TcpClient connection to {0}:{1} timed out", _hostname, port);
                UserLog.WriteLine("Connect : " + message);
                if (NotConnected != null)
                    NotConnected();
                UserLog.WriteLine("Connect_2 : " + message);
            }
            if (exception != null)
            {
                UserLog.WriteLine("Connect_3 : " + exception.ToString());
                t.Abort();
                UserLog.WriteLine("Connect_5 : " + exception);
            }
        }

        protected void BeginConnect()
        {
            try
            {
                // The client field is assigned only on success, so after a failure it keeps its
                // earlier value.
                client = new TcpClient(_hostname, port);
                connected = true;
            }
            catch (Exception ex)
            {
                UserLog.WriteLine("Begin Connect : " + ex.ToString());
                exception = ex;
            }
        }
    }
}
