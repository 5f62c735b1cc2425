// Stand-in of the device's journal endpoint: GET /entries answers its recent log lines in the
// journal export format (Accept: application/vnd.fdo.journal).
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;

namespace Device
{
    static class Journal
    {
        public static void Start()
        {
            HttpLoop.Start("http://" + Program.Address + ":" + Program.JournalPort + "/", Answer, message => Program.Log("journal: " + message));
        }

        static void Answer(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            if (context.Request.HttpMethod != "GET" || context.Request.Url.AbsolutePath != "/entries")
            {
                response.StatusCode = 404;
                response.Close();
                return;
            }
            // Unlike systemd-journal-gatewayd, this stub ignores the Accept header, Range and
            // query arguments, always answering all kept lines in export format, and writes
            // multi-line messages unencoded.
            Program.Log("journal: entries for " + context.Request.RemoteEndPoint + " (" + context.Request.Headers["Accept"] + ")");
            StringBuilder text = new StringBuilder();
            foreach (KeyValuePair<DateTime, string> entry in Program.RecentLines())
            {
                long micros = (entry.Key.Ticks - new DateTime(1970, 1, 1).Ticks) / 10;
                text.Append("__REALTIME_TIMESTAMP=").Append(micros).Append('\n');
                text.Append("SYSLOG_IDENTIFIER=device\n");
                text.Append("MESSAGE=").Append(entry.Value).Append("\n\n");
            }
            byte[] body = Encoding.UTF8.GetBytes(text.ToString());
            response.ContentType = "application/vnd.fdo.journal";
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }
    }
}
