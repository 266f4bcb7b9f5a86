// Licence server stand-in (not the real licence service): listens on http://127.0.0.1:<port>/ and
// refuses every request. POST /register and POST /trial get HTTP 403 with a Registration-shaped JSON
// body whose error says the request is refused and which carries no token; any other request gets
// 404 with an error. It issues nothing and checks nothing. Each request's method and path is kept
// in Received so a test can see the add-on asked. Use it in-process (new LicenseServer().Start(),
// Stop()) or run the exe: it serves until killed or until its standard input closes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace LicenseServerStandIn
{
    public class LicenseServer
    {
        /// <summary>The port named by OneClickMerge.settings.json, which ships with the add-on.</summary>
        public const int DefaultPort = 47213;

        readonly HttpListener listener = new HttpListener();
        Thread thread;

        public LicenseServer(int port = DefaultPort)
        {
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
        }

        public string Url { get; }

        /// <summary>"METHOD /path" of each request received, in order.</summary>
        public List<string> Received { get; } = new List<string>();

        public void Start()
        {
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true, Name = "LicenseServer" };
            thread.Start();
        }

        public void Stop()
        {
            if (listener.IsListening)
                listener.Stop();
            listener.Close();
            thread?.Join(5000);
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }   // stopped
                try { Answer(context); }
                catch (Exception) { }
            }
        }

        void Answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath.TrimEnd('/');
            lock (Received) Received.Add(context.Request.HttpMethod + " " + path);
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                reader.ReadToEnd();

            bool known = context.Request.HttpMethod == "POST" && (path == "/register" || path == "/trial");
            string error = known ? "The licence server refused the request: no registration or trial is granted."
                                 : "Unknown request.";
            byte[] body = Encoding.UTF8.GetBytes("{\"isActive\":false,\"token\":null,\"error\":\"" + error + "\"}");
            context.Response.StatusCode = known ? 403 : 404;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        /// <summary>Optional argument: the port. Serves until killed or until standard input closes.</summary>
        public static void Main(string[] args)
        {
            var server = new LicenseServer(args.Length > 0 ? int.Parse(args[0]) : DefaultPort);
            server.Start();
            Console.WriteLine("Licence server stand-in refusing every request at " + server.Url);
            while (Console.In.ReadLine() != null) { }
            server.Stop();
        }
    }
}
