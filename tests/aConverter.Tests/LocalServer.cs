using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

// The default web proxy belongs to the whole process: tests that set it must not run together.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace aConverter.Tests
{
    /// <summary>
    /// An HttpListener on this machine that answers every request through a handler. Made the
    /// default web proxy, it receives the requests the code sends to the addresses it names.
    /// </summary>
    public sealed class LocalServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly IWebProxy oldProxy = WebRequest.DefaultWebProxy;
        public readonly string Address;
        // When set, sent as Set-Cookie with every response.
        public string Cookie;

        public LocalServer(Func<HttpListenerRequest, string> handler)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Address = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add("http://+:" + port + "/");
            listener.Start();
            WebRequest.DefaultWebProxy = new WebProxy(Address);
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        HttpListenerContext c = listener.GetContext();
                        string body = handler(c.Request);
                        if (Cookie != null)
                            c.Response.AppendHeader("Set-Cookie", Cookie);
                        if (body == null)
                            c.Response.StatusCode = 404;
                        else
                        {
                            byte[] data = Encoding.UTF8.GetBytes(body);
                            c.Response.OutputStream.Write(data, 0, data.Length);
                        }
                        c.Response.Close();
                    }
                    catch { }
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            WebRequest.DefaultWebProxy = oldProxy;
            listener.Close();
        }
    }
}
