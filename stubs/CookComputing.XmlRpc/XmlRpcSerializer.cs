// Part of the XML-RPC.NET stand-in (see XmlRpcProxyGen.cs): reads and writes XML-RPC values,
// calls and responses. The theme server stand-in in stubs/ThemeServer uses it too.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace CookComputing.XmlRpc
{
    [Serializable]
    public class XmlRpcFaultException : Exception
    {
        public XmlRpcFaultException(int faultCode, string faultString)
            : base(faultString)
        {
            FaultCode = faultCode;
            FaultString = faultString;
        }

        public int FaultCode { get; private set; }
        public string FaultString { get; private set; }
    }

    public static class XmlRpcSerializer
    {
        private const string DateFormat = "yyyyMMdd'T'HH':'mm':'ss";

        private sealed class Fault
        {
            public int faultCode = 0;
            public string faultString = string.Empty;
        }

        public static string WriteCall(string method, object[] args)
        {
            return new XElement("methodCall",
                new XElement("methodName", method),
                new XElement("params", args.Select(arg => new XElement("param", WriteValue(arg))))).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Returns the method name and the value element of each parameter.
        /// </summary>
        public static XElement[] ReadCall(string xml, out string method)
        {
            XElement call = XElement.Parse(xml, LoadOptions.PreserveWhitespace);
            method = call.Element("methodName").Value.Trim();
            XElement parameters = call.Element("params");
            if (parameters == null)
                return new XElement[0];
            return parameters.Elements("param").Select(param => param.Element("value")).ToArray();
        }

        public static string WriteResponse(object result)
        {
            return new XElement("methodResponse",
                new XElement("params", new XElement("param", WriteValue(result)))).ToString(SaveOptions.DisableFormatting);
        }

        public static string WriteFault(int faultCode, string faultString)
        {
            return new XElement("methodResponse",
                new XElement("fault", WriteValue(new Fault { faultCode = faultCode, faultString = faultString }))).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Reads the returned value as the given type; a fault response throws XmlRpcFaultException.
        /// </summary>
        public static object ReadResponse(string xml, Type type)
        {
            XElement response = XElement.Parse(xml, LoadOptions.PreserveWhitespace);
            XElement fault = response.Element("fault");
            if (fault != null)
            {
                var content = (Fault)ReadValue(fault.Element("value"), typeof(Fault));
                throw new XmlRpcFaultException(content.faultCode, content.faultString);
            }
            return ReadValue(response.Element("params").Element("param").Element("value"), type);
        }

        public static XElement WriteValue(object value)
        {
            if (value == null)
                throw new ArgumentNullException("value", "XML-RPC has no null value");

            XElement content;
            if (value is int)
                content = new XElement("i4", ((int)value).ToString(CultureInfo.InvariantCulture));
            else if (value is bool)
                content = new XElement("boolean", (bool)value ? "1" : "0");
            else if (value is double)
                content = new XElement("double", ((double)value).ToString("R", CultureInfo.InvariantCulture));
            else if (value is string)
                content = new XElement("string", value);
            else if (value is byte[])
                content = new XElement("base64", Convert.ToBase64String((byte[])value));
            else if (value is DateTime)
                content = new XElement("dateTime.iso8601", ((DateTime)value).ToString(DateFormat, CultureInfo.InvariantCulture));
            else if (value is Array)
                content = new XElement("array", new XElement("data", ((Array)value).Cast<object>().Select(WriteValue)));
            else
                // A struct holds the public fields and properties; members that are null are left out.
                content = new XElement("struct", Members(value.GetType())
                    .Select(member => new { member.Key, Value = member.Value.Get(value) })
                    .Where(member => member.Value != null)
                    .Select(member => new XElement("member", new XElement("name", member.Key), WriteValue(member.Value))));

            return new XElement("value", content);
        }

        /// <summary>
        /// This stub never checks which type element holds the text; it parses the text as the type
        /// asked for, so &lt;string&gt;5&lt;/string&gt; read as int gives 5, and a boolean is true
        /// only for "1". XML-RPC.NET instead throws XmlRpcTypeMismatchException when the value's
        /// type element does not match the expected type.
        /// </summary>
        public static object ReadValue(XElement value, Type type)
        {
            XElement content = value.Elements().FirstOrDefault();
            // A value with no type element is a string.
            string text = content == null ? value.Value : content.Value;

            if (type == typeof(string))
                return text;
            if (type == typeof(int))
                return int.Parse(text.Trim(), CultureInfo.InvariantCulture);
            if (type == typeof(bool))
                return text.Trim() == "1";
            if (type == typeof(double))
                return double.Parse(text.Trim(), CultureInfo.InvariantCulture);
            if (type == typeof(byte[]))
                return Convert.FromBase64String(text.Trim());
            if (type == typeof(DateTime))
                return DateTime.ParseExact(text.Trim(), DateFormat, CultureInfo.InvariantCulture);

            if (type.IsArray)
            {
                XElement[] items = content.Element("data").Elements("value").ToArray();
                Array array = Array.CreateInstance(type.GetElementType(), items.Length);
                for (int i = 0; i < items.Length; i++)
                    array.SetValue(ReadValue(items[i], type.GetElementType()), i);
                return array;
            }

            if (content == null || content.Name != "struct")
                throw new FormatException("XML-RPC value is not a struct of " + type.Name);

            object result = Activator.CreateInstance(type, true);
            Dictionary<string, MemberAccess> members = Members(type);
            foreach (XElement member in content.Elements("member"))
            {
                MemberAccess access;
                // A struct member with no matching public field or property is skipped. A field or
                // property that no member names keeps the value the constructor gave it.
                // XML-RPC.NET by default throws instead when a non-optional member is missing.
                if (members.TryGetValue(member.Element("name").Value, out access))
                    access.Set(result, ReadValue(member.Element("value"), access.Type));
            }
            return result;
        }

        private sealed class MemberAccess
        {
            public Type Type;
            public Func<object, object> Get;
            public Action<object, object> Set;
        }

        private static Dictionary<string, MemberAccess> Members(Type type)
        {
            var members = new Dictionary<string, MemberAccess>();
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
                members[field.Name] = new MemberAccess { Type = field.FieldType, Get = field.GetValue, Set = field.SetValue };
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                if (property.CanRead && property.GetIndexParameters().Length == 0)
                    members[property.Name] = new MemberAccess { Type = property.PropertyType, Get = property.GetValue, Set = property.SetValue };
            return members;
        }
    }
}
