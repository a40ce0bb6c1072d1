// Stand-in for the theme server that Core.Models.IThemeManagerWorker names
// (http://rpc.example/thememanager/index.php), which can't be had here. A console program:
//   mono ThemeServer.exe PORT CATALOG_FOLDER
// It listens on 127.0.0.1:PORT and answers whatever host a request names, so a proxy setting
// (http_proxy under Mono) points rpc.example at it. It serves the XML-RPC methods, the catalog's
// files and uploads; see Catalog.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ThemeServer
{
    public sealed class Server
    {
        private readonly Catalog _catalog;
        private TcpListener _listener;

        public Server(string catalogFolder)
        {
            _catalog = new Catalog(catalogFolder);
        }

        /// <summary>
        /// The port listened on; Start(0) takes a free one.
        /// </summary>
        public int Port
        {
            get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: ThemeServer.exe PORT CATALOG_FOLDER");
                Environment.Exit(2);
            }

            var server = new Server(args[1]);
            server.Start(int.Parse(args[0]));
            Console.WriteLine("Theme server stand-in listening on 127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Stop();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = _listener.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(delegate { Handle(client); });
                }
            }
            catch (SocketException)
            {
                // Stop() ends the loop.
            }
        }

        private void Handle(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    string[] requestLine = ReadLine(stream).Split(' ');
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    for (string line = ReadLine(stream); line.Length > 0; line = ReadLine(stream))
                    {
                        int colon = line.IndexOf(':');
                        headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                    }

                    string host;
                    if (!headers.TryGetValue("Host", out host))
                        host = "127.0.0.1";
                    // Through a proxy the request names the whole URL; otherwise only the path.
                    var url = new Uri(new Uri("http://" + host + "/"), requestLine[1]);

                    string expect;
                    if (headers.TryGetValue("Expect", out expect) && expect.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                        Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));

                    string length;
                    byte[] body = new byte[headers.TryGetValue("Content-Length", out length) ? int.Parse(length) : 0];
                    for (int read = 0; read < body.Length;)
                        read += stream.Read(body, read, body.Length - read);

                    string contentType;
                    headers.TryGetValue("Content-Type", out contentType);

                    Catalog.Response response;
                    lock (_catalog)
                        response = _catalog.Answer(requestLine[0], url, contentType, body);
                    Reply(stream, response.Status, response.ContentType, response.Body);
                }
                catch (Exception ex)
                {
                    Reply(stream, 500, "text/plain", Encoding.UTF8.GetBytes(ex.Message));
                }
            }
        }

        private static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            for (int b = stream.ReadByte(); b != '\n'; b = stream.ReadByte())
            {
                if (b < 0)
                    throw new IOException("connection closed");
                if (b != '\r')
                    line.Append((char)b);
            }
            return line.ToString();
        }

        private static void Reply(Stream stream, int status, string contentType, byte[] body)
        {
            string head = "HTTP/1.1 " + status + " " + (status == 200 ? "OK" : status == 404 ? "Not Found" : "Error") + "\r\n" +
                          "Content-Type: " + contentType + "\r\n" +
                          "Content-Length: " + body.Length + "\r\n" +
                          "Connection: close\r\n\r\n";
            Write(stream, Encoding.ASCII.GetBytes(head));
            Write(stream, body);
        }

        private static void Write(Stream stream, byte[] bytes)
        {
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
