// Stands in for the video site's web API that part 006 (PublishToYouTube) talks to: the category
// document, the sign-in form (an auth token, or BadAuthentication / CaptchaRequired), the account
// unlock page, the multipart upload that creates an entry, and the entry update. One fixed test
// account comes from the command line; there is no real authentication. It listens on 127.0.0.1
// only and checks what it receives, answering errors in the site's own formats.
//
//   mono VideoSite.exe -port N -user NAME -password PW [-captchaAfter K] [-maxUploads M]
//
// Besides the API: GET /feeds/api/users/default/uploads lists the entries received (what a test
// reads back), GET /log lists the requests seen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace VideoSite
{
    public class Entry
    {
        public string ID;
        public string User;
        public string Title;
        public string Description;
        public string Category;
        public string Keywords = "";
        public string DeveloperTag;
        public string Slug;
        public string MediaType;
        public long MediaBytes;
        public bool Private;
        public bool Incomplete;
        public int Updates;
    }

    public class Site
    {
        const string AtomXmlns = "http://www.w3.org/2005/Atom";
        const string MediaXmlns = "http://search.yahoo.com/mrss/";
        const string YtXmlns = "http://gdata.youtube.com/schemas/2007";
        const string AppXmlns = "http://www.w3.org/2007/app";
        const string CategoryScheme = "http://gdata.youtube.com/schemas/2007/categories.cat";
        const string DeveloperTagScheme = "http://gdata.youtube.com/schemas/2007/developertags.cat";

        readonly string myUser;
        readonly string myPassword;
        readonly int myCaptchaAfter;
        readonly int myMaxUploads;
        readonly string myBase;
        readonly HttpListener myListener = new HttpListener();
        readonly Dictionary<string, string> myTokens = new Dictionary<string, string>();
        readonly List<Entry> myEntries = new List<Entry>();
        readonly List<string> myLog = new List<string>();
        int myFailedLogins;
        bool myLocked;
        int myNextID = 1;

        public Site(int port, string user, string password, int captchaAfter, int maxUploads)
        {
            myMaxUploads = maxUploads;
            myUser = user;
            myPassword = password;
            myCaptchaAfter = captchaAfter;
            myBase = string.Format("http://127.0.0.1:{0}", port);
            myListener.Prefixes.Add(myBase + "/");
        }

        public static int Main(string[] args)
        {
            int port = 0, captchaAfter = 3, maxUploads = int.MaxValue;
            string user = null, password = null;
            for (int i = 0; i + 1 < args.Length; i += 2) {
                switch (args[i].ToLowerInvariant()) {
                case "-port": port = int.Parse(args[i + 1]); break;
                case "-user": user = args[i + 1]; break;
                case "-password": password = args[i + 1]; break;
                case "-captchaafter": captchaAfter = int.Parse(args[i + 1]); break;
                case "-maxuploads": maxUploads = int.Parse(args[i + 1]); break;
                }
            }
            if (0 >= port || null == user || null == password) {
                Console.Error.WriteLine("usage: VideoSite.exe -port N -user NAME -password PW [-captchaAfter K] [-maxUploads M]");
                return 2;
            }
            Site site = new Site(port, user, password, captchaAfter, maxUploads);
            site.myListener.Start();
            Console.WriteLine("listening on {0}/", site.myBase);
            Console.Out.Flush();
            site.Serve();
            return 0;
        }

        void Serve()
        {
            while (true) {
                HttpListenerContext context = myListener.GetContext();
                ThreadPool.QueueUserWorkItem(delegate { Handle(context); });
            }
        }

        void Handle(HttpListenerContext context)
        {
            HttpListenerRequest req = context.Request;
            HttpListenerResponse resp = context.Response;
            string path = req.Url.AbsolutePath;
            int status;
            string failure = "";
            try {
                lock (this)
                    status = Dispatch(req, resp, path);
            } catch (Exception e) {
                failure = " (" + e.Message + ")";
                status = Send(resp, 500, "text/plain", e.Message);
            }
            string line = string.Format("{0} {1} -> {2}{3}", req.HttpMethod, path, status, failure);
            lock (myLog)
                myLog.Add(line);
            Console.WriteLine(line);
            Console.Out.Flush();
        }

        int Dispatch(HttpListenerRequest req, HttpListenerResponse resp, string path)
        {
            if ("GET" == req.HttpMethod && "/schemas/2007/categories.cat" == path)
                return Send(resp, 200, "application/atomcat+xml", Categories());
            if ("POST" == req.HttpMethod && "/youtube/accounts/ClientLogin" == path)
                return SignIn(req, resp);
            if ("/accounts/DisplayUnlockCaptcha" == path)
                return Unlock(req, resp);
            if ("/feeds/api/users/default/uploads" == path || path.StartsWith("/feeds/api/users/default/uploads/")) {
                if ("POST" == req.HttpMethod)
                    return Upload(req, resp);
                if ("PUT" == req.HttpMethod)
                    return Update(req, resp, path);
                if ("GET" == req.HttpMethod)
                    return Send(resp, 200, "application/atom+xml; charset=UTF-8", Feed());
            }
            if ("GET" == req.HttpMethod && "/log" == path) {
                lock (myLog)
                    return Send(resp, 200, "text/plain", string.Join("\n", myLog.ToArray()) + "\n");
            }
            if ("GET" == req.HttpMethod && ("/" == path || "/t/terms" == path || "/watch" == path))
                return Send(resp, 200, "text/html", "<html><body><p>Video site stand-in: " + WebUtility.HtmlEncode(path) + "</p></body></html>");
            return Send(resp, 404, "text/plain", "not found");
        }

        //----------------------------------------------------------------------
        // The category document (only assignable, not deprecated categories may be used).

        static readonly string[,] theCategories = {
            { "Film", "Film & Animation" }, { "Autos", "Autos & Vehicles" }, { "Music", "Music" },
            { "Animals", "Pets & Animals" }, { "Sports", "Sports" }, { "Travel", "Travel & Events" },
            { "Games", "Gaming" }, { "People", "People & Blogs" }, { "Comedy", "Comedy" },
            { "Entertainment", "Entertainment" }, { "News", "News & Politics" }, { "Howto", "Howto & Style" },
            { "Education", "Education" }, { "Tech", "Science & Technology" }, { "Nonprofit", "Nonprofits & Activism" },
        };

        string Categories()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("<?xml version='1.0' encoding='UTF-8'?><app:categories xmlns:app='{0}' xmlns:atom='{1}' xmlns:yt='{2}' fixed='yes' scheme='{3}'>",
                AppXmlns, AtomXmlns, YtXmlns, CategoryScheme);
            for (int i = 0; i < theCategories.GetLength(0); i++)
                sb.AppendFormat("<atom:category term='{0}' label='{1}' xml:lang='en-US'><yt:assignable/></atom:category>",
                    theCategories[i, 0], WebUtility.HtmlEncode(theCategories[i, 1]));
            sb.Append("<atom:category term='Trailers' label='Trailers' xml:lang='en-US'><yt:assignable/><yt:deprecated/></atom:category>");
            sb.Append("<atom:category term='Shows' label='Shows' xml:lang='en-US'/>");
            sb.Append("</app:categories>");
            return sb.ToString();
        }

        static bool IsAssignable(string term)
        {
            for (int i = 0; i < theCategories.GetLength(0); i++)
                if (theCategories[i, 0] == term) return true;
            return false;
        }

        //----------------------------------------------------------------------
        // Sign-in: a form post answered with name=value lines.

        int SignIn(HttpListenerRequest req, HttpListenerResponse resp)
        {
            if (null == req.ContentType || !req.ContentType.StartsWith("application/x-www-form-urlencoded"))
                return Send(resp, 400, "text/plain", "Error=BadRequest\n");
            Dictionary<string, string> form = ParseForm(ReadAll(req.InputStream));
            string email, passwd, service;
            form.TryGetValue("Email", out email);
            form.TryGetValue("Passwd", out passwd);
            form.TryGetValue("service", out service);
            if (string.IsNullOrEmpty(email) || null == passwd || string.IsNullOrEmpty(service))
                return Send(resp, 403, "text/plain", "Error=BadAuthentication\n");
            if (myLocked)
                return Send(resp, 403, "text/plain", string.Format("Url={0}/accounts/DisplayUnlockCaptcha\nError=CaptchaRequired\nCaptchaToken={1}\nCaptchaUrl=Captcha?ctoken={1}\n",
                    myBase, Guid.NewGuid().ToString("N")));
            if (email != myUser || passwd != myPassword || "youtube" != service) {
                if (++myFailedLogins >= myCaptchaAfter)
                    myLocked = true;
                return Send(resp, 403, "text/plain", "Error=BadAuthentication\n");
            }
            myFailedLogins = 0;
            string token = Guid.NewGuid().ToString("N");
            myTokens[token] = email;
            return Send(resp, 200, "text/plain", string.Format("SID={0}\nLSID={0}\nAuth={1}\n", Guid.NewGuid().ToString("N"), token));
        }

        // The account unlock page: GET shows it, POST (the user's answer) unlocks the account.
        int Unlock(HttpListenerRequest req, HttpListenerResponse resp)
        {
            if ("POST" == req.HttpMethod) {
                ReadAll(req.InputStream);
                myLocked = false;
                myFailedLogins = 0;
                return Send(resp, 200, "text/html", "<html><body><p>Account unlocked.</p></body></html>");
            }
            return Send(resp, 200, "text/html", "<html><body><form method='post'><p>Type the characters you see.</p><input name='answer'/><input type='submit'/></form></body></html>");
        }

        //----------------------------------------------------------------------
        // Upload: multipart/related, the entry's atom part first, the media part second.

        int Upload(HttpListenerRequest req, HttpListenerResponse resp)
        {
            string user;
            int denied = Authorize(req, resp, out user);
            if (0 != denied)
                return denied;
            string contentType = req.ContentType ?? "";
            const string boundaryKey = "boundary=";
            int b = contentType.IndexOf(boundaryKey);
            if (!contentType.StartsWith("multipart/related") || 0 > b)
                return Error(resp, 400, "yt:validation", "invalid_format", "Content-Type");
            string boundary = contentType.Substring(b + boundaryKey.Length).Trim().Trim('"');
            string slug = req.Headers["Slug"];
            if (string.IsNullOrEmpty(slug))
                return Error(resp, 400, "yt:validation", "required", "Slug");

            byte[] body = ReadAll(req.InputStream);
            if (myEntries.Count >= myMaxUploads)
                return Error(resp, 403, "yt:quota", "too_many_entries", "uploads");
            List<KeyValuePair<Dictionary<string, string>, byte[]>> parts = ParseMultipart(body, boundary);
            if (2 != parts.Count)
                return Error(resp, 400, "yt:validation", "invalid_format", "multipart");
            string atomType, mediaType;
            parts[0].Key.TryGetValue("content-type", out atomType);
            parts[1].Key.TryGetValue("content-type", out mediaType);
            if (null == atomType || !atomType.StartsWith("application/atom+xml"))
                return Error(resp, 400, "yt:validation", "invalid_format", "entry part");
            if (null == mediaType || !mediaType.StartsWith("video/") || 0 == parts[1].Value.Length)
                return Error(resp, 400, "yt:validation", "invalid_format", "media part");

            Entry entry = new Entry();
            entry.User = user;
            entry.Slug = slug;
            entry.MediaType = mediaType;
            entry.MediaBytes = parts[1].Value.Length;
            entry.Incomplete = true;
            int bad = ApplyEntry(entry, parts[0].Value, resp);
            if (0 != bad)
                return bad;
            entry.ID = "v" + (myNextID++).ToString("D6");
            myEntries.Add(entry);
            resp.Headers["Location"] = myBase + "/feeds/api/users/default/uploads/" + entry.ID;
            return Send(resp, 201, "application/atom+xml; charset=UTF-8", EntryXml(entry, true));
        }

        // The update of an entry's details: the entry named by the path, or the user's latest upload.
        int Update(HttpListenerRequest req, HttpListenerResponse resp, string path)
        {
            string user;
            int denied = Authorize(req, resp, out user);
            if (0 != denied)
                return denied;
            if (null == req.ContentType || !req.ContentType.StartsWith("application/atom+xml"))
                return Error(resp, 400, "yt:validation", "invalid_format", "Content-Type");
            string id = path.Length > "/feeds/api/users/default/uploads/".Length ? path.Substring(path.LastIndexOf('/') + 1) : null;
            Entry entry = null;
            foreach (Entry e in myEntries)
                if (e.User == user && (null == id || e.ID == id))
                    entry = e;
            if (null == entry)
                return Error(resp, 404, "yt:service", "not_found", path);
            int bad = ApplyEntry(entry, ReadAll(req.InputStream), resp);
            if (0 != bad)
                return bad;
            entry.Updates++;
            return Send(resp, 200, "application/atom+xml; charset=UTF-8", EntryXml(entry, true));
        }

        int Authorize(HttpListenerRequest req, HttpListenerResponse resp, out string user)
        {
            user = null;
            string auth = req.Headers["Authorization"] ?? "";
            const string scheme = "GoogleLogin auth=";
            if (!auth.StartsWith(scheme) || !myTokens.TryGetValue(auth.Substring(scheme.Length), out user))
                return Error(resp, 401, "yt:authentication", "InvalidToken", "Authorization");
            if (string.IsNullOrEmpty(req.Headers["X-GData-Key"]))
                return Error(resp, 403, "yt:authentication", "NoDeveloperKey", "X-GData-Key");
            return 0;
        }

        // Reads the atom entry into the site's record; an invalid field answers the site's error document.
        int ApplyEntry(Entry entry, byte[] xml, HttpListenerResponse resp)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try {
                doc.Load(new MemoryStream(xml));
            } catch (XmlException) {
                return Error(resp, 400, "yt:validation", "invalid_format", "entry");
            }
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("atom", AtomXmlns);
            ns.AddNamespace("media", MediaXmlns);
            ns.AddNamespace("yt", YtXmlns);
            if (null == doc.SelectSingleNode("/atom:entry/media:group", ns))
                return Error(resp, 400, "yt:validation", "required", "media:group");
            string title = Text(doc, "/atom:entry/media:group/media:title", ns);
            string description = Text(doc, "/atom:entry/media:group/media:description", ns);
            if (string.IsNullOrEmpty(title))
                return Error(resp, 400, "yt:validation", "required", "media:group/media:title/text()");
            if (100 < title.Length)
                return Error(resp, 400, "yt:validation", "too_long", "media:group/media:title/text()");
            if (0 <= title.IndexOfAny(new char[] { '<', '>' }) || (null != description && 0 <= description.IndexOfAny(new char[] { '<', '>' })))
                return Error(resp, 400, "yt:validation", "invalid_character", "media:group");
            string category = null, tag = null;
            foreach (XmlElement cat in doc.SelectNodes("/atom:entry/media:group/media:category", ns)) {
                if (CategoryScheme == cat.GetAttribute("scheme"))
                    category = cat.InnerText;
                else if (DeveloperTagScheme == cat.GetAttribute("scheme"))
                    tag = cat.InnerText;
            }
            if (null != category && !IsAssignable(category))
                return Error(resp, 400, "yt:validation", "invalid_value", "media:group/media:category");
            XmlNode keywords = doc.SelectSingleNode("/atom:entry/media:group/media:keywords", ns);
            if (null != keywords && 500 < keywords.InnerText.Length)
                return Error(resp, 400, "yt:validation", "too_long", "media:group/media:keywords/text()");

            entry.Title = title;
            entry.Description = description;
            if (null != category)
                entry.Category = category;
            if (null != tag)
                entry.DeveloperTag = tag;
            if (null != keywords) {
                entry.Keywords = keywords.InnerText;
                entry.Private = null != doc.SelectSingleNode("/atom:entry/media:group/yt:private", ns);
            }
            bool incomplete = false;
            foreach (XmlNode n in doc.SelectNodes("/atom:entry/media:group/*", ns))
                if ("incomplete" == n.LocalName) incomplete = true;
            entry.Incomplete = incomplete;
            return 0;
        }

        static string Text(XmlDocument doc, string xpath, XmlNamespaceManager ns)
        {
            XmlNode node = doc.SelectSingleNode(xpath, ns);
            return null == node ? null : node.InnerText;
        }

        string EntryXml(Entry e, bool withDeclaration)
        {
            StringBuilder sb = new StringBuilder();
            if (withDeclaration)
                sb.Append("<?xml version='1.0' encoding='UTF-8'?>");
            sb.AppendFormat("<entry xmlns='{0}' xmlns:media='{1}' xmlns:yt='{2}'>", AtomXmlns, MediaXmlns, YtXmlns);
            sb.AppendFormat("<id>{0}/feeds/api/videos/{1}</id>", myBase, e.ID);
            sb.AppendFormat("<title>{0}</title>", WebUtility.HtmlEncode(e.Title));
            sb.AppendFormat("<link rel='alternate' type='text/html' href='{0}/watch?v={1}'/>", myBase, e.ID);
            sb.AppendFormat("<link rel='edit' type='application/atom+xml' href='{0}/feeds/api/users/default/uploads/{1}'/>", myBase, e.ID);
            sb.Append("<media:group>");
            sb.AppendFormat("<media:title type='plain'>{0}</media:title>", WebUtility.HtmlEncode(e.Title));
            sb.AppendFormat("<media:description type='plain'>{0}</media:description>", WebUtility.HtmlEncode(e.Description ?? ""));
            if (null != e.Category)
                sb.AppendFormat("<media:category scheme='{0}'>{1}</media:category>", CategoryScheme, e.Category);
            if (null != e.DeveloperTag)
                sb.AppendFormat("<media:category scheme='{0}'>{1}</media:category>", DeveloperTagScheme, WebUtility.HtmlEncode(e.DeveloperTag));
            sb.AppendFormat("<media:keywords>{0}</media:keywords>", WebUtility.HtmlEncode(e.Keywords));
            if (e.Private)
                sb.Append("<yt:private/>");
            if (e.Incomplete)
                sb.Append("<yt:incomplete/>");
            sb.AppendFormat("<yt:videoid>{0}</yt:videoid>", e.ID);
            sb.Append("</media:group>");
            sb.AppendFormat("<yt:upload slug='{0}' type='{1}' bytes='{2}' updates='{3}' user='{4}'/>",
                WebUtility.HtmlEncode(e.Slug), e.MediaType, e.MediaBytes, e.Updates, WebUtility.HtmlEncode(e.User));
            sb.Append("</entry>");
            return sb.ToString();
        }

        string Feed()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("<?xml version='1.0' encoding='UTF-8'?><feed xmlns='{0}'>", AtomXmlns);
            foreach (Entry e in myEntries)
                sb.Append(EntryXml(e, false));
            sb.Append("</feed>");
            return sb.ToString();
        }

        //----------------------------------------------------------------------
        // Helpers.

        int Error(HttpListenerResponse resp, int status, string domain, string code, string location)
        {
            string xml = string.Format("<?xml version='1.0' encoding='UTF-8'?><errors><error><domain>{0}</domain><code>{1}</code><location type='other'>{2}</location></error></errors>",
                domain, code, WebUtility.HtmlEncode(location));
            return Send(resp, status, "text/xml; charset=UTF-8", xml);
        }

        static int Send(HttpListenerResponse resp, int status, string contentType, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            resp.StatusCode = status;
            resp.ContentType = contentType;
            resp.ContentLength64 = bytes.Length;
            resp.OutputStream.Write(bytes, 0, bytes.Length);
            resp.OutputStream.Close();
            return status;
        }

        static byte[] ReadAll(Stream s)
        {
            MemoryStream m = new MemoryStream();
            s.CopyTo(m);
            return m.ToArray();
        }

        static Dictionary<string, string> ParseForm(byte[] body)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            foreach (string pair in Encoding.ASCII.GetString(body).Split('&')) {
                int eq = pair.IndexOf('=');
                if (0 < eq)
                    form[WebUtility.UrlDecode(pair.Substring(0, eq))] = WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
            return form;
        }

        // Splits a multipart body at its boundary lines (CRLF or LF line ends); each part's headers
        // (lower-case names) and content, up to the line end before the next boundary.
        static List<KeyValuePair<Dictionary<string, string>, byte[]>> ParseMultipart(byte[] body, string boundary)
        {
            List<KeyValuePair<Dictionary<string, string>, byte[]>> parts = new List<KeyValuePair<Dictionary<string, string>, byte[]>>();
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            int pos = IndexOf(body, delimiter, 0);
            while (0 <= pos) {
                int after = pos + delimiter.Length;
                if (after + 1 < body.Length && '-' == body[after] && '-' == body[after + 1])
                    break; // closing boundary
                int lineEnd = IndexOf(body, new byte[] { (byte)'\n' }, after);
                if (0 > lineEnd)
                    break;
                Dictionary<string, string> headers = new Dictionary<string, string>();
                int p = lineEnd + 1;
                while (true) {
                    int e = IndexOf(body, new byte[] { (byte)'\n' }, p);
                    if (0 > e)
                        return parts;
                    string line = Encoding.ASCII.GetString(body, p, e - p).TrimEnd('\r');
                    p = e + 1;
                    if (0 == line.Length)
                        break;
                    int colon = line.IndexOf(':');
                    if (0 < colon)
                        headers[line.Substring(0, colon).Trim().ToLowerInvariant()] = line.Substring(colon + 1).Trim();
                }
                int next = IndexOf(body, delimiter, p);
                if (0 > next)
                    break;
                int end = next;
                if (end > p && '\n' == body[end - 1]) end--;
                if (end > p && '\r' == body[end - 1]) end--;
                byte[] content = new byte[end - p];
                Array.Copy(body, p, content, 0, content.Length);
                parts.Add(new KeyValuePair<Dictionary<string, string>, byte[]>(headers, content));
                pos = next;
            }
            return parts;
        }

        static int IndexOf(byte[] hay, byte[] needle, int start)
        {
            for (int i = start; i <= hay.Length - needle.Length; i++) {
                int j = 0;
                while (j < needle.Length && hay[i + j] == needle[j]) j++;
                if (j == needle.Length)
                    return i;
            }
            return -1;
        }
    }
}
