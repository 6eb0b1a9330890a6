// Stand-in for the NXT node (/nxt) and the wallet maker's payment service (/payment), served over
// HTTP on the loopback interface. Started by Program.Main, or in-process by tests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace nxt
{
    public class NodeServer : IDisposable
    {
        readonly object sync = new object(); // one lock over the ledger and the payments
        readonly Ledger ledger;
        readonly HashSet<ulong> paid = new HashSet<ulong>();
        readonly HttpListener listener;
        readonly Task loop;

        public int Port { get; }
        public string Url => "http://127.0.0.1:" + Port; // node at Url + "/nxt", payment at Url + "/payment"

        // port 0 picks a free loopback port; genesis defaults to genesis.json beside this assembly
        public NodeServer(int port = 0, string genesisFile = null)
        {
            if (genesisFile == null)
            {
                string dir = Path.GetDirectoryName(typeof(NodeServer).Assembly.Location);
                genesisFile = Path.Combine(string.IsNullOrEmpty(dir) ? AppContext.BaseDirectory : dir, "genesis.json");
            }
            ledger = new Ledger(File.ReadAllText(genesisFile));
            for (int attempt = 1; ; attempt++)
            {
                Port = port != 0 ? port : FreePort();
                listener = new HttpListener();
                listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
                listener.Prefixes.Add("http://localhost:" + Port + "/");
                try
                {
                    listener.Start();
                    break;
                }
                catch (HttpListenerException) when (port == 0 && attempt < 10) // taken meanwhile: try another
                {
                    listener.Close();
                }
            }
            loop = Task.Run(Loop);
        }

        // the only way an account becomes paid
        public void MarkPaid(string account)
        {
            if (!Keys.TryParseAccount(account, out ulong id))
                throw new ArgumentException("not an account: " + account);
            lock (sync)
                paid.Add(id);
        }

        public void Dispose()
        {
            try
            {
                listener.Stop();
                listener.Close();
            }
            catch (ObjectDisposedException) { }
            loop.Wait(2000);
        }

        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        async Task Loop()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) // stopped
                {
                    return;
                }
                _ = Task.Run(() => Serve(context));
            }
        }

        void Serve(HttpListenerContext context)
        {
            int status = 200;
            JObject answer;
            try
            {
                HttpListenerRequest request = context.Request;
                var args = HttpUtility.ParseQueryString(request.Url.Query);
                bool isPost = request.HttpMethod == "POST";
                if (isPost && request.HasEntityBody) // form fields join the query's
                {
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    {
                        var form = HttpUtility.ParseQueryString(reader.ReadToEnd());
                        foreach (string key in form.AllKeys)
                        {
                            if (key != null)
                                args[key] = form[key];
                        }
                    }
                }
                string path = request.Url.AbsolutePath.TrimEnd('/');
                lock (sync)
                {
                    if (path == "/nxt")
                        answer = ledger.Handle(args, isPost);
                    else if (path == "/payment")
                        answer = new JObject { ["paid"] = Keys.TryParseAccount(args["account"], out ulong id) && paid.Contains(id) };
                    else
                    {
                        status = 404;
                        answer = Ledger.Error(1, "Not found: " + path);
                    }
                }
            }
            catch (Exception e)
            {
                status = 500;
                answer = Ledger.Error(1, e.Message);
            }
            try
            {
                byte[] body = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
            catch (Exception) { } // the client went away
        }
    }
}
