// Replacement of the event web service for this project: answers the app's /xEvent/vws/ calls
// from one XML file per event code (<CODE>.xml). The file's <Server> element (visitors, messages,
// attendance, stored contacts) stays on the server; the rest is the document xAgenda/ sends.
using System.Globalization;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace uCongress.Server
{
    public class EventServer : IDisposable
    {
        class Evt
        {
            public string Name, Sync, Agenda, Color;
            public XElement Root;
            public Dictionary<string, XElement> Visitors = new();
            public List<XElement> Msgs = new();
            public Dictionary<string, string[]> Attends = new();
            // visitor code -> (contact id = partner's visitor code as a number -> notes)
            public Dictionary<string, SortedDictionary<int, string>> Contacts = new();
        }

        // The banner: a blank 1x1 transparent PNG.
        static readonly byte[] Banner = Convert.FromHexString(
            "89504e470d0a1a0a0000000d49484452000000010000000108060000001f15c4890000000d49444154789c6360606060000000050001a5f645400000000049454e44ae426082");
        readonly Dictionary<string, Evt> events = new();
        readonly HttpListener listener = new();

        public EventServer(string dataFolder, int port)
        {
            foreach (var file in Directory.GetFiles(dataFolder, "*.xml"))
                events[Path.GetFileNameWithoutExtension(file)] = Load(file);
            // localhost too: the listener matches the Host header, and the app's root URL says localhost.
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Prefixes.Add($"http://localhost:{port}/");
            listener.Start();
            new Thread(Loop) { IsBackground = true }.Start();
        }

        public void Dispose() => listener.Close();

        static Evt Load(string file)
        {
            var root = XDocument.Load(file).Root;
            var srv = root.Element("Server");
            srv.Remove();
            var e = new Evt
            {
                Root = root, Name = (string)srv.Attribute("event"), Sync = (string)root.Attribute("Sync"),
                Agenda = root.ToString(), Color = (string)root.Element("AppInfo")?.Attribute("btnColor") ?? "#000"
            };
            foreach (var v in srv.Elements("visitor")) e.Visitors[(string)v.Attribute("code")] = v;
            e.Msgs.AddRange(srv.Elements("msg"));
            foreach (var a in srv.Elements("attend")) e.Attends[(string)a.Attribute("v")] = ((string)a.Attribute("s")).Split(',');
            foreach (var c in srv.Elements("contact")) ContactsOf(e, (string)c.Attribute("v"))[(int)c.Attribute("p")] = c.Value;
            return e;
        }

        void Loop()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); } catch { return; }
                ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
            }
        }

        void Serve(HttpListenerContext ctx)
        {
            var res = ctx.Response;
            try
            {
                string path = ctx.Request.Url.AbsolutePath.TrimEnd('/').ToLowerInvariant();
                var q = ctx.Request.QueryString;
                (string type, string text) r = (null, null);
                byte[] data = null;
                if (path == "/xevent/vws/xauth/xbanner.asp")
                {
                    if (events.ContainsKey(q["l"] ?? "")) { data = Banner; r.type = "image/png"; }
                }
                else if (path.StartsWith("/xevent/vws/"))
                    r = Handle(path[12..], ctx.Request);
                if (data == null && r.text == null) { res.StatusCode = 404; r = Text("NOT FOUND"); }
                data ??= Encoding.UTF8.GetBytes(r.text);
                res.ContentType = r.text == null ? r.type : r.type + "; charset=utf-8";
                res.ContentLength64 = data.Length;
                res.OutputStream.Write(data);
            }
            catch { res.StatusCode = 500; }
            res.Close();
        }

        (string, string) Handle(string route, HttpListenerRequest req)
        {
            var q = req.QueryString;
            string v = q["v"], p = q["p"];
            events.TryGetValue(q["x"] ?? "", out var e);
            XElement vis = null;
            if (e != null && v != null) e.Visitors.TryGetValue(v, out vis);
            switch (route)
            {
                case "xauth":
                    if (e == null) return Text("NOAUTH");
                    return Text(string.IsNullOrEmpty(v) ? "OK" : vis == null ? "NOAUTH" : v);
                case "xagenda":
                    if (e == null) return Text("ERROR");
                    return q["u"] == e.Sync ? Text("SYNCED") : ("text/xml", e.Agenda);
                case "xagenda/actsession.asp":
                    if (e == null) return Text("ERROR");
                    return Text("ACTIVESESSIONS:" + string.Join(",", Running(e).Select(s => (string)s.Attribute("Id"))));
                case "xnotifications":
                    if (e == null) return Text("ERROR");
                    if (e.Msgs.Count == 0) return Text("NODATA");
                    return Xml(new XElement("msgs", e.Msgs.Select(m => new XElement("msg",
                        new XAttribute("id", (string)m.Attribute("id")), new XAttribute("dt", (string)m.Attribute("dt")),
                        new XElement("body", new XCData(m.Value))))));
                case "xmeet":
                    if (q["c"] == "Settings")
                        return vis == null ? ErrorPage() : Page(e, "Meet Me settings",
                            $"<p>{H(Name(vis))}, people who scan your code receive:</p><pre>{H(vis.Value)}</pre>");
                    if (vis == null) return Text("ERROR");
                    lock (e.Contacts) return Text(Meet(e, q["c"], v, p, req));
                case "xquestions":
                    if (q["c"] == "GetmySession")
                    {
                        if (vis == null) return Text("ERROR");
                        var mine = Attended(e, v).ToList();
                        return Text((string)Running(e).FirstOrDefault(mine.Contains)?.Attribute("Id") ?? "0");
                    }
                    var qs = Ses(e, q["s"]);
                    if (vis == null || qs == null) return ErrorPage();
                    return Page(e, "Questions", $"<p>Session: <b>{H(Title(qs))}</b> ({H(When(qs))})</p><p>Asking as {H(Name(vis))}.</p>");
                case "xcert":
                    if (vis == null) return ErrorPage();
                    return Page(e, "Certificate of attendance", $"<p>This certifies that <b>{H(Name(vis))}</b> attended {H(e.Name)}, taking part in:</p>"
                        + List(Attended(e, v).Select(Title)));
                case "xmytime":
                {
                    if (vis == null) return ErrorPage();
                    var ses = Attended(e, v).ToList();
                    var total = TimeSpan.FromTicks(ses.Sum(s => (At(s, "eh") - At(s, "sh")).Ticks));
                    return Page(e, "My time", $"<p>{H(Name(vis))} at {H(e.Name)}:</p>" + List(ses.Select(s => When(s) + ": " + Title(s)))
                        + $"<p>Total: <b>{(int)total.TotalHours}h {total.Minutes:00}m</b> in {ses.Count} sessions</p>");
                }
                case "xeval":
                {
                    var es = Ses(e, q["s"]);
                    if (vis == null || (q["s"] != null && es == null)) return ErrorPage();
                    string what = es == null ? "the event " + e.Name : "the session " + Title(es);
                    return Page(e, "Evaluation", $"<p>{H(Name(vis))}, please rate {H(what)}.</p>"
                        + "<p><a href=\"/xEvent/vws/xEval/Thanks.asp\">Send evaluation</a></p>");
                }
                case "xeval/thanks.asp":
                    return Page(null, "Thank you", "<p>Your evaluation has been received.</p>");
                case "xvote":
                    if (vis == null) return ErrorPage();
                    return Page(e, "Voting", $"<p>Live voting for <b>{H(e.Name)}</b>.</p><p>Voting as {H(Name(vis))}. No question is open right now.</p>");
            }
            return (null, null);
        }

        static string Meet(Evt e, string c, string v, string p, HttpListenerRequest req)
        {
            var mine = ContactsOf(e, v);
            int id;
            switch (c)
            {
                case "GetAllContacts":
                    if (mine.Count == 0) return "NODATA";
                    return new XElement("xContacts", mine.Select(k =>
                    {
                        var pv = e.Visitors[k.Key.ToString(CultureInfo.InvariantCulture)];
                        return new XElement("xContact", new XAttribute("Id", k.Key), new XElement("xName", Name(pv)),
                            new XElement("xData", pv.Value), new XElement("xNotes", k.Value));
                    })).ToString();
                case "GetContactData":
                    return p != null && e.Visitors.TryGetValue(p, out var pd) ? pd.Value : "NODATA";
                case "StoreContact":
                    if (p == null || !e.Visitors.ContainsKey(p) || !int.TryParse(p, out id)) return "ERROR";
                    mine[id] = Notes(req);
                    return "OK";
                case "UpdateContact":
                    if (!int.TryParse(p, out id) || !mine.ContainsKey(id)) return "ERROR";
                    mine[id] = Notes(req);
                    return "OK";
                case "DeleteContact":
                    return int.TryParse(p, out id) && mine.Remove(id) ? "OK" : "ERROR";
            }
            return "ERROR";
        }

        static SortedDictionary<int, string> ContactsOf(Evt e, string v)
        {
            if (!e.Contacts.TryGetValue(v, out var d)) e.Contacts[v] = d = new SortedDictionary<int, string>();
            return d;
        }

        // The "notes" field of a form-urlencoded POST body ("" when absent).
        static string Notes(HttpListenerRequest req)
        {
            string body = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
            foreach (var pair in body.Split('&'))
            {
                int i = pair.IndexOf('=');
                if (i > 0 && WebUtility.UrlDecode(pair[..i]) == "notes") return WebUtility.UrlDecode(pair[(i + 1)..]);
            }
            return "";
        }

        static IEnumerable<XElement> Running(Evt e)
        {
            var now = DateTime.Now;
            return e.Root.Descendants("xSes").Where(s => At(s, "sh") <= now && now < At(s, "eh"));
        }

        static IEnumerable<XElement> Attended(Evt e, string v) =>
            (e.Attends.TryGetValue(v, out var ids) ? ids : []).Select(id => Ses(e, id)).Where(s => s != null);

        static XElement Ses(Evt e, string id) =>
            id == null ? null : e?.Root.Descendants("xSes").FirstOrDefault(s => (string)s.Attribute("Id") == id);

        static DateTime At(XElement s, string a) => DateTime.Parse((string)s.Attribute(a), CultureInfo.InvariantCulture);
        static string Title(XElement s) => s.Element("sTl").Value;
        static string When(XElement s) => $"{s.Parent.Parent.Attribute("dt").Value}, {At(s, "sh"):HH:mm}-{At(s, "eh"):HH:mm}";
        static string Name(XElement vis) => (string)vis.Attribute("name");
        static string H(string s) => WebUtility.HtmlEncode(s);
        static string List(IEnumerable<string> items) =>
            items.Any() ? "<ul>" + string.Concat(items.Select(i => $"<li>{H(i)}</li>")) + "</ul>" : "<p>No sessions recorded.</p>";
        static (string, string) Text(string s) => ("text/plain", s);
        static (string, string) Xml(XElement x) => ("text/xml", x.ToString());
        static (string, string) ErrorPage() => Page(null, "Error", "<p>Unknown event, visitor or session.</p>");

        static (string, string) Page(Evt e, string title, string body) => ("text/html",
            "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><meta name=\"viewport\" content=\"width=device-width\">"
            + $"<title>{H(title)}</title></head><body style=\"font-family:sans-serif;margin:12px\">"
            + $"<h2 style=\"color:{e?.Color ?? "#333"}\">{H(title)}</h2>{body}</body></html>");
    }
}
