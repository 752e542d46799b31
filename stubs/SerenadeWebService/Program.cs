// Stand-in for the vendor's web service, which can't be had: a console program that answers the
// SOAP 1.1 document/literal calls of NorvoRa.RenlaVo's SerenadeWebService proxy on both of its paths
// (/SerenadeWebService/SerenadeWebService.asmx and /IdentificationService/IdentificationService.asmx)
// the fingerprint lookup route (/ofa/1/track) that NorvoRa.TrackID posts to, and the catalog's free songs. Bodies are read and written
// with NorvoRa.RenlaVo's own wire classes, in the proxy's own method contract; the work is done by Service.
//
//   SerenadeWebService.exe [prefix] [dataFolder]
//   prefix: the HttpListener prefix, http://+:80/ by default; dataFolder: where accounts and
//   uploads are kept, "data" beside the program by default. The catalog is catalog.txt beside it.
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Serialization;

namespace SerenadeWebServiceStandIn
{
    public class Program
    {
        const string Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        const string Ns = "http://norvora.com/";
        readonly HttpListener listener = new HttpListener();
        readonly Service service;

        public static void Main(string[] args)
        {
            string home = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            var program = new Program(args.Length > 0 ? args[0] : "http://+:80/",
                args.Length > 1 ? args[1] : Path.Combine(home, "data"), Path.Combine(home, "catalog.txt"));
            Console.WriteLine("Serving " + (args.Length > 0 ? args[0] : "http://+:80/"));
            Thread.Sleep(Timeout.Infinite);
        }

        public Program(string prefix, string dataFolder, string catalogFile)
        {
            service = new Service(dataFolder, catalogFile);
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public Service Service
        {
            get { return service; }
        }

        public void Stop()
        {
            listener.Close();
        }

        void Serve()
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
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        void Answer(HttpListenerContext context)
        {
            try
            {
                Stream body = context.Request.InputStream;
                if ((context.Request.Headers["Content-Encoding"] ?? "").ToLower().Contains("gzip"))
                    body = new GZipStream(body, CompressionMode.Decompress);
                string path = context.Request.Url.AbsolutePath.ToLower();
                if (path.EndsWith("/ofa/1/track"))
                    Reply(context, 200, "text/xml", service.LookUpFingerprint(HttpUtility.ParseQueryString(new StreamReader(body).ReadToEnd())["fpt"]));
                else if (path.EndsWith(".asmx"))
                    AnswerSoap(context, body);
                else
                {
                    byte[] freeSong = service.FreeSong(path);
                    if (freeSong != null)
                        Reply(context, 200, "audio/mpeg", freeSong);
                    else
                        Reply(context, 404, "text/plain", "Not found");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                try { Reply(context, 500, "text/plain", e.Message); } catch (Exception) { }
            }
        }

        void AnswerSoap(HttpListenerContext context, Stream body)
        {
            var doc = new XmlDocument();
            doc.Load(body);
            var nsm = new XmlNamespaceManager(doc.NameTable);
            nsm.AddNamespace("soap", Soap);
            var call = (XmlElement)doc.SelectSingleNode("/soap:Envelope/soap:Body/*", nsm);
            MethodInfo contract = typeof(NorvoRa.RenlaVo.SerenadeWebService).GetMethod(call.LocalName);
            Cookie cookie = context.Request.Cookies["session"];
            string session = cookie == null ? null : cookie.Value;
            string response;
            try
            {
                ParameterInfo[] parameters = contract.GetParameters();
                var args = new object[parameters.Length + 1];
                var caller = new Call { Session = session };
                args[0] = caller;
                for (int i = 0; i < parameters.Length; i++)
                {
                    XmlElement value = null;
                    foreach (XmlNode n in call.ChildNodes)
                        if (n is XmlElement && n.LocalName == parameters[i].Name)
                            value = (XmlElement)n;
                    args[i + 1] = value == null || value.GetAttribute("nil", XmlSchema) == "true" ? Default(parameters[i].ParameterType)
                        : new XmlSerializer(parameters[i].ParameterType, new XmlRootAttribute(parameters[i].Name) { Namespace = Ns }).Deserialize(new XmlNodeReader(value));
                }
                object result;
                try
                {
                    result = typeof(Service).GetMethod(call.LocalName).Invoke(service, args);
                }
                catch (TargetInvocationException e)
                {
                    throw e.InnerException;
                }
                if (caller.NewSession != null)
                    context.Response.Headers.Add("Set-Cookie", "session=" + caller.NewSession + "; path=/");
                var xml = new StringBuilder("<" + call.LocalName + "Response xmlns=\"" + Ns + "\">");
                if (contract.ReturnType != typeof(void) && result != null)
                {
                    var writer = new StringWriter();
                    using (var x = XmlWriter.Create(writer, new XmlWriterSettings { OmitXmlDeclaration = true }))
                        new XmlSerializer(contract.ReturnType, new XmlRootAttribute(call.LocalName + "Result") { Namespace = Ns }).Serialize(x, result);
                    xml.Append(writer);
                }
                xml.Append("</" + call.LocalName + "Response>");
                response = xml.ToString();
            }
            catch (Fault fault)
            {
                response = "<soap:Fault><faultcode xmlns:q0=\"" + Ns + "\">q0:" + fault.Code + "</faultcode><faultstring>"
                    + SecurityElementEscape(fault.Message) + "</faultstring></soap:Fault>";
                Reply(context, 500, "text/xml; charset=utf-8", Envelope(response));
                return;
            }
            Reply(context, 200, "text/xml; charset=utf-8", Envelope(response));
        }

        const string XmlSchema = "http://www.w3.org/2001/XMLSchema-instance";

        static object Default(Type type)
        {
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        static string SecurityElementEscape(string s)
        {
            return System.Security.SecurityElement.Escape(s);
        }

        static string Envelope(string body)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + Soap
                + "\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><soap:Body>"
                + body + "</soap:Body></soap:Envelope>";
        }

        static void Reply(HttpListenerContext context, int status, string type, string text)
        {
            Reply(context, status, type, Encoding.UTF8.GetBytes(text));
        }

        static void Reply(HttpListenerContext context, int status, string type, byte[] bytes)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = type;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.OutputStream.Close();
        }
    }

    // Who calls: the session of the request's cookie, and one that a Login starts
    public class Call
    {
        public string Session, NewSession;
    }

    // A SOAP fault with the code the client reads
    public class Fault : Exception
    {
        public readonly string Code;

        public Fault(string code, string message) : base(message)
        {
            Code = code;
        }
    }
}
