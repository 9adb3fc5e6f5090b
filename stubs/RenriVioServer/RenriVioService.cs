// Stand-in for the RenriVio planning service: HTTP on 127.0.0.1 (sign-in pages, the api/ calls the add-in makes,
// the environments list and the installer pages), startable from the command line or in-process by tests.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace RenriVioServer
{
    public sealed class RenriVioService : IDisposable
    {
        private const string SessionCookie = "RenriVioSession";
        private readonly HttpListener _listener = new HttpListener();
        private readonly ServiceState _state;

        public RenriVioService(int port, string dataFilePath) : this(port, ServiceState.Parse(File.ReadAllText(dataFilePath)) as JObject)
        {
        }

        /// <summary>
        /// Port 0 picks a free port; the data is copied, so the caller's object stays as it was.
        /// </summary>
        public RenriVioService(int port, JObject data)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            BaseUrl = "http://127.0.0.1:" + port + "/";
            _state = new ServiceState((JObject)data.DeepClone());
            _listener.Prefixes.Add(BaseUrl);
        }

        public string BaseUrl { get; }

        /// <summary>
        /// Pause before each task of a publish run, so its progress can be seen before 100.
        /// </summary>
        public TimeSpan PublishStepDelay
        {
            get { return _state.StepDelay; }
            set { _state.StepDelay = value; }
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            if (_listener.IsListening)
            {
                _listener.Stop();
            }
        }

        public void Dispose()
        {
            Stop();
            _listener.Close();
        }

        /// <summary>
        /// The only way a group can be in trial.
        /// </summary>
        public void SetTrial(string groupId, bool inTrial)
        {
            _state.SetTrial(groupId, inTrial);
        }

        /// <summary>
        /// A copy of the live state: the data file's content plus "Processes" (publish runs).
        /// </summary>
        public JObject GetState()
        {
            return _state.Snapshot();
        }

        /// <summary>
        /// A copy of a plan's tasks, or null when no group has that plan.
        /// </summary>
        public JArray GetTasks(string planId)
        {
            return _state.Snapshot()["Groups"]?.SelectMany(g => g["Plans"] ?? new JArray())
                .FirstOrDefault(p => ServiceState.Same(p["id"], planId))?["Tasks"] as JArray;
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            Reply reply;
            try
            {
                reply = Route(context.Request);
            }
            catch (Exception ex)
            {
                reply = Reply.Plain(500, ex.Message);
            }
            HttpListenerResponse response = context.Response;
            response.StatusCode = reply.Status;
            if (reply.Location != null)
            {
                response.RedirectLocation = reply.Location;
            }
            if (reply.Cookie != null)
            {
                response.AppendHeader("Set-Cookie", reply.Cookie);
            }
            byte[] bytes = Encoding.UTF8.GetBytes(reply.Text ?? string.Empty);
            response.ContentType = reply.ContentType + "; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            try
            {
                response.OutputStream.Write(bytes, 0, bytes.Length);
                response.Close();
            }
            catch (Exception)
            {
                // The client went away (a browser stopped navigating); nothing is left to answer.
            }
        }

        private Reply Route(HttpListenerRequest request)
        {
            string path = request.Url.AbsolutePath.Trim('/').ToLowerInvariant();
            switch (path)
            {
                case "account/signinaddin":
                    string[] signIn = _state.BeginSignIn();
                    return Reply.Redirect(BaseUrl + "home/signinaddin?code=" + signIn[1], SessionCookie + "=" + signIn[0] + "; path=/; HttpOnly");
                case "home/signinaddin":
                    string code = request.QueryString["code"];
                    if (code == null)
                    {
                        return Reply.Html("Signed in to RenriVio. You can close this window.");
                    }
                    return _state.CompleteSignIn(code) ? Reply.Redirect(BaseUrl + "home/signinaddin", null) : Reply.Plain(400, "Unknown sign-in code");
                case "api/globalitems/environments":
                    return Reply.Json(new JArray(new JObject { ["Name"] = "Local", ["Url"] = BaseUrl }));
                case "installer/version":
                    return Reply.Json(_state.Installer());
                case "installer/download":
                    JToken version = _state.Installer()["Version"];
                    return Reply.Html($"RenriVio add-in for Microsoft Project: installer of version {version["Major"]}.{version["Minor"]}.{version["Update"]}.");
            }
            if (!path.StartsWith("api/"))
            {
                return Reply.Plain(404, "Not found");
            }
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            return _state.Api(SessionOf(request), request.HttpMethod.ToUpperInvariant(), path.Substring(4).Split('/'), request.QueryString, body);
        }

        private static string SessionOf(HttpListenerRequest request)
        {
            return (request.Headers["Cookie"] ?? string.Empty).Split(';').Select(c => c.Trim().Split(new[] { '=' }, 2))
                .Where(c => c.Length == 2 && c[0] == SessionCookie).Select(c => c[1]).FirstOrDefault();
        }
    }
}
