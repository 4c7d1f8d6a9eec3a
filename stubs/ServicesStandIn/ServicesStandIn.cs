// Stand-in for the remote services the Welbetor agent installer calls (NOT the real services): the
// Welbetor management API, the SSO API, the security API and the hash-signature API, all served by one
// HttpListener on 127.0.0.1 under /welbetor/, /sso/, /security/ and /filesignature/ (and the account API
// of 005 Rest.RestClient under /account), with downloads under /files/. It answers from its own JSON data file (standin-data.json) and its own RSA master and signing
// keys, made at start. See "Stand-ins (stubs/)" in README.md.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ServicesStandIn
{
    public class ServicesStandIn : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly object _lock = new object();
        private readonly RSACryptoServiceProvider _masterKey = new RSACryptoServiceProvider(2048) { PersistKeyInCsp = false };
        private readonly RSACryptoServiceProvider _signingKey = new RSACryptoServiceProvider(2048) { PersistKeyInCsp = false };
        private readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> _fileSignatures = new Dictionary<string, string>();
        private readonly HashSet<Guid> _authCodes = new HashSet<Guid>();
        private readonly HashSet<Guid> _accessTokens = new HashSet<Guid>();
        private readonly Dictionary<int, Guid> _sessions = new Dictionary<int, Guid>();
        private Thread _thread;

        public int Port { get; }
        public string BaseUrl => $"http://127.0.0.1:{Port}/";
        public string WelbetorUrl => BaseUrl + "welbetor/";
        public string SsoUrl => BaseUrl + "sso/";
        public string SecurityUrl => BaseUrl + "security/";
        public string FileSignatureUrl => BaseUrl + "filesignature/";

        /// <summary>The account API of 005 Rest.RestClient, which appends "/users/..." itself (so no trailing slash).</summary>
        public string AccountUrl => BaseUrl + "account";

        /// <summary>The data as loaded, with placeholders filled and manifests signed; PUTs update it.</summary>
        public JObject Data { get; }

        /// <summary>Base64 BinaryFormatter(RSAParameters{Exponent,Modulus}) of the master key, as SigningKey.PublicKey.</summary>
        public string MasterPublicKey { get; }

        /// <summary>The signing keys served at {W}signingkeys, each signed by the master key.</summary>
        public JArray SigningKeys { get; }

        /// <param name="dataFile">The JSON data (see standin-data.json).</param>
        /// <param name="port">Port on 127.0.0.1.</param>
        /// <param name="filesFolder">Folder holding agent.exe and utg2setup.exe; default: next to this assembly.</param>
        /// <param name="installRoot">Replaces {INSTALLROOT} in the data; default: a folder under the temp folder.</param>
        public ServicesStandIn(string dataFile, int port, string filesFolder = null, string installRoot = null)
        {
            Port = port;
            filesFolder = filesFolder ?? Path.GetDirectoryName(typeof(ServicesStandIn).Assembly.Location);
            installRoot = installRoot ?? Path.Combine(Path.GetTempPath(), "standin-install");

            Data = JsonConvert.DeserializeObject<JObject>(File.ReadAllText(dataFile), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
            foreach (var value in Data.Descendants().OfType<JValue>().Where(v => v.Type == JTokenType.String).ToList())
            {
                value.Value = ((string)value.Value).Replace("{BASEURL}", BaseUrl).Replace("{INSTALLROOT}", installRoot);
            }

            MasterPublicKey = SerializePublicKey(_masterKey);
            var signingPublicKey = SerializePublicKey(_signingKey);
            SigningKeys = new JArray(new JObject
            {
                ["Id"] = 1,
                ["PublicKey"] = signingPublicKey,
                ["LookupKey"] = "standin_signing_key",
                ["PublicKeySignature"] = Convert.ToBase64String(_masterKey.SignData(Convert.FromBase64String(signingPublicKey), new SHA512CryptoServiceProvider())),
                ["Active"] = true,
            });

            foreach (JObject installation in Items("installations"))
            {
                var manifest = (JObject)installation["Manifest"];
                installation.Remove("Manifest");
                if (manifest == null)
                {
                    continue;
                }

                var authCode = (string)manifest.SelectToken("credentials.authenticationCode");
                if (Guid.TryParse(authCode, out var code))
                {
                    _authCodes.Add(code);
                }

                // Hashed and signed as InstallerRuntime.IsAuthentic checks it: the JToken.ToString() of
                // components, machine and tasks (the manifest as the installer parses it), SHA-512, Base64;
                // the signature is RSA-SHA512 over the UTF-8 of that Base64 text.
                var parsed = JObject.Parse(manifest.ToString(Formatting.None));
                var joined = new StringBuilder();
                foreach (var part in new[] { "components", "machine", "tasks" })
                {
                    if (parsed[part] != null)
                    {
                        joined.Append(parsed[part]);
                    }
                }

                var hashedValue = Convert.ToBase64String(new SHA512CryptoServiceProvider().ComputeHash(Encoding.UTF8.GetBytes(joined.ToString())));
                manifest["verificationData"] = new JObject
                {
                    ["hashedValue"] = hashedValue,
                    ["signature"] = Convert.ToBase64String(_signingKey.SignData(Encoding.UTF8.GetBytes(hashedValue), new SHA512CryptoServiceProvider())),
                };
                installation["_internalManifestRepresentation"] = manifest.ToString(Formatting.None);
            }

            foreach (var token in Data["accessTokens"] ?? new JArray())
            {
                _accessTokens.Add(Guid.Parse((string)token));
            }

            foreach (var user in Items("users"))
            {
                if (Guid.TryParse((string)user["ActiveSessionToken"], out var session))
                {
                    _sessions[(int)user["UserId"]] = session;
                }
            }

            // agent.zip holds agent.exe; both files are signed (RSA-SHA256 over the UTF-8 of the
            // Base64 SHA-256 of the file, as FileSigningHelper checks it).
            using (var zip = new MemoryStream())
            {
                using (var archive = new ZipArchive(zip, ZipArchiveMode.Create))
                using (var entry = archive.CreateEntry("agent.exe").Open())
                {
                    var agent = File.ReadAllBytes(Path.Combine(filesFolder, "agent.exe"));
                    entry.Write(agent, 0, agent.Length);
                }

                _files["agent.zip"] = zip.ToArray();
            }

            _files["utg2setup.exe"] = File.ReadAllBytes(Path.Combine(filesFolder, "utg2setup.exe"));
            foreach (var file in _files.Values)
            {
                var hash = Convert.ToBase64String(new SHA256CryptoServiceProvider().ComputeHash(file));
                _fileSignatures[hash] = Convert.ToBase64String(_signingKey.SignData(Encoding.UTF8.GetBytes(hash), new SHA256CryptoServiceProvider()));
            }

            _listener.Prefixes.Add(BaseUrl);
        }

        public void Start()
        {
            _listener.Start();
            _thread = new Thread(Listen) { IsBackground = true };
            _thread.Start();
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

        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("Usage: ServicesStandIn.exe PORT [DATA_FILE] [FILES_FOLDER] [INSTALL_ROOT]");
                return 1;
            }

            var dataFile = args.Length > 1 ? args[1] : Path.Combine(Path.GetDirectoryName(typeof(ServicesStandIn).Assembly.Location), "standin-data.json");
            var server = new ServicesStandIn(dataFile, port, args.Length > 2 ? args[2] : null, args.Length > 3 ? args[3] : null);
            server.Start();
            Console.WriteLine("welbetor:      " + server.WelbetorUrl);
            Console.WriteLine("sso:           " + server.SsoUrl);
            Console.WriteLine("security:      " + server.SecurityUrl);
            Console.WriteLine("filesignature: " + server.FileSignatureUrl);
            Console.WriteLine("master key:    " + server.MasterPublicKey);
            Thread.Sleep(Timeout.Infinite);
            return 0;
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
                catch (HttpListenerException)
                {
                    continue;
                }

                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                var request = context.Request;
                var method = (request.Headers["X-HTTP-Method-Override"] ?? request.HttpMethod).ToUpperInvariant();
                var rawPath = request.RawUrl.Split('?')[0];
                var path = rawPath.Trim('/').Split('/');
                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }

                if (path[0] == "files" && path.Length == 2 && method == "GET" && _files.TryGetValue(path[1], out var bytes))
                {
                    context.Response.ContentType = "application/octet-stream";
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                    return;
                }

                int status;
                JToken answer;
                lock (_lock)
                {
                    (status, answer) = Answer(method, path, rawPath, request, body);
                }

                var text = answer == null ? string.Empty : answer.ToString(Formatting.None);
                var output = Encoding.UTF8.GetBytes(text);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = output.Length;
                context.Response.OutputStream.Write(output, 0, output.Length);
                context.Response.Close();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                try
                {
                    context.Response.StatusCode = 500;
                    context.Response.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        private (int, JToken) Answer(string method, string[] path, string rawPath, HttpListenerRequest request, string body)
        {
            var service = path[0];
            var route = string.Join("/", path.Skip(1));
            var authorized = IsAuthorized(request);
            Match m;

            if (service == "filesignature" && method == "GET" && path.Length > 1)
            {
                var hash = Uri.UnescapeDataString(rawPath.Substring(rawPath.IndexOf("/filesignature/", StringComparison.Ordinal) + "/filesignature/".Length));
                return (200, _fileSignatures.TryGetValue(hash, out var signature)
                    ? new JArray(new JObject { ["hash"] = hash, ["signature"] = signature })
                    : new JArray());
            }

            if (service == "sso")
            {
                if (route == "accesstokens" && method == "POST")
                {
                    var exchange = JObject.Parse(body);
                    if (!Guid.TryParse((string)exchange["AuthenticationCode"], out var code) || !_authCodes.Remove(code))
                    {
                        return (401, null);
                    }

                    var token = Guid.NewGuid();
                    _accessTokens.Add(token);
                    return (200, new JObject { ["Token"] = token.ToString(), ["ApplicationId"] = exchange["ApplicationId"], ["Expires"] = DateTime.UtcNow.AddHours(1) });
                }

                if (route == "usertokens" && method == "GET")
                {
                    return (200, VerifyUsername(request.QueryString["username"]));
                }

                if (route == "authorizationtokens" && method == "POST")
                {
                    return (200, VerifyPassword(JObject.Parse(body)));
                }

                if (path.Length == 3 && path[1] == "sessiontokens" && method == "DELETE")
                {
                    foreach (var ended in _sessions.Where(s => s.Value.ToString() == path[2]).ToList())
                    {
                        _sessions.Remove(ended.Key);
                    }

                    return (200, null);
                }

                return (404, null);
            }

            if (service == "account" && method == "POST")
            {
                var posted = JObject.Parse(body);
                switch (route)
                {
                    case "users/verifyusername":
                        return (200, new JObject { ["userToken"] = VerifyUsername((string)posted["Username"]) });
                    case "users/verifypassword":
                        return (200, new JObject { ["authorizationToken"] = VerifyPassword(posted) });
                    case "users/newsession":
                        var userId = (int)posted["UserId"];
                        return _sessions.TryGetValue(userId, out var current) && current.ToString() == (string)posted["SessionToken"]
                            ? (200, new JObject { ["authorizationToken"] = NewSession(userId) })
                            : (200, new JObject { ["authorizationToken"] = new JObject { ["Result"] = "Invalid" } });
                    case "sessions":
                        if (!Guid.TryParse((string)posted["AuthCode"], out var code) || !_authCodes.Remove(code))
                        {
                            return (401, null);
                        }

                        var token = Guid.NewGuid();
                        _accessTokens.Add(token);
                        return (200, new JObject { ["session"] = new JObject { ["AccessToken"] = token.ToString(), ["ClientId"] = posted["ClientId"], ["ExpiresAt"] = DateTime.UtcNow.AddHours(1) } });
                    case "users/logout":
                        foreach (var ended in _sessions.Where(x => x.Value.ToString() == (string)posted["SessionToken"]).ToList())
                        {
                            _sessions.Remove(ended.Key);
                        }

                        return (200, null);
                }

                return (404, null);
            }

            if (service == "welbetor" && route == "installations" && method == "GET")
            {
                var installation = Items("installations").FirstOrDefault(i => (string)i["VerificationId"] == request.QueryString["verificationid"]);
                return installation == null ? (404, null) : (200, new JObject { ["installation"] = installation });
            }

            if (service == "welbetor" && route == "masterkeys" && method == "GET")
            {
                return (200, new JArray(new JObject { ["Id"] = 0, ["PublicKey"] = MasterPublicKey, ["LookupKey"] = "master_key", ["Active"] = true }));
            }

            if (service != "welbetor" && service != "security")
            {
                return (404, null);
            }

            if (!authorized)
            {
                return (401, null);
            }

            if (service == "security")
            {
                m = Regex.Match(route, @"^businessentitysummaries/(\d+)$");
                var summary = m.Success && method == "GET" ? Items("businessEntities").FirstOrDefault(b => (string)b["Id"] == m.Groups[1].Value) : null;
                return summary == null ? (404, null) : (200, new JObject { ["businessEntitySummary"] = summary });
            }

            if (route == "signingkeys" && method == "GET")
            {
                return (200, SigningKeys);
            }

            if (route == "awsapikeys" && method == "GET")
            {
                return (200, new JObject { ["string"] = new JArray(Data["awsApiKey"]) });
            }

            m = Regex.Match(route, @"^businessentities/(\d+)/installations/(\d+)$");
            if (m.Success && method == "GET")
            {
                var installation = Items("installations").FirstOrDefault(i => (string)i["BusinessEntityId"] == m.Groups[1].Value && (string)i["Id"] == m.Groups[2].Value);
                return installation == null ? (404, null) : (200, new JObject { ["installation"] = installation });
            }

            m = Regex.Match(route, @"^businessentities/(\d+)/componentprofiles/(\d+)$");
            if (m.Success && method == "GET")
            {
                var profile = Items("componentProfiles").FirstOrDefault(p => (string)p["BusinessEntityId"] == m.Groups[1].Value && (string)p["Id"] == m.Groups[2].Value);
                return profile == null ? (404, null) : (200, new JObject { ["componentProfile"] = profile });
            }

            m = Regex.Match(route, @"^businessentities/(\d+)/machines/([^/]+)(/tasks(/(\d+))?)?$");
            if (!m.Success)
            {
                return (404, null);
            }

            var machine = Items("machines").FirstOrDefault(x => (string)x["BusinessEntityId"] == m.Groups[1].Value && string.Equals((string)x["PermanentId"], m.Groups[2].Value, StringComparison.OrdinalIgnoreCase));
            if (machine == null)
            {
                return (404, null);
            }

            if (!m.Groups[3].Success)
            {
                if (method == "PUT")
                {
                    var updated = JObject.Parse(body);
                    updated["LastUpdatedAt"] = DateTime.UtcNow;
                    machine.Replace(updated);
                    machine = updated;
                }

                return method == "GET" || method == "PUT" ? (200, new JObject { ["machine"] = machine }) : (405, null);
            }

            var tasks = Items("tasks").Where(t => string.Equals((string)t["MachinePermanentId"], (string)machine["PermanentId"], StringComparison.OrdinalIgnoreCase)).ToList();
            if (!m.Groups[5].Success)
            {
                return method == "GET" ? (200, new JObject { ["task"] = new JArray(tasks) }) : (405, null);
            }

            var task = tasks.FirstOrDefault(t => (string)t["Id"] == m.Groups[5].Value);
            if (task == null)
            {
                return (404, null);
            }

            if (method == "PUT")
            {
                var updated = JObject.Parse(body);
                updated["LastUpdatedAt"] = DateTime.UtcNow;
                task.Replace(updated);
                task = updated;
            }

            return method == "GET" || method == "PUT" ? (200, new JObject { ["task"] = task }) : (405, null);
        }

        // Result carries 004's UserStatus names (Valid, Invalid, Locked, AlreadyActive, ...).
        private JObject VerifyUsername(string username)
        {
            var user = Items("users").FirstOrDefault(u => string.Equals((string)u["Username"], username, StringComparison.OrdinalIgnoreCase));
            return new JObject { ["Result"] = user == null ? "Invalid" : (string)user["Status"] ?? "Valid", ["UserId"] = user?["UserId"] ?? 0, ["Image"] = 0 };
        }

        private JObject VerifyPassword(JObject verify)
        {
            var user = Items("users").FirstOrDefault(u => (int)u["UserId"] == (int)verify["UserId"]);
            var password = verify["Password"] is JArray chars ? string.Concat(chars.Select(c => (string)c)) : (string)verify["Password"];
            if (user == null || password != (string)user["Password"])
            {
                return new JObject { ["Result"] = "Invalid" };
            }

            if (((string)user["Status"] ?? "Valid") != "Valid")
            {
                return new JObject { ["Result"] = user["Status"] };
            }

            if (_sessions.TryGetValue((int)user["UserId"], out var active))
            {
                return new JObject { ["Result"] = "AlreadyActive", ["SessionToken"] = active.ToString() };
            }

            return NewSession((int)user["UserId"]);
        }

        private JObject NewSession(int userId)
        {
            var session = Guid.NewGuid();
            var code = Guid.NewGuid();
            _sessions[userId] = session;
            _authCodes.Add(code);
            return new JObject { ["Result"] = "Valid", ["SessionToken"] = session.ToString(), ["AuthenticationCode"] = code.ToString() };
        }

        private bool IsAuthorized(HttpListenerRequest request)
        {
            var m = Regex.Match(request.Headers["Authorization"] ?? string.Empty, "^Token token=\"([^\"]+)\"$");
            return m.Success && Guid.TryParse(m.Groups[1].Value, out var token) && _accessTokens.Contains(token);
        }

        private IEnumerable<JObject> Items(string name)
        {
            return (Data[name] as JArray ?? new JArray()).OfType<JObject>();
        }

        private static string SerializePublicKey(RSACryptoServiceProvider key)
        {
            using (var stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, key.ExportParameters(false));
                return Convert.ToBase64String(stream.ToArray());
            }
        }
    }
}
