// Stand-in for the portal server, used because the real server can't be had here.
// Serves the client-code lookup (GET /portalurl) and the XML receiver (POST /receiver) from the files in data/.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;

namespace PortalServer;

public class Server : IDisposable
{
    /// <summary>One answer of the receiver; File set means a raw download instead of XML.</summary>
    class Reply
    {
        public string Code = "200", Data1 = "", Data2 = "", Message = "", SimpleData = "", Detail = "";
        public XmlNode Xml;
        public byte[] File;
        public string FileName;
    }

    record Client(string Code, string Name, Dictionary<string, string> Users);

    readonly string dataDir, receivedDir;
    readonly TextWriter log;
    readonly Dictionary<string, Client> clients = new(StringComparer.OrdinalIgnoreCase);
    readonly ConcurrentDictionary<string, string> tokens = new();            // token -> client code
    readonly Dictionary<string, (string Client, string Xml)> reportParts = new(); // guid -> owner, XML
    readonly List<string> requestLog = new();
    readonly object sync = new();
    HttpListener listener;

    public int Port { get; private set; }

    /// <summary>Snapshot: guid -> stored reportpart XML, for all clients.</summary>
    public IReadOnlyDictionary<string, string> ReportParts
    {
        get { lock (sync) return reportParts.ToDictionary(kv => kv.Key, kv => kv.Value.Xml); }
    }

    /// <summary>Snapshot of the log lines, one per request.</summary>
    public IReadOnlyList<string> RequestLog
    {
        get { lock (sync) return requestLog.ToArray(); }
    }

    public Server(string dataDir, string receivedDir, TextWriter log)
    {
        this.dataDir = dataDir;
        this.receivedDir = receivedDir;
        this.log = log ?? TextWriter.Null;
        var doc = LoadXml(Path.Combine(dataDir, "clients.xml"))
                  ?? throw new FileNotFoundException("clients.xml fehlt", Path.Combine(dataDir, "clients.xml"));
        foreach (XmlElement c in doc.DocumentElement.SelectNodes("client"))
        {
            var users = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (XmlElement u in c.SelectNodes("user"))
                users[u.GetAttribute("name")] = u.GetAttribute("sha1").Trim().ToLowerInvariant();
            clients[c.GetAttribute("code")] = new Client(c.GetAttribute("code"), c.GetAttribute("name"), users);
        }
    }

    /// <summary>Listens on http://127.0.0.1:{port}/ (port 0 = pick a free port).</summary>
    public void Start(int port)
    {
        if (port == 0)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        var l = new HttpListener();
        l.Prefixes.Add($"http://127.0.0.1:{port}/");
        l.Start();
        lock (sync) { listener = l; Port = port; }
        Task.Run(() => AcceptLoop(l));
    }

    public void Stop()
    {
        HttpListener l;
        lock (sync) { l = listener; listener = null; }
        if (l == null) return;
        try { l.Close(); } catch (ObjectDisposedException) { }
    }

    public void Dispose() => Stop();

    async Task AcceptLoop(HttpListener l)
    {
        while (l.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = await l.GetContextAsync(); }
            catch (Exception) { break; } // listener closed
            _ = Task.Run(() => Handle(ctx));
        }
    }

    void Handle(HttpListenerContext ctx)
    {
        try
        {
            string path = ctx.Request.Url.AbsolutePath.TrimEnd('/');
            if (ctx.Request.HttpMethod == "GET" && path == "/portalurl") Lookup(ctx);
            else if (ctx.Request.HttpMethod == "POST" && path == "/receiver") Receive(ctx);
            else
            {
                Log($"{ctx.Request.HttpMethod} {ctx.Request.Url.AbsolutePath} -> 404");
                Send(ctx, 404, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes("Nicht gefunden"));
            }
        }
        catch (Exception ex)
        {
            Log($"FEHLER {ex.GetType().Name}: {ex.Message}");
            try { ctx.Response.StatusCode = 500; ctx.Response.Close(); } catch { }
        }
    }

    // ---- GET /portalurl?code=C ----
    void Lookup(HttpListenerContext ctx)
    {
        string code = ctx.Request.QueryString["code"] ?? "";
        string url = clients.ContainsKey(code.Trim()) ? $"http://127.0.0.1:{Port}/receiver" : "";
        Log($"GET /portalurl {code} -> {(url == "" ? "(unbekannt)" : url)}");
        Send(ctx, 200, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(url));
    }

    // ---- POST /receiver ----
    void Receive(HttpListenerContext ctx)
    {
        string body;
        using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
            body = reader.ReadToEnd();
        string type = "?", client = "-";
        var r = Process(body, ref type, ref client);
        string detail = r.Detail == "" ? "" : " " + r.Detail;
        if (r.File != null)
        {
            Log($"{type} {client}{detail} -> {r.Code} ({r.File.Length} Bytes)");
            ctx.Response.AddHeader("Content-Disposition", $"attachment; filename=\"{r.FileName}\"");
            Send(ctx, 200, "application/octet-stream", r.File);
            return;
        }
        Log($"{type} {client}{detail} -> {r.Code}");
        Send(ctx, 200, "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(ToResponseXml(r)));
    }

    Reply Process(string body, ref string type, ref string client)
    {
        var doc = new XmlDocument { XmlResolver = null };
        try { doc.LoadXml(body); }
        catch (XmlException) { return Error("400", "Ungültige Anfrage."); }
        var root = doc.DocumentElement;
        if (!root.LocalName.Equals("request", StringComparison.OrdinalIgnoreCase))
            return Error("400", "Unbekannte Anfrage.");

        type = Text(root, "request_type") is { Length: > 0 } t ? t : "?";
        client = Text(root, "request_customer_name") is { Length: > 0 } cc ? cc : "-";
        if (!clients.TryGetValue(client, out var c)) return Error("404", "Unbekannter Kunde.");
        client = c.Code;

        if (type == "LOGIN") return Login(c, Child(root, "data"));

        if (!tokens.TryGetValue(Text(root, "token"), out var owner) || owner != c.Code)
            return Error("401", "Ungültiges oder abgelaufenes Token. Bitte melden Sie sich erneut an.");

        switch (type)
        {
            case "PING": return new Reply { Message = "pong" };
            case "GET_DCMAPS_MASTERDATA": return MasterData(c);
            case "SET_DCMAPS_REPORTPART": return ReportPart(c, root);
            case "GET_DCMAPS_FILELIST": return FileList(c, root);
            case "GET_DCMAPS_FILE": return FileDownload(c, root);
            default: return Error("400", "Unbekannte Anfrage.");
        }
    }

    Reply Login(Client c, XmlElement data)
    {
        string user = Text(data, "username"), password = Text(data, "password").ToLowerInvariant();
        if (user == "" || !c.Users.TryGetValue(user, out var sha1) || sha1 != password)
            return Error("401", "Benutzername oder Kennwort ist falsch.", user);
        string token = Guid.NewGuid().ToString("N");
        tokens[token] = c.Code;
        return new Reply { Data2 = token, Message = "Anmeldung erfolgreich", Detail = user };
    }

    Reply MasterData(Client c)
    {
        var md = LoadMasterData(c);
        int jobs = md.DocumentElement.SelectNodes("joblist/job").Count;
        return new Reply { Xml = md.DocumentElement, Detail = $"{jobs} Aufträge" };
    }

    Reply ReportPart(Client c, XmlElement root)
    {
        var part = Child(Child(root, "request_xml"), "reportpart");
        if (part != null) // (a) upload
        {
            string guid = Text(part, "guid");
            if (!IsSafeName(guid)) return Error("400", "Ungültige Anfrage.", "upload");
            if (FindJob(LoadMasterData(c), Text(part, "jobid")) == null)
                return Error("404", "Der Auftrag wurde nicht gefunden.", $"upload {guid}");
            string xml = part.OuterXml;
            lock (sync)
            {
                reportParts[guid] = (c.Code, xml);
                Directory.CreateDirectory(Path.Combine(receivedDir, c.Code));
                File.WriteAllText(ReceivedFile(c, guid), xml, new UTF8Encoding(false));
            }
            return new Reply { Data1 = guid, Message = "Prüfteil gespeichert", Detail = $"upload {guid}" };
        }

        var data = Child(root, "data");
        if (data == null) return Error("400", "Ungültige Anfrage.");
        string delGuid = Text(data, "guid"); // (b) delete
        if (!IsSafeName(delGuid)) return Error("400", "Ungültige Anfrage.", "delete");
        bool found = false;
        lock (sync)
        {
            if (reportParts.TryGetValue(delGuid, out var entry) && entry.Client == c.Code)
                found = reportParts.Remove(delGuid);
            if (File.Exists(ReceivedFile(c, delGuid)))
            {
                File.Delete(ReceivedFile(c, delGuid));
                found = true;
            }
        }
        return new Reply
        {
            Data1 = delGuid, Detail = $"delete {delGuid}",
            Message = found ? "Prüfteil gelöscht" : "Prüfteil war nicht vorhanden"
        };
    }

    Reply FileList(Client c, XmlElement root)
    {
        var files = InstructionFiles(c, root, out var error);
        string detail = $"job {Text(root, "scopedata1")} ci {Text(root, "scopedata2")}";
        if (error != null) { error.Detail = detail; return error; }
        var doc = new XmlDocument();
        var data = doc.AppendChild(doc.CreateElement("data"));
        var list = data.AppendChild(doc.CreateElement("filelist"));
        foreach (var f in files)
        {
            var file = list.AppendChild(doc.CreateElement("file"));
            file.AppendChild(doc.CreateElement("guid")).InnerText = f.GetAttribute("guid");
            file.AppendChild(doc.CreateElement("name")).InnerText = f.GetAttribute("name");
        }
        return new Reply
        {
            Xml = data,
            Detail = $"{detail}: {files.Count} Dateien"
        };
    }

    Reply FileDownload(Client c, XmlElement root)
    {
        var files = InstructionFiles(c, root, out var error);
        string guid = Text(root, "guid");
        if (error != null) { error.Detail = guid; return error; }
        var f = files.FirstOrDefault(x => x.GetAttribute("guid").Equals(guid, StringComparison.OrdinalIgnoreCase));
        string filesDir = Path.GetFullPath(Path.Combine(dataDir, c.Code, "files"));
        string path = f == null ? null : Path.GetFullPath(Path.Combine(filesDir, f.GetAttribute("path")));
        if (path == null || !path.StartsWith(filesDir + Path.DirectorySeparatorChar) || !File.Exists(path))
            return Error("404", "Die Datei wurde nicht gefunden.", guid);
        return new Reply { File = File.ReadAllBytes(path), FileName = f.GetAttribute("name"), Detail = guid };
    }

    /// <summary>Checks scope, job (scopedata1) and check instruction (scopedata2); returns the instruction's files.</summary>
    List<XmlElement> InstructionFiles(Client c, XmlElement root, out Reply error)
    {
        error = null;
        if (!Text(root, "scope").Equals("checkinstructions", StringComparison.OrdinalIgnoreCase))
        {
            error = Error("400", "Unbekannte Anfrage.");
            return null;
        }
        var job = FindJob(LoadMasterData(c), Text(root, "scopedata1"));
        if (job == null)
        {
            error = Error("404", "Der Auftrag wurde nicht gefunden.");
            return null;
        }
        string ci = Text(root, "scopedata2");
        bool hasInstruction = job.SelectNodes("checkinstructions/checkinstruction").Cast<XmlElement>()
            .Any(x => ci != "" && Text(x, "guid").Equals(ci, StringComparison.OrdinalIgnoreCase));
        if (!hasInstruction)
        {
            error = Error("404", "Die Prüfanweisung wurde nicht gefunden.");
            return null;
        }
        var index = LoadXml(Path.Combine(dataDir, c.Code, "files", "index.xml"));
        if (index == null) return new List<XmlElement>();
        return index.DocumentElement.SelectNodes("file").Cast<XmlElement>()
            .Where(x => x.GetAttribute("instruction").Equals(ci, StringComparison.OrdinalIgnoreCase)).ToList();
    }

    // ---- helpers ----

    XmlDocument LoadMasterData(Client c)
    {
        var md = LoadXml(Path.Combine(dataDir, c.Code, "masterdata.xml"));
        if (md != null) return md;
        md = new XmlDocument();
        md.LoadXml("<masterdata><joblist/></masterdata>");
        return md;
    }

    static XmlElement FindJob(XmlDocument masterData, string jobId) =>
        masterData.DocumentElement.SelectNodes("joblist/job").Cast<XmlElement>().FirstOrDefault(j =>
            jobId != "" && (Text(j, "jobid") == jobId ||
                            int.TryParse(jobId, out int a) && int.TryParse(Text(j, "jobid"), out int b) && a == b));

    /// <summary>Loads an XML file without comments and insignificant whitespace; null if it doesn't exist.</summary>
    static XmlDocument LoadXml(string path)
    {
        if (!File.Exists(path)) return null;
        var doc = new XmlDocument { XmlResolver = null };
        using var reader = XmlReader.Create(path, new XmlReaderSettings { IgnoreComments = true, IgnoreWhitespace = true });
        doc.Load(reader);
        return doc;
    }

    /// <summary>First child element with that name (any namespace, any case), or null.</summary>
    static XmlElement Child(XmlNode parent, string name) =>
        parent?.ChildNodes.OfType<XmlElement>()
            .FirstOrDefault(e => e.LocalName.Equals(name, StringComparison.OrdinalIgnoreCase));

    static string Text(XmlNode parent, string name) => Child(parent, name)?.InnerText.Trim() ?? "";

    static bool IsSafeName(string s) =>
        s.Length is > 0 and <= 100 && s.All(ch => char.IsAsciiLetterOrDigit(ch) || ch == '-' || ch == '_');

    string ReceivedFile(Client c, string guid) => Path.Combine(receivedDir, c.Code, guid + ".xml");

    static Reply Error(string code, string message, string detail = "") =>
        new() { Code = code, Message = message, Detail = detail };

    /// <summary>
    /// The response document. The app HTML-decodes the whole body once before parsing it, so every
    /// '&amp;' of the finished XML is sent as "&amp;amp;".
    /// </summary>
    static string ToResponseXml(Reply r)
    {
        var sb = new StringBuilder();
        using (var w = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
        {
            w.WriteStartElement("response");
            w.WriteElementString("response_code", r.Code);
            w.WriteElementString("response_data1", r.Data1);
            w.WriteElementString("response_data2", r.Data2);
            w.WriteElementString("response_date", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            w.WriteElementString("response_message", r.Message);
            w.WriteElementString("response_simpledata", r.SimpleData);
            w.WriteStartElement("response_xml");
            r.Xml?.WriteTo(w);
            w.WriteFullEndElement();
            w.WriteEndElement();
        }
        return "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + sb.ToString().Replace("&", "&amp;");
    }

    static void Send(HttpListenerContext ctx, int status, string contentType, byte[] body)
    {
        ctx.Response.StatusCode = status;
        ctx.Response.ContentType = contentType;
        ctx.Response.ContentLength64 = body.Length;
        ctx.Response.OutputStream.Write(body, 0, body.Length);
        ctx.Response.Close();
    }

    void Log(string line)
    {
        line = $"{DateTime.Now:HH:mm:ss} {line}";
        lock (sync)
        {
            requestLog.Add(line);
            log.WriteLine(line);
            log.Flush();
        }
    }
}
