// Stands in for the MIDAS cloud service on this machine (HttpListener on the address the program's
// setting names). It answers the requests the program sends: the release information pointing at
// itself, the realm of an e-mail address (its domain), a password-grant login checked against the
// one account it was started with, and multipart file uploads that need the token it handed out.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

namespace MidasServer
{
    public class MidasStandInServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _baseUrl, _user, _password;
        private string _token;

        /// <summary>Files received, by name, with the description and tags sent along.</summary>
        public readonly Dictionary<string, byte[]> Uploads = new Dictionary<string, byte[]>();
        public string LastDescription;
        public List<string> LastTags = new List<string>();

        /// <param name="baseUrl">e.g. "http://127.0.0.1:8642/"</param>
        public MidasStandInServer(string baseUrl, string user, string password)
        {
            _baseUrl = baseUrl.EndsWith("/") ? baseUrl : baseUrl + "/";
            _user = user;
            _password = password;
            _listener.Prefixes.Add(_baseUrl);
            _listener.Start();
            new Thread(Serve) { IsBackground = true, Name = "MIDAS stand-in" }.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                try { Answer(context); }
                catch (Exception e) { Reply(context, 500, "{\"message\":\"" + e.Message.Replace("\"", "'") + "\"}"); }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath.TrimEnd('/');
            if (path.EndsWith("/verinfo.json"))
            {
                string setup = string.Format("{{\"environment\":\"local\",\"region\":\"local\",\"realm_name_url\":\"{0}realm\",\"auth_url\":\"{0}auth/realms/<REALM_NAME>/token\",\"file_upload_url\":\"{0}files\",\"midas_url\":\"{0}\"}}", _baseUrl);
                Reply(context, 200, "{\"releases\":[{\"setup\":[" + setup + "]}]}");
            }
            else if (path.EndsWith("/realm"))
            {
                string email = request.QueryString["email"] ?? "";
                Reply(context, 200, "{\"data\":{\"realmName\":\"" + email.Substring(email.IndexOf('@') + 1) + "\"}}");
            }
            else if (path.EndsWith("/token") && request.HttpMethod == "POST")
            {
                var form = HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd());
                if (form["grant_type"] == "password" && form["username"] == _user && form["password"] == _password)
                {
                    _token = Guid.NewGuid().ToString("N");
                    Reply(context, 200, "{\"access_token\":\"" + _token + "\",\"refresh_token\":\"" + Guid.NewGuid().ToString("N") + "\"}");
                }
                else
                    Reply(context, 401, "{\"error\":\"invalid_grant\",\"message\":\"Invalid user credentials\"}");
            }
            else if (path.EndsWith("/files") && request.HttpMethod == "POST")
            {
                if (_token == null || request.Headers["Authorization"] != "Bearer " + _token)
                {
                    Reply(context, 401, "{\"message\":\"Unauthorized\"}");
                    return;
                }
                var body = new MemoryStream();
                request.InputStream.CopyTo(body);
                string boundary = "--" + request.ContentType.Substring(request.ContentType.IndexOf("boundary=") + 9).Trim('"');
                ReadParts(body.ToArray(), boundary);
                LastDescription = request.QueryString["description"];
                LastTags = new List<string>(request.QueryString.GetValues("tag") ?? new string[0]);
                Reply(context, 200, "{\"message\":\"uploaded\"}");
            }
            else
                Reply(context, 404, "{\"message\":\"not found\"}");
        }

        /// <summary>Keeps each part that carries a file name.</summary>
        private void ReadParts(byte[] body, string boundary)
        {
            string text = Encoding.GetEncoding("ISO-8859-1").GetString(body);
            foreach (string part in text.Split(new[] { boundary }, StringSplitOptions.None))
            {
                int headerEnd = part.IndexOf("\r\n\r\n");
                int nameAt = part.IndexOf("filename=");
                if (headerEnd < 0 || nameAt < 0 || nameAt > headerEnd)
                    continue;
                string name = part.Substring(nameAt + 9, part.IndexOfAny(new[] { ';', '\r' }, nameAt) - nameAt - 9).Trim('"');
                string content = part.Substring(headerEnd + 4, part.Length - headerEnd - 4 - 2);
                lock (Uploads)
                    Uploads[name] = Encoding.GetEncoding("ISO-8859-1").GetBytes(content);
            }
        }

        private static void Reply(HttpListenerContext context, int status, string json)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(json);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
