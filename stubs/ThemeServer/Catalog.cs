// Part of the theme server stand-in (see Server.cs): what it answers from its catalog folder.
// The folder holds catalog.xml (the version, the installer, and the category and theme records,
// their files named relative to the folder) and those files: categories/..., themes/... and the
// installer. catalog.xml is read anew for each request, so changes to the folder show at once.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Xml.Linq;
using System.Xml.Serialization;
using CookComputing.XmlRpc;
using Core.BusinessObjects.XmlRpc;
using Core.Models;

namespace ThemeServer
{
    [XmlRoot("Catalog")]
    public sealed class CatalogData
    {
        public double Version;
        public string Installer;
        public List<Category> Categories = new List<Category>();
        public List<Theme> Themes = new List<Theme>();
    }

    public sealed class Catalog : IThemeManagerWorker
    {
        public sealed class Response
        {
            public int Status;
            public string ContentType;
            public byte[] Body;
        }

        private const string Root = "/thememanager/";
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(CatalogData));

        private readonly string _folder;
        private CatalogData _data;
        private string _baseUrl;

        public Catalog(string folder)
        {
            _folder = Path.GetFullPath(folder);
        }

        private string DataFile
        {
            get { return Path.Combine(_folder, "catalog.xml"); }
        }

        /// <summary>
        /// POST /thememanager/index.php is an XML-RPC call, any other POST an upload, a GET a file.
        /// </summary>
        public Response Answer(string method, Uri url, string contentType, byte[] body)
        {
            // The URLs handed out name the host that the request named.
            _baseUrl = "http://" + url.Authority + Root;
            using (Stream stream = File.OpenRead(DataFile))
                _data = (CatalogData)Serializer.Deserialize(stream);

            string path = url.AbsolutePath.StartsWith(Root) ? Uri.UnescapeDataString(url.AbsolutePath.Substring(Root.Length)) : null;
            if (method == "POST" && path == "index.php")
                return Text(200, "text/xml", Call(Encoding.UTF8.GetString(body)));
            if (method == "POST" && path != null)
                return Text(200, "text/plain", Upload(HttpUtility.ParseQueryString(url.Query), contentType, body));
            if (method == "GET" && path != null && File.Exists(Path.Combine(_folder, path)))
                return new Response { Status = 200, ContentType = "application/octet-stream", Body = File.ReadAllBytes(Path.Combine(_folder, path)) };
            return Text(404, "text/plain", "not found");
        }

        private static Response Text(int status, string contentType, string text)
        {
            return new Response { Status = status, ContentType = contentType, Body = Encoding.UTF8.GetBytes(text) };
        }

        private void Save()
        {
            using (Stream stream = File.Create(DataFile))
                Serializer.Serialize(stream, _data);
        }

        #region XML-RPC

        /// <summary>
        /// Runs the IThemeManagerWorker method that the call names; errors answer as faults.
        /// </summary>
        private string Call(string xml)
        {
            try
            {
                string name;
                XElement[] values = XmlRpcSerializer.ReadCall(xml, out name);
                MethodInfo method = typeof(IThemeManagerWorker).GetMethods().FirstOrDefault(m =>
                    ((XmlRpcMethodAttribute)Attribute.GetCustomAttribute(m, typeof(XmlRpcMethodAttribute))).Method == name);
                if (method == null)
                    return XmlRpcSerializer.WriteFault(1, "unknown method " + name);

                object[] args = method.GetParameters().Select((parameter, i) => XmlRpcSerializer.ReadValue(values[i], parameter.ParameterType)).ToArray();
                return XmlRpcSerializer.WriteResponse(method.Invoke(this, args));
            }
            catch (Exception ex)
            {
                return XmlRpcSerializer.WriteFault(2, (ex is TargetInvocationException ? ex.InnerException : ex).Message);
            }
        }

        public double GetLatestVersion()
        {
            return _data.Version;
        }

        public string GetInstallerPath()
        {
            return _baseUrl + _data.Installer;
        }

        public Category GetCategory(int id)
        {
            return Serve(_data.Categories.First(category => category.ID == id));
        }

        public bool AddNewCategory(Category category)
        {
            if (_data.Categories.Any(known => known.ID == category.ID))
                return false;
            _data.Categories.Add(new Category { ID = category.ID, Name = category.Name, UrlImage = Relative(category.UrlImage) });
            Save();
            return true;
        }

        public CategoryHash[] GetCategoriesHashes()
        {
            return _data.Categories.Select(category => new CategoryHash { ID = category.ID, Hash = Serve(category).Hash }).ToArray();
        }

        public int GetLastCategoryID()
        {
            return _data.Categories.Select(category => category.ID).DefaultIfEmpty(0).Max();
        }

        public Category[] GetCategories(int[] array_id)
        {
            return _data.Categories.Where(category => array_id.Contains(category.ID)).Select(Serve).ToArray();
        }

        public Category[] GetAllCategories()
        {
            return _data.Categories.Select(Serve).ToArray();
        }

        public Theme GetTheme(int id)
        {
            return Serve(_data.Themes.First(theme => theme.ID == id));
        }

        public bool AddNewTheme(Theme theme)
        {
            if (_data.Themes.Any(known => known.ID == theme.ID))
                return false;
            _data.Themes.Add(new Theme
            {
                ID = theme.ID, Name = theme.Name, RealThemeName = theme.RealThemeName, CategoryID = theme.CategoryID,
                Date = theme.Date, Rate = theme.Rate, UrlImage = Relative(theme.UrlImage), UrlFile = Relative(theme.UrlFile)
            });
            Save();
            return true;
        }

        public ThemeHash[] GetThemesHashes()
        {
            return _data.Themes.Select(theme => new ThemeHash { ID = theme.ID, Hash = Serve(theme).Hash }).ToArray();
        }

        public int GetLastThemID()
        {
            return _data.Themes.Select(theme => theme.ID).DefaultIfEmpty(0).Max();
        }

        public Theme[] GetThemes(int[] array_id)
        {
            return _data.Themes.Where(theme => array_id.Contains(theme.ID)).Select(Serve).ToArray();
        }

        /// <summary>
        /// A zip holding the file of each named theme.
        /// </summary>
        public byte[] GetArchivThemes(int[] array_id)
        {
            using (var zip = new MemoryStream())
            {
                using (var archive = new ZipArchive(zip, ZipArchiveMode.Create))
                    foreach (Theme theme in _data.Themes.Where(theme => array_id.Contains(theme.ID)))
                        using (Stream entry = archive.CreateEntry(Path.GetFileName(theme.UrlFile)).Open())
                        {
                            byte[] file = ReadFile(theme.UrlFile);
                            entry.Write(file, 0, file.Length);
                        }
                return zip.ToArray();
            }
        }

        /// <summary>
        /// The record as sent: URLs on this server, the image in base64 and a hash of it all.
        /// </summary>
        private Category Serve(Category category)
        {
            byte[] image = ReadFile(category.UrlImage);
            return new Category
            {
                ID = category.ID, Name = category.Name, UrlImage = _baseUrl + category.UrlImage,
                ImageByte = Convert.ToBase64String(image), Hash = Hash(category, image)
            };
        }

        private Theme Serve(Theme theme)
        {
            byte[] image = ReadFile(theme.UrlImage);
            return new Theme
            {
                ID = theme.ID, Name = theme.Name, RealThemeName = theme.RealThemeName, CategoryID = theme.CategoryID,
                Date = theme.Date, Rate = theme.Rate,
                UnixDateTime = ((long)(theme.Date - new DateTime(1970, 1, 1)).TotalSeconds).ToString(),
                UrlImage = _baseUrl + theme.UrlImage, UrlFile = _baseUrl + theme.UrlFile,
                ImageByte = Convert.ToBase64String(image), Hash = Hash(theme, image, ReadFile(theme.UrlFile))
            };
        }

        /// <summary>
        /// MD5 of the stored record and its files, so it changes when any of them changes.
        /// </summary>
        private static string Hash(object record, params byte[][] files)
        {
            using (var content = new MemoryStream())
            using (MD5 md5 = MD5.Create())
            {
                byte[] text = Encoding.UTF8.GetBytes(XmlRpcSerializer.WriteValue(record).ToString());
                content.Write(text, 0, text.Length);
                foreach (byte[] file in files)
                    content.Write(file, 0, file.Length);
                return BitConverter.ToString(md5.ComputeHash(content.ToArray())).Replace("-", "").ToLowerInvariant();
            }
        }

        private byte[] ReadFile(string relativePath)
        {
            string file = Path.Combine(_folder, relativePath ?? string.Empty);
            return File.Exists(file) ? File.ReadAllBytes(file) : new byte[0];
        }

        /// <summary>
        /// A URL on this server as a path relative to the catalog folder.
        /// </summary>
        private static string Relative(string url)
        {
            int at = (url ?? string.Empty).IndexOf(Root);
            return at < 0 ? url : url.Substring(at + Root.Length);
        }

        #endregion

        #region Upload

        /// <summary>
        /// Stores the uploaded file in the folder that filetype names (themes or categories) and
        /// returns its URL, or "fail".
        /// </summary>
        private string Upload(NameValueCollection query, string contentType, byte[] body)
        {
            string fileName = Path.GetFileName(query["filename"] ?? string.Empty);
            string folder = query["filetype"];
            byte[] file = MultipartFile(contentType, body);
            if (fileName.Length == 0 || (folder != "themes" && folder != "categories") || file == null)
                return "fail";

            Directory.CreateDirectory(Path.Combine(_folder, folder));
            File.WriteAllBytes(Path.Combine(_folder, folder, fileName), file);
            return _baseUrl + folder + "/" + fileName;
        }

        /// <summary>
        /// The content of the first part of a multipart/form-data body, or null.
        /// </summary>
        private static byte[] MultipartFile(string contentType, byte[] body)
        {
            int at = contentType == null ? -1 : contentType.IndexOf("boundary=");
            if (at < 0)
                return null;
            byte[] boundary = Encoding.ASCII.GetBytes("\r\n--" + contentType.Substring(at + "boundary=".Length).Trim('"'));

            int start = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), 0);
            int end = start < 0 ? -1 : IndexOf(body, boundary, start + 4);
            if (end < 0)
                return null;
            return body.Skip(start + 4).Take(end - start - 4).ToArray();
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                    j++;
                if (j == pattern.Length)
                    return i;
            }
            return -1;
        }

        #endregion
    }
}
