// Stands in for the cloud service the program reaches through its proxy settings: the REST calls of
// ServiceHelper (CheckCredentials, JSON upload, DownloadLogger, getenigmaversion) and the SOAP 1.1
// operations GetUserID and UploadConfig of the WCF client (basicHttpBinding). Being the proxy, it gets
// absolute-URI requests for the service's host and answers by path.
// Usage: mono CloudService.exe <port> <users file: lines "user password guid"> <data folder>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Xml.Linq;

namespace CloudService
{
    static class Program
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/", Tempuri = "http://tempuri.org/";
        static readonly object Gate = new object();
        static List<string[]> users;
        static string dataFolder;

        public static void Main(string[] args)
        {
            if (args.Length < 3) { Console.Error.WriteLine("usage: CloudService.exe <port> <users file> <data folder>"); Environment.Exit(2); }
            users = File.ReadAllLines(args[1]).Select(l => l.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                .Where(f => f.Length == 3 && !f[0].StartsWith("#")).ToList();
            dataFolder = Directory.CreateDirectory(args[2]).FullName;
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("listening on 127.0.0.1:" + args[0]);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        // One HTTP/1.1 connection: requests in turn until the client closes it.
        static void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    string line;
                    while ((line = ReadLine(stream)) != null)
                    {
                        if (line == "") continue;
                        string[] start = line.Split(' ');
                        var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        string h;
                        while (!string.IsNullOrEmpty(h = ReadLine(stream)))
                        {
                            int colon = h.IndexOf(':');
                            headers[h.Substring(0, colon).Trim()] = h.Substring(colon + 1).Trim();
                        }
                        string value;
                        if (headers.TryGetValue("Expect", out value) && value.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                            Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
                        byte[] body = ReadBody(stream, headers);
                        var uri = new Uri(new Uri("http://" + (headers.TryGetValue("Host", out value) ? value : "localhost")), start[1]);
                        int status;
                        string type;
                        byte[] answer;
                        try
                        {
                            lock (Gate) status = Handle(start[0], uri, headers, body, out type, out answer);
                        }
                        catch (Exception e)
                        {
                            Console.Error.WriteLine(e);
                            status = 500; type = "text/plain"; answer = Encoding.UTF8.GetBytes(e.Message);
                        }
                        Console.WriteLine("{0} {1} -> {2}", start[0], uri.AbsolutePath, status);
                        bool close = headers.TryGetValue("Connection", out value) && value.Equals("close", StringComparison.OrdinalIgnoreCase);
                        // The reason phrase is the HttpStatusCode enum name, so 404 goes out as
                        // "NotFound" and 500 as "InternalServerError", not the standard "Not
                        // Found" and "Internal Server Error"; 200 and 401 ("OK", "Unauthorized")
                        // match the standard phrases.
                        Write(stream, string.Format("HTTP/1.1 {0} {1}\r\nContent-Type: {2}\r\nContent-Length: {3}\r\n{4}\r\n", status,
                            ((HttpStatusCode)status).ToString(), type, answer.Length, close ? "Connection: close\r\n" : ""));
                        stream.Write(answer, 0, answer.Length);
                        if (close) break;
                    }
                }
                catch (IOException) { }
            }
        }

        static int Handle(string method, Uri uri, Dictionary<string, string> headers, byte[] body, out string type, out byte[] answer)
        {
            string operation = uri.AbsolutePath.TrimEnd('/');
            operation = operation.Substring(operation.LastIndexOf('/') + 1).ToLowerInvariant();
            // Query values decoded as a web server reads them: '+' is a space, then the %XX escapes.
            Dictionary<string, string> query = uri.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p.Length > 1 ? Uri.UnescapeDataString(p[1].Replace('+', ' ')) : "", StringComparer.OrdinalIgnoreCase);
            var json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
            type = "application/json; charset=utf-8";
            answer = new byte[0];
            if (method == "POST" && headers.ContainsKey("SOAPAction"))
            {
                type = "text/xml; charset=utf-8";
                return Soap11(XDocument.Parse(Encoding.UTF8.GetString(body)), out answer);
            }
            if (method == "POST")
            {
                var logger = (Dictionary<string, object>)json.DeserializeObject(Encoding.UTF8.GetString(body));
                Guid user;
                if (!Guid.TryParse(Convert.ToString(logger["UserID"]), out user) || !IsUser(user) || logger["serial"] == null) return 401;
                string path = LoggerFile(user, Convert.ToInt64(logger["serial"]));
                var stored = File.Exists(path) ? (Dictionary<string, object>)json.DeserializeObject(File.ReadAllText(path)) : new Dictionary<string, object>();
                foreach (var member in logger)
                {
                    if (member.Key == "Epochs") stored[member.Key] = Merge(stored, logger, "Epochs", "StartDate");
                    else if (member.Key == "Deployments") stored[member.Key] = Merge(stored, logger, "Deployments", "timestamp");
                    else stored[member.Key] = member.Value;
                }
                File.WriteAllText(path, json.Serialize(stored));
                answer = Encoding.UTF8.GetBytes(json.Serialize("OK"));
                return 200;
            }
            if (operation == "checkcredentials")
            {
                string[] pair = Encoding.UTF8.GetString(Convert.FromBase64String(query["data"])).Split(new[] { '|' }, 2);
                answer = Encoding.UTF8.GetBytes(json.Serialize(UserId(pair[0], pair.Length > 1 ? pair[1] : "").ToString()));
                return 200;
            }
            if (operation == "getenigmaversion")
            {
                answer = Encoding.UTF8.GetBytes(json.Serialize(typeof(Program).Assembly.GetName().Version.ToString()));
                return 200;
            }
            if (operation == "downloadlogger")
            {
                Guid user;
                if (!Guid.TryParse(query["id"], out user) || !IsUser(user)) return 401;
                DateTime begin = ParseDate(query["begin"]), end = ParseDate(query["end"]);
                string value;
                if (query.TryGetValue("serial", out value))
                {
                    string path = LoggerFile(user, long.Parse(value));
                    if (!File.Exists(path)) return 404;
                    answer = Encoding.UTF8.GetBytes(json.Serialize(Period(json, path, begin, end)));
                    return 200;
                }
                answer = Encoding.UTF8.GetBytes(json.Serialize(Directory.GetFiles(Path.Combine(dataFolder, user.ToString()), "*.json")
                    .Select(p => Period(json, p, begin, end)).ToList()));
                return 200;
            }
            return 404;
        }

        // GetUserID and UploadConfig as basicHttpBinding (SOAP 1.1, wrapped, namespace tempuri.org) sends them.
        static int Soap11(XDocument envelope, out byte[] answer)
        {
            XElement call = envelope.Root.Element(Soap + "Body").Elements().First();
            XElement result;
            if (call.Name == Tempuri + "GetUserID")
            {
                Guid id = UserId((string)call.Element(Tempuri + "username"), (string)call.Element(Tempuri + "password"));
                result = new XElement(Tempuri + "GetUserIDResponse", new XElement(Tempuri + "GetUserIDResult", id), new XElement(Tempuri + "result", id == Guid.Empty ? -1 : 0));
            }
            else if (call.Name == Tempuri + "UploadConfig")
            {
                XElement config = call.Element(Tempuri + "config");
                XElement user = config.Elements().FirstOrDefault(e => e.Name.LocalName == "user_id");
                Guid id;
                bool accepted = user != null && Guid.TryParse(user.Value, out id) && IsUser(id);
                if (accepted)
                    config.Save(Path.Combine(Directory.CreateDirectory(Path.Combine(dataFolder, "config")).FullName, (int)call.Element(Tempuri + "serial") + ".xml"));
                result = new XElement(Tempuri + "UploadConfigResponse", new XElement(Tempuri + "UploadConfigResult", accepted));
            }
            else
            {
                result = new XElement(Soap + "Fault", new XElement("faultcode", "s:Client"), new XElement("faultstring", "Unknown operation " + call.Name.LocalName));
                answer = Encoding.UTF8.GetBytes(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap), new XElement(Soap + "Body", result)).ToString(SaveOptions.DisableFormatting));
                return 500;
            }
            answer = Encoding.UTF8.GetBytes(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap), new XElement(Soap + "Body", result)).ToString(SaveOptions.DisableFormatting));
            return 200;
        }

        static Guid UserId(string name, string password)
        {
            string[] user = users.FirstOrDefault(u => u[0] == name && u[1] == password);
            return user == null ? Guid.Empty : Guid.Parse(user[2]);
        }

        static bool IsUser(Guid id) { return id != Guid.Empty && users.Any(u => Guid.Parse(u[2]) == id); }

        static string LoggerFile(Guid user, long serial)
        {
            return Path.Combine(Directory.CreateDirectory(Path.Combine(dataFolder, user.ToString())).FullName, serial + ".json");
        }

        // Items stored before, replaced by posted ones with the same time.
        static object[] Merge(Dictionary<string, object> stored, Dictionary<string, object> posted, string list, string time)
        {
            var items = new List<object>(Items(stored, list));
            foreach (Dictionary<string, object> item in Items(posted, list))
            {
                items.RemoveAll(o => Equals(((Dictionary<string, object>)o)[time], item[time]));
                items.Add(item);
            }
            return items.ToArray();
        }

        static IEnumerable<object> Items(Dictionary<string, object> logger, string list)
        {
            object items;
            return logger.TryGetValue(list, out items) && items != null ? ((System.Collections.IEnumerable)items).Cast<object>() : new object[0];
        }

        // A stored logger with only the epochs and deployments of the period.
        static Dictionary<string, object> Period(JavaScriptSerializer json, string path, DateTime begin, DateTime end)
        {
            var logger = (Dictionary<string, object>)json.DeserializeObject(File.ReadAllText(path));
            Func<object, string, bool> within = (o, time) =>
            {
                var t = ((DateTime)((Dictionary<string, object>)o)[time]).ToUniversalTime();
                return t >= begin && t <= end;
            };
            logger["Epochs"] = Items(logger, "Epochs").Where(o => within(o, "StartDate")).ToArray();
            logger["Deployments"] = Items(logger, "Deployments").Where(o => within(o, "timestamp")).ToArray();
            return logger;
        }

        // Dates come as the client's local time, "dd|MM|yyyy-HH:mm:ss".
        static DateTime ParseDate(string text)
        {
            return DateTime.ParseExact(text, "dd|MM|yyyy-HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal).ToUniversalTime();
        }

        static byte[] ReadBody(NetworkStream stream, Dictionary<string, string> headers)
        {
            string value;
            var body = new MemoryStream();
            if (headers.TryGetValue("Transfer-Encoding", out value) && value.Equals("chunked", StringComparison.OrdinalIgnoreCase))
            {
                int size;
                while ((size = int.Parse(ReadLine(stream).Split(';')[0], NumberStyles.HexNumber)) > 0)
                {
                    Copy(stream, body, size);
                    ReadLine(stream);
                }
                while (!string.IsNullOrEmpty(ReadLine(stream))) { }
            }
            else if (headers.TryGetValue("Content-Length", out value))
                Copy(stream, body, int.Parse(value));
            return body.ToArray();
        }

        static void Copy(Stream from, Stream to, int count)
        {
            var buffer = new byte[8192];
            int read;
            while (count > 0 && (read = from.Read(buffer, 0, Math.Min(buffer.Length, count))) > 0)
            {
                to.Write(buffer, 0, read);
                count -= read;
            }
            if (count > 0) throw new IOException("connection closed in a body");
        }

        static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) != -1 && b != '\n') line.Append((char)b);
            if (b == -1 && line.Length == 0) return null;
            return line.ToString().TrimEnd('\r');
        }

        static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
