using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Resto.Front.Api.VELRERIA.DebonePlugin.Tests
{
    /// <summary>
    /// Plays the inventory service on a loopback port: it records each request as its last path
    /// part and posted document id, keeps the created documents, and can be down (503) or fail
    /// posts.
    /// </summary>
    internal sealed class FakeInventory : IDisposable
    {
        public const string ApiKey = "key";

        private readonly HttpListener listener = new HttpListener();
        private int documentCount;

        public readonly List<string> Requests = new List<string>();
        public readonly List<JObject> Documents = new List<JObject>();
        public volatile bool Down;
        public volatile int FailingPosts;

        public FakeInventory()
        {
            // Binding to port 0 lets the system pick a free port, which is read and then released
            // so the HttpListener can take it.
            var freePort = new TcpListener(IPAddress.Loopback, 0);
            freePort.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)freePort.LocalEndpoint).Port;
            freePort.Stop();
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Url { get; }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    // GetContext throws once Dispose closes the listener; returning ends the
                    // serving thread.
                    return;
                }
                var request = context.Request;
                // DateParseHandling.None keeps date values as their raw strings instead of parsing
                // them into DateTime.
                var body = JsonConvert.DeserializeObject<JObject>(new StreamReader(request.InputStream).ReadToEnd(), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
                var path = request.Url.AbsolutePath;
                lock (Requests)
                {
                    // A missing DocumentId adds an empty string, so a create call records "create"
                    // and a post carrying "doc1" records "post doc1".
                    Requests.Add((path.Substring(path.LastIndexOf('/') + 1) + " " + body["DocumentId"]).Trim());
                }

                var status = 200;
                object answer = new { };
                // Down takes precedence over every path, including token requests.
                if (Down)
                {
                    status = 503;
                }
                else if (path == "/api/v2/access_token")
                {
                    status = (string)body["ApiKey"] == ApiKey ? 200 : 401;
                    answer = new { Token = "token1" };
                }
                else if (request.Headers["Authorization"] != "Bearer token1")
                {
                    status = 401;
                }
                else if (path.EndsWith("/create"))
                {
                    Documents.Add(body);
                    // Ids count up from "doc1" in creation order.
                    answer = new { DocumentId = "doc" + ++documentCount };
                }
                else if (FailingPosts > 0)
                {
                    // With FailingPosts set to 2, the next two authorized non-create calls get 500
                    // and later ones succeed.
                    FailingPosts--;
                    status = 500;
                }

                context.Response.StatusCode = status;
                var bytes = Encoding.UTF8.GetBytes(JObject.FromObject(answer).ToString());
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
