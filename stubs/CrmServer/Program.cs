// Stand-in for the CRM 4.0 server (and the address-checker web service): answers the SOAP calls of the
// library's proxies on 127.0.0.1. Usage: CrmServer.exe <port> [<QAC.ini for the address-checker endpoint>]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security;
using System.Text;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Serialization;
using beltavia.garmebex.AC;
using beltavia.MsCrm.MsCrmInterop.CrmMetadataWeb;
using beltavia.MsCrm.MsCrmInterop.CrmSdkWeb;

namespace CrmServer
{
    internal static class Program
    {
        private const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly Dictionary<string, XmlSerializer> Serializers = new Dictionary<string, XmlSerializer>();

        private static void Main(string[] args)
        {
            var data = new XmlDocument();
            data.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CrmData.xml"));
            var metadata = new MetadataHandler(data);
            var services = new Dictionary<string, KeyValuePair<Type, object>>(StringComparer.OrdinalIgnoreCase)
            {
                { "/mscrmservices/2007/crmservice.asmx", new KeyValuePair<Type, object>(typeof(CrmService), new CrmHandler(data, metadata)) },
                { "/mscrmservices/2007/metadataservice.asmx", new KeyValuePair<Type, object>(typeof(MetadataService), metadata) }
            };
            if (args.Length > 1)
                services.Add("/addresschecker.asmx", new KeyValuePair<Type, object>(typeof(WebAddressChecker), new AddressCheckerHandler(args[1])));
            var listener = new HttpListener();
            // Only loopback connections on the given port are accepted, and requests are served
            // one at a time on this thread.
            listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[0]) + "/");
            listener.Start();
            Console.WriteLine("listening");
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                KeyValuePair<Type, object> service;
                string reply;
                if (!services.TryGetValue(ctx.Request.Url.AbsolutePath, out service))
                {
                    ctx.Response.StatusCode = 404;
                    ctx.Response.Close();
                    continue;
                }
                using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                    reply = Dispatch(service.Key, service.Value, reader.ReadToEnd(), ctx.Response);
                byte[] bytes = Encoding.UTF8.GetBytes(reply);
                ctx.Response.ContentType = "text/xml; charset=utf-8";
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        private static string Dispatch(Type proxy, object handler, string body, HttpListenerResponse response)
        {
            string reply;
            try
            {
                reply = Call(proxy, handler, body);
            }
            catch (Exception ex)
            {
                response.StatusCode = 500;
                // The fault detail carries only a description, without the error code and type
                // that CRM puts in its error detail.
                string message = SecurityElement.Escape((ex is TargetInvocationException ? ex.InnerException : ex).Message);
                reply = string.Format("<soap:Fault><faultcode>soap:Server</faultcode><faultstring>{0}</faultstring>" +
                                      "<detail><error><description>{0}</description></error></detail></soap:Fault>", message);
            }
            return "<soap:Envelope xmlns:soap=\"" + SoapNs + "\"><soap:Body>" + reply + "</soap:Body></soap:Envelope>";
        }

        // Reads the call the way the client proxy wrote it (its method's parameters), runs the handler's
        // method of the same name and answers as the proxy expects.
        private static string Call(Type proxy, object handler, string body)
        {
            XmlReader reader = XmlReader.Create(new StringReader(body));
            // SOAP headers, including the CRM authentication token and any CallerId, are skipped,
            // so the organization and impersonation they name have no effect here, unlike CRM.
            reader.ReadToFollowing("Body", SoapNs);
            reader.Read();
            reader.MoveToContent();
            MethodInfo method = proxy.GetMethods().First(m => m.Name == reader.LocalName && m.IsDefined(typeof(SoapDocumentMethodAttribute)));
            string ns = method.GetCustomAttribute<SoapDocumentMethodAttribute>().RequestNamespace;
            ParameterInfo[] pars = method.GetParameters();
            var args = new object[pars.Length];
            if (!reader.IsEmptyElement)
            {
                reader.Read();
                while (reader.MoveToContent() == XmlNodeType.Element)
                {
                    int i = Array.FindIndex(pars, p => p.Name == reader.LocalName);
                    args[i] = Serializer(pars[i].ParameterType, pars[i].Name, ns).Deserialize(reader);
                }
            }
            MethodInfo target = handler.GetType().GetMethod(method.Name, pars.Select(p => p.ParameterType).ToArray())
                                ?? throw new NotSupportedException(method.Name);
            object result = target.Invoke(handler, args);
            var text = new StringWriter();
            text.Write("<{0}Response xmlns=\"{1}\">", method.Name, ns);
            if (method.ReturnType != typeof(void))
            {
                var element = method.ReturnParameter.GetCustomAttribute<XmlElementAttribute>();
                using (XmlWriter xml = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
                    Serializer(method.ReturnType, element != null ? element.ElementName : method.Name + "Result", ns).Serialize(xml, result);
            }
            text.Write("</{0}Response>", method.Name);
            return text.ToString();
        }

        private static XmlSerializer Serializer(Type type, string name, string ns)
        {
            string key = type.FullName + "|" + name + "|" + ns;
            XmlSerializer serializer;
            if (!Serializers.TryGetValue(key, out serializer))
                Serializers[key] = serializer = new XmlSerializer(type, new XmlRootAttribute(name) { Namespace = ns });
            return serializer;
        }
    }
}
