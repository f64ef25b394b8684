/*
 * Every call goes through Send, which resolves dsweb/ plus a verb against the site URL, sends the
 * session token in a header and returns the answer as text. Open must come first: it logs in with
 * a form-encoded body and keeps the server's answer as the session token for later requests. Close
 * logs out once and drops the token even when the logout fails. List answers are parsed as lines
 * of tab-separated columns. When a log folder is given, each request and answer is appended to
 * DocuShare.log there.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace CB_DocuShare.DocuShare
{
    // The connection to a DocuShare site: plain HTTP requests under its dsweb path, each answered
    // with text, or refused with a message.
    public class DestDocuShare : IDestination
    {
        /// <summary>
        /// Relative paths resolve against this URL, so a site URL whose last segment has no
        /// trailing slash loses that segment.
        /// </summary>
        private Uri m_Url;
        private string m_Session;
        private string m_LogFile;
        private bool m_Interactive;

        public void Open(string logDirectory, Uri url, string userName, string password, string domain, bool interactive)
        {
            m_Url = url;
            // An empty log folder turns logging off.
            m_LogFile = string.IsNullOrEmpty(logDirectory) ? null : Path.Combine(logDirectory, "DocuShare.log");
            m_Interactive = interactive;
            m_Session = Send("Login", Encoding.UTF8.GetBytes("user=" + Uri.EscapeDataString(userName) +
                "&password=" + Uri.EscapeDataString(password) + "&domain=" + Uri.EscapeDataString(domain)));
        }

        public void Close()
        {
            if (null != m_Session)
            {
                try
                {
                    // An empty but non-null body makes this a POST.
                    Send("Logout", new byte[0]);
                }
                finally
                {
                    m_Session = null;
                }
            }
        }

        public IDictionary<string, string> GetCollections()
        {
            // A line without a tab throws IndexOutOfRangeException, and a repeated handle throws
            // from ToDictionary.
            return Lines("Collections").ToDictionary(line => line[0], line => line[1]);
        }

        public List<IndexField> GetIndexFields(string objectType)
        {
            return Lines("Properties/" + Uri.EscapeDataString(objectType)).Select(line => new IndexField { Id = line[0], Type = line[1] }).ToList();
        }

        public void UploadFile(string file, string objectType, string collection, string collectionId, string title, IDictionary<string, string> indexData, string dateFormat)
        {
            // The object type's properties are fetched first to learn which of them are dates.
            List<IndexField> fields = GetIndexFields(objectType);
            string path = "Upload/" + Uri.EscapeDataString(collectionId) + "?type=" + Uri.EscapeDataString(objectType) +
                "&title=" + Uri.EscapeDataString(title) + "&file=" + Path.GetFileName(file);
            foreach (KeyValuePair<string, string> kvp in indexData)
            {
                string value = kvp.Value;
                // Dates are read with dateFormat and sent in the server's form.
                if (0 < value.Length && fields.Any(field => field.Id == kvp.Key && "date" == field.Type))
                {
                    // A value that does not match dateFormat throws FormatException before
                    // anything is sent, and empty values pass unchanged. With dateFormat
                    // dd.MM.yyyy, a value in that form goes out year first.
                    value = DateTime.ParseExact(value, dateFormat, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                }
                path += "&prop." + Uri.EscapeDataString(kvp.Key) + "=" + Uri.EscapeDataString(value);
            }
            Send(path, File.ReadAllBytes(file));
        }

        private IEnumerable<string[]> Lines(string path)
        {
            return Send(path, null).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(line => line.Split('\t'));
        }

        // GET without a body, else POST; a refusal or a failed connection throws, and is shown
        // first when the connection is interactive.
        private string Send(string path, byte[] body)
        {
            WebRequest request = WebRequest.Create(new Uri(m_Url, "dsweb/" + path));
            request.Method = null == body ? "GET" : "POST";
            request.Headers["DocuShare-Session"] = m_Session;
            Log(request.Method + " " + request.RequestUri);
            string message;
            try
            {
                if (null != body)
                {
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(body, 0, body.Length);
                    }
                }
                using (WebResponse response = request.GetResponse())
                {
                    string answer = new StreamReader(response.GetResponseStream()).ReadToEnd();
                    Log(answer);
                    return answer;
                }
            }
            catch (WebException e)
            {
                // An error status keeps the server's answer as the message, and a failure with no
                // response keeps the exception's own message. Exceptions other than WebException
                // pass through without being logged or shown.
                message = null == e.Response ? e.Message : "DocuShare refused: " + new StreamReader(e.Response.GetResponseStream()).ReadToEnd();
                Log(message);
            }
            if (m_Interactive)
            {
                MessageBox.Show(message, "DocuShare");
            }
            throw new Exception(message);
        }

        private void Log(string line)
        {
            if (null != m_LogFile)
            {
                File.AppendAllText(m_LogFile, DateTime.Now.ToString("s") + " " + line + Environment.NewLine);
            }
        }
    }
}
