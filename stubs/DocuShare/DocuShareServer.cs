// Stand-in DocuShare server (none can be had here) for the requests of DestDocuShare. Its store:
//   collections.txt   a line a collection: handle<TAB>title, e.g. Collection-12<TAB>Invoices
//   types/TYPE.txt    a line a property of object type TYPE: id<TAB>type (string or date)
//   Document-N/       written by each upload: the file and properties.txt (name<TAB>value)
// Usage: DocuShareServer.exe http://127.0.0.1:8080/ STORE user password domain
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

namespace DocuShareStandIn
{
    public class DocuShareServer
    {
        private readonly HttpListener m_Listener = new HttpListener();
        private readonly HashSet<string> m_Sessions = new HashSet<string>();
        private readonly string m_Store, m_Login;

        public DocuShareServer(string prefix, string store, string user, string password, string domain)
        {
            m_Listener.Prefixes.Add(prefix);
            m_Store = store;
            m_Login = user + "\t" + password + "\t" + domain;
        }

        public static void Main(string[] args)
        {
            new DocuShareServer(args[0], args[1], args[2], args[3], args[4]).Start();
            Console.WriteLine("Listening; Ctrl+C stops.");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            m_Listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context = m_Listener.GetContext();
                    string answer;
                    try
                    {
                        answer = Answer(context.Request);
                    }
                    catch (Exception e)
                    {
                        context.Response.StatusCode = 400;
                        answer = e.Message;
                    }
                    context.Response.Close(Encoding.UTF8.GetBytes(answer), false);
                }
            }) { IsBackground = true }.Start();
        }

        private string Answer(HttpListenerRequest request)
        {
            string[] path = Uri.UnescapeDataString(request.Url.AbsolutePath).Split('/').SkipWhile(part => part != "dsweb").ToArray();
            string verb = path[1], name = Path.GetFileName(path.Last());
            string session = request.Headers["DocuShare-Session"] ?? "";
            if ("Login" == verb)
            {
                var form = HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd());
                if (form["user"] + "\t" + form["password"] + "\t" + form["domain"] != m_Login)
                {
                    throw new Exception("Login refused for user '" + form["user"] + "' of domain '" + form["domain"] + "'.");
                }
                m_Sessions.Add(session = Guid.NewGuid().ToString("N"));
                return session;
            }
            if (!m_Sessions.Contains(session))
            {
                throw new Exception("Not logged in.");
            }
            switch (verb)
            {
                case "Logout":
                    m_Sessions.Remove(session);
                    break;
                case "Collections":
                    return File.ReadAllText(Path.Combine(m_Store, "collections.txt"));
                case "Properties":
                    return string.Join("\n", Read("types/" + name).Select(p => p.Key + "\t" + p.Value));
                case "Upload":
                    return Upload(name, request);
            }
            return "";
        }

        private Dictionary<string, string> Read(string file)
        {
            file = Path.Combine(m_Store, file + ".txt");
            if (!File.Exists(file))
            {
                throw new Exception("Unknown object type '" + Path.GetFileNameWithoutExtension(file) + "'.");
            }
            return File.ReadAllLines(file).Where(line => 0 < line.Length).Select(line => line.Split('\t')).ToDictionary(line => line[0], line => line[1]);
        }

        private string Upload(string collectionId, HttpListenerRequest request)
        {
            var query = request.QueryString;
            if (!Read("collections").ContainsKey(collectionId))
            {
                throw new Exception("Unknown collection '" + collectionId + "'.");
            }
            Dictionary<string, string> types = Read("types/" + query["type"]);
            string stored = "collection\t" + collectionId + "\n";
            foreach (string key in query.AllKeys)
            {
                string property = key.Replace("prop.", ""), value = query[key];
                DateTime date;
                if (key.StartsWith("prop.") && (!types.ContainsKey(property) ||
                    "date" == types[property] && 0 < value.Length && !DateTime.TryParseExact(value, "yyyy-MM-dd", null, 0, out date)))
                {
                    throw new Exception("Property '" + property + "' of object type '" + query["type"] + "' refuses '" + value + "'.");
                }
                stored += key + "\t" + value + "\n";
            }
            string handle = "Document-" + (Directory.GetDirectories(m_Store, "Document-*").Length + 1);
            string folder = Directory.CreateDirectory(Path.Combine(m_Store, handle)).FullName;
            File.WriteAllText(Path.Combine(folder, "properties.txt"), stored);
            using (FileStream file = File.Create(Path.Combine(folder, Path.GetFileName(query["file"]))))
            {
                request.InputStream.CopyTo(file);
            }
            return handle;
        }
    }
}
