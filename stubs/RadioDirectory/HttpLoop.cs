// Part of the stand-ins (radio directories, device): answers each request of an HTTP listener in turn on a background thread.
using System;
using System.Net;
using System.Threading;

static class HttpLoop
{
    public static void Start(string prefix, Action<HttpListenerContext> answer, Action<string> log)
    {
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    answer(context);
                }
                catch (Exception e)
                {
                    log(e.Message);
                }
            }
        }) { IsBackground = true }.Start();
    }
}
