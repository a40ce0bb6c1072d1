// Stand-in for XML-RPC.NET (namespace CookComputing.XmlRpc), which no package registry serves here.
// It holds only what the project calls: XmlRpcUrlAttribute, XmlRpcMethodAttribute, IXmlRpcProxy and
// XmlRpcProxyGen.Create<T>(). The proxy sends each call as an XML-RPC methodCall by HTTP POST to the
// interface's XmlRpcUrl and turns the methodResponse into the method's return type.
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text;

namespace CookComputing.XmlRpc
{
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class)]
    public sealed class XmlRpcUrlAttribute : Attribute
    {
        public XmlRpcUrlAttribute(string uri)
        {
            Uri = uri;
        }

        public string Uri { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class XmlRpcMethodAttribute : Attribute
    {
        public XmlRpcMethodAttribute(string method)
        {
            Method = method;
        }

        public string Method { get; private set; }
    }

    /// <summary>
    /// Marks an interface whose calls XmlRpcProxyGen sends to an XML-RPC server.
    /// </summary>
    public interface IXmlRpcProxy
    {
    }

    public static class XmlRpcProxyGen
    {
        public static T Create<T>()
        {
            return (T)new XmlRpcClientProxy(typeof(T)).GetTransparentProxy();
        }
    }

    internal sealed class XmlRpcClientProxy : RealProxy
    {
        private readonly string _url;

        public XmlRpcClientProxy(Type type) : base(type)
        {
            _url = ((XmlRpcUrlAttribute)Attribute.GetCustomAttribute(type, typeof(XmlRpcUrlAttribute))).Uri;
        }

        public override IMessage Invoke(IMessage message)
        {
            var call = (IMethodCallMessage)message;
            var method = (MethodInfo)call.MethodBase;
            var attribute = (XmlRpcMethodAttribute)Attribute.GetCustomAttribute(method, typeof(XmlRpcMethodAttribute));
            string name = attribute != null ? attribute.Method : method.Name;

            try
            {
                byte[] body = Encoding.UTF8.GetBytes(XmlRpcSerializer.WriteCall(name, call.InArgs));
                // HttpWebRequest takes WebRequest.DefaultWebProxy, so a proxy setting applies.
                var request = (HttpWebRequest)WebRequest.Create(_url);
                request.Method = "POST";
                request.ContentType = "text/xml";
                request.ContentLength = body.Length;
                using (Stream stream = request.GetRequestStream())
                    stream.Write(body, 0, body.Length);

                string xml;
                using (WebResponse response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    xml = reader.ReadToEnd();

                object result = XmlRpcSerializer.ReadResponse(xml, method.ReturnType);
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
            catch (Exception ex)
            {
                return new ReturnMessage(ex, call);
            }
        }
    }
}
