/*
 * Opens a TCP connection to the given host and port on a helper thread, waiting at most
 * Connect_Timeout, then runs a background thread that reads the stream in chunks of up to 1024
 * bytes. Each chunk is queued onto a task chain that decodes it as UTF-8, keeps any unfinished
 * last line in RaspData, and passes whole lines carrying known markers to setters on
 * MainEngine.Instance.tuneinBrowser. RaspSend writes to the same stream and, while the client is
 * not connected, asks that object for a new tunnel. The volatile abort flag is shared: Dispose,
 * Disconnect, a failed read and a failed send set it, and the receive loop stops once it sees it.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using System.Security;
using System.Security.Cryptography.X509Certificates;

using System.Security.Permissions;

using GarneTia;

namespace TELLAVEL
{
    public class IP_Rasp_Tunnel : IDisposable
    {
        public event RaspDataReceived RaspDataReceivedEvent;
        /// <summary>
        /// Raised when the connection attempt times out or the constructor throws.
        /// </summary>
        public event RaspNotConnected RaspNotConnected;

        /// <summary>
        /// Volatile so the receive thread sees a write made by another thread on its next loop
        /// check.
        /// </summary>
        volatile private bool abort;

        protected string Rasp_IP;
        protected int Rasp_Port;

        /// <summary>
        /// Reset to 0 by every send over a connected client; while disconnected, RaspSend requests
        /// a new tunnel only while this is 0 to 5, so six requests at most.
        /// </summary>
        public int reconncounter;

        /// <summary>
        /// Written by the helper thread in MakeNewTcpClient and read by Connect after its bounded
        /// Join.
        /// </summary>
        public bool connected;
        /// <summary>
        /// Milliseconds Connect waits for the helper thread.
        /// </summary>
        protected int Connect_Timeout = 6000;

        /// <summary>
        /// Held by the receive thread around each read and its hand-off.
        /// </summary>
        object mutex = new object();
        TcpClient RaspTcpClient;

        NetworkStream RaspNetStream;
        Thread RaspReceiveThread;

        // The text after the last newline read so far; a line split between two reads is
        // handled once its end arrives. The decoder keeps a character split between two reads.
        string RaspData = "";
        Decoder decoder = Encoding.UTF8.GetDecoder();

        /// <summary>
        /// Counts consecutive reads whose first five bytes are zero; any other read resets it.
        /// </summary>
        private int buffcounter;

        // Each read is handled after the one before it, so the device's answers keep their order.
        System.Threading.Tasks.Task handled = System.Threading.Tasks.Task.FromResult(0);


        /// <summary>
        /// Connect blocks for up to Connect_Timeout, and the receive thread starts only after the
        /// stream exists, so the loop never reads a null stream.
        /// </summary>
        public IP_Rasp_Tunnel(String url, int port)
        {
            Rasp_IP = url;
            Rasp_Port = port;
            try
            {
                Connect();

                if (RaspTcpClient != null) //connect
                {
                    RaspNetStream = RaspTcpClient.GetStream();
                    abort = false;
                    if (RaspReceiveThread != null)
                    {
                        RaspReceiveThread.Abort();
                        RaspReceiveThread = null;
                    }

                    RaspReceiveThread = new Thread(new ThreadStart(RaspTcpClientThread));
                    // Background, so this thread does not keep the process alive.
                    RaspReceiveThread.IsBackground = true;
                    RaspReceiveThread.Priority = ThreadPriority.AboveNormal;
                    RaspReceiveThread.Start();
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and reported, leaving the object without a stream or
                // receive thread.
                Linn.UserLog.WriteLine("IP_Rasp_Tunnel  : " + ex.ToString());
                if (RaspNotConnected != null)
                {
                    RaspNotConnected();
                }
            }
        }


        ~IP_Rasp_Tunnel()
        {
            Dispose();
        }

        /// <summary>
        /// Sets abort before closing the stream, so a Read blocked on the receive thread fails, its
        /// catch sets abort, and the loop exits.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            if (RaspTcpClient != null)
            {
                abort = true;
                if (RaspNetStream != null)
                {
                    RaspNetStream.Close();
                    RaspNetStream.Dispose();
                    RaspNetStream = null;
                }

                if (RaspTcpClient != null)
                {
                    RaspTcpClient.Close();
                    RaspTcpClient = null;
                }
            }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The 100 ms pause gives the receive loop a chance to see abort before the stream closes;
        /// unlike Dispose, the stream and client references are kept.
        /// </summary>
        public void Disconnect()
        {
            if (RaspTcpClient != null && RaspTcpClient.Connected)
            {
                abort = true;

                System.Threading.Thread.Sleep(100);

                if (RaspNetStream != null)
                {
                    RaspNetStream.Close();
                }
                if (RaspTcpClient != null)
                {
                    RaspTcpClient.Close();
                }
            }
        }

        /// <summary>
        /// The TcpClient constructor blocks, so it runs on a helper thread. If the host never
        /// answers, Join(6000) returns after six seconds with connected still false, and the helper
        /// is aborted, the timeout logged and RaspNotConnected raised.
        /// </summary>
        void Connect()
        {
            connected = false;

            Thread makeNewTcpClientThread = new Thread(new ThreadStart(MakeNewTcpClient));
            makeNewTcpClientThread.Priority = ThreadPriority.AboveNormal;
            makeNewTcpClientThread.IsBackground = true;
            makeNewTcpClientThread.Start();

            makeNewTcpClientThread.Join(Connect_Timeout);

            if (!connected)
            {
                makeNewTcpClientThread.Abort();
                makeNewTcpClientThread = null;

                Linn.UserLog.WriteLine("RaspConnectTimeOut : " + Rasp_IP + "  :  " + Rasp_Port);

                if (RaspNotConnected != null)
                {
                    RaspNotConnected();
                }


            }
        }


        protected void MakeNewTcpClient()
        {
            try
            {
                // This pause counts against the 6000 ms budget, leaving about 5500 ms for the
                // connect itself.
                System.Threading.Thread.Sleep(500);
                RaspTcpClient = new TcpClient(Rasp_IP, Rasp_Port);
                connected = true;
            }
            catch (Exception ex)  //timeout und verbindungsabbau
            {
                Linn.UserLog.WriteLine("MakeNewTcpClient : " + ex.ToString());
            }
        }


        void RaspTcpClientThread() // Data from Rasp
        {
            while (!abort)
            {
                lock (mutex)
                {
                    try
                    {
                        // A new zeroed buffer on every pass, so a read that returns 0 bytes leaves
                        // the first five bytes zero; 100 such reads in a row call Disconnect.
                        byte[] bytes = new byte[1024];
                        int count = RaspNetStream.Read(bytes, 0, bytes.Length);

                        // This only queues work, so the loop goes straight back to reading; with
                        // count 0 nothing is decoded.
                        RaspDesyncMessage(bytes, count);

                        if (bytes[0] == 0 && bytes[1] == 0 && bytes[2] == 0 && bytes[3] == 0 && bytes[4] == 0)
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
                        Linn.UserLog.WriteLine("RaspTcpClientThread : " + ex.ToString());

                        // Chosen by the exception message text; for these messages two zero bytes
                        // are sent before the loop stops.
                        if (ex.Message.Contains("is down") || ex.Message.Contains("reset by peer") || ex.Message.Contains("shut down"))
                        {
                            byte[] closeConnection = new byte[2];
                            closeConnection[0] = 0x00;
                            closeConnection[1] = 0x00;
                            RaspSend(closeConnection, 2);
                        }
                        // Any failed read ends the loop and the thread exits; nothing here
                        // restarts it.
                        abort = true;
                    }
                }
            }
        }


        /// <summary>
        /// Returns only the unfinished text after the last newline, not whole lines.
        /// </summary>
        public string GetRaspData()
        {
            return RaspData;
        }

        /// <summary>
        /// Returns false only when an exception was caught; it also returns true when nothing was
        /// written: no client, client not connected, or stream not writable.
        /// </summary>
        public bool RaspSend(byte[] data, int len)
        {
            try
            {
                if (RaspTcpClient != null)
                {
                    if (RaspTcpClient.Connected)
                    {
                        reconncounter = 0;
                        if (RaspNetStream.CanWrite)
                        {
                            RaspNetStream.Write(data, 0, len);
                        }
                        else
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (reconncounter <= 5)
                        {
                            MainEngine.Instance.tuneinBrowser.CreateNewRaspIpTunnel();
                            reconncounter++;
                        }

                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Linn.UserLog.WriteLine("RaspSend : " + ex.ToString());
                // After a failed write the receive loop is stopped, an alert is shown and the
                // tunnel is replaced through MainEngine.
                abort = true;
                MainEngine me = MainEngine.Instance;
                me.tuneinBrowser.ShowAlert("login connection failed");
                me.tuneinBrowser.DisposeAndCreateRaspTunnel();
            }
            return false;
        }



        /// <summary>
        /// The closure keeps the caller's array, and the receive loop allocates a new array for
        /// each read, so a later read does not overwrite one still queued.
        /// </summary>
        public void RaspDesyncMessage(byte[] message, int count)
        {

            var me = MainEngine.Instance;
            string message_string = "";

            // ContinueWith makes each chunk's work start only after the previous chunk's work
            // finished, so RaspData and the decoder are touched by one chunk at a time, in arrival
            // order.
            handled = handled.ContinueWith(o =>
            {
                char[] chars = new char[count];
                // The decoder keeps state across calls: if a read ends after the first byte of a
                // two-byte character, that character comes out with the next chunk.
                message_string = RaspData + new string(chars, 0, decoder.GetChars(message, 0, count, chars, 0));

                // Example: RaspData "AB" and chunk "C\nD\nE" give parts "ABC", "D", "E"; "E" is
                // kept and blanked in the array, so only "ABC" and "D" are scanned. A chunk ending
                // in '\n' leaves RaspData empty.
                String[] loglines = message_string.Split('\n');
                RaspData = loglines[loglines.Length - 1];
                loglines[loglines.Length - 1] = "";
                // The checks are independent, so one line can reach several setters; each gets the
                // whole line, marker included.
                foreach (String line in loglines)
                {
                    if (line.Contains("AIRABLE_ROOT_URL"))
                    {
                        me.tuneinBrowser.SetRootUrl(line);
                    }
                    if (line.Contains("AIRABLE_AUTH_URL"))
                    {
                        me.tuneinBrowser.SetAutUrl(line);
                    }
                    if (line.Contains("AIRABLE_PASSWORD"))
                    {
                        me.tuneinBrowser.SetPassword(line);
                    }
                    if (line.Contains("SERVICE_CREDENTIALS"))
                    {

                        me.tuneinBrowser.SetServiceData(line);
                    }
                    if (line.Contains("SERVICE_LOGGED_OUT"))
                    {
                        me.tuneinBrowser.SetServiceLogout(line);
                    }

                    if (line.Contains("SERVICE_LOGGED_IN"))
                    {
                        me.tuneinBrowser.SetServiceLogin(line);
                    }
                }
                return;
            }
            );
        }


    }
}
