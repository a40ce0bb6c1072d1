/*
 * Copies the sample catalog from the test output folder into a fresh temporary folder, serves that
 * copy from a local server, and routes all default-proxy web requests to it. Tests read and edit
 * files under Folder to check or change what the server returns. Dispose stops the server before
 * deleting the copy.
 */
using System;
using System.IO;
using System.Net;
using ThemeServer;

namespace ThemeManager.Tests
{
    /// <summary>
    /// Starts the theme server stand-in on a temporary copy of its sample catalog and points
    /// rpc.example at it through the default proxy.
    /// </summary>
    public sealed class CatalogServer : IDisposable
    {
        public const string Url = "http://rpc.example/thememanager/";

        private readonly Server _server;

        public CatalogServer()
        {
            // A new GUID per instance keeps each server's files apart, so edits made by one test
            // never reach the next.
            Folder = Path.Combine(Path.GetTempPath(), "thememanager-catalog-" + Guid.NewGuid().ToString("N"));
            string sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "catalog");
            foreach (string file in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
            {
                // Cutting the sample path and its separator leaves the relative path, e.g.
                // ".../catalog/themes/Ocean.theme" becomes "themes/Ocean.theme".
                string copy = Path.Combine(Folder, file.Substring(sample.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }

            _server = new Server(Folder);
            // The port in use is read back from Port on the next line.
            _server.Start(0);
            // Requests for the catalog URL's host go through this proxy, so that host never has to
            // resolve.
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", _server.Port);
        }

        public string Folder { get; private set; }

        public byte[] CatalogFile(string relativePath)
        {
            return File.ReadAllBytes(Path.Combine(Folder, relativePath));
        }

        public void Dispose()
        {
            // Stopping first keeps the server from holding files that the delete must remove.
            _server.Stop();
            Directory.Delete(Folder, true);
        }
    }
}
