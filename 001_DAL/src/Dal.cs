/*
 * Keeps the theme manager's local SQLite store. A single lazily created instance opens one
 * connection to a database file under the application data folder. If that file does not exist
 * yet, it is first written out from an embedded resource. Every query and update below runs on
 * that shared connection. Reads build Category and Theme objects, including a category -1 that
 * holds the newest themes. Writes keep the stored rows in step with the
 * Core.BusinessObjects.XmlRpc category and theme records: stored hashes are returned by id, and
 * rows whose ids are absent from a given list are deleted. The install and remove methods keep the
 * installed flags of themes and their categories consistent.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Data.SQLite;
using Core.BusinessObjects;
using Core.BusinessObjects.XmlRpc;
using Core.BusinessObjects.Interfaces;
using Category = Core.BusinessObjects.Category;
using Theme = Core.BusinessObjects.Theme;

namespace DAL
{
    /// <summary>
    /// Single point of access to the database. The constructor is private, so callers reach it only
    /// through Instance, and every caller shares the one open connection.
    /// </summary>
    public sealed class Dal
    {
        #region Private Fields

        /// <summary>
        /// The instance of dal (Singleton pattern)
        /// </summary>
        private static Dal _dal = null;

        /// <summary>
        /// Connection string built from _fullName in the constructor. It is used only when
        /// Initialize opens the connection.
        /// </summary>
        private string _connectStr = string.Empty;

        /// <summary>
        /// The one connection opened in Initialize and reused by every command below. It stays open
        /// for the life of the instance unless Uninitialize closes it.
        /// </summary>
        private SQLiteConnection _connection = null;

        /// <summary>
        /// Directory that contains data
        /// </summary>
        private string _dirName = string.Empty;

        /// <summary>
        /// Full path of the database file. For example, with AppDataPath C:\Data it is
        /// C:\Data\Database\thememanager.db. Its existence decides whether Initialize creates the
        /// database.
        /// </summary>
        private string _fullName = string.Empty;

        /// <summary>
        /// DB File
        /// </summary>
        private readonly string _fileName = string.Empty;

        #endregion

        #region Constructor

        /// <summary>
        /// The paths must be set before Initialize, because Initialize checks _fullName and opens
        /// _connectStr. Any failure to create or open the database propagates out of the
        /// constructor, and so out of the first Instance access.
        /// </summary>
        private Dal()
        {
            _dirName = Core.Common.Instance.AppDataPath + "\\Database";
            _fullName = _dirName + "\\thememanager.db";
            _connectStr = "Data Source=" + _fullName;

            Initialize();
        }

        #endregion

        #region Singleton pattern

        /// <summary>
        /// Gets the Instance property.
        /// </summary>
        /// <value>The instance.</value>
        public static Dal Instance
        {
            get
            {
                // Created on first access. Later calls return the same object with its connection
                // already open.
                if (_dal == null)
                    _dal = new Dal();
                return _dal;
            }
        }

        #endregion

        #region Initialize connection

        private void Initialize()
        {
            try
            {
                // if file was not found, a new database will be created
                if (!File.Exists(_fullName))
                    Create();

                // Opening after Create means SQLite opens the file copied from the resource rather
                // than creating an empty database with no tables.
                _connection = new SQLiteConnection(_connectStr);
                _connection.Open();
            }
            catch (Exception ex)
            {
                // The caught exception is thrown again, so a failure still reaches the caller of
                // the constructor.
                throw ex;
            }
        }

        #endregion

        #region Uninitialize connection

        /// <summary>
        /// Closes and disposes the shared connection if one was opened. After this, any command
        /// built on _connection fails until a new connection is opened.
        /// </summary>
        private void Uninitialize()
        {
            try
            {
                if (_connection != null)
                {
                    _connection.Close();
                    _connection.Dispose();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region Create the dbase

        /// <summary>
        /// Builds a new database by writing the embedded thememanager resource through a
        /// BinaryWriter into _fullName, then marks the file Hidden and System.
        /// </summary>
        private void Create()
        {
            // The folder gets the Hidden and System attributes only when this method creates it.
            // An existing folder keeps its attributes.
            if (!Directory.Exists(_dirName))
            {
                DirectoryInfo dirInfo = Directory.CreateDirectory(_dirName);
                dirInfo.Attributes |= FileAttributes.Hidden | FileAttributes.System;
            }

            // FileMode.CreateNew throws if the file already exists. Initialize avoids this by
            // calling Create only when File.Exists is false.
            using (FileStream stream = new FileStream(_fullName, FileMode.CreateNew, FileAccess.ReadWrite))
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write(Resource.thememanager);
            }

            // The |= adds Hidden and System while keeping whatever attributes the new file already
            // has.
            FileInfo fileInfo = new FileInfo(_fullName);
            fileInfo.Attributes |= FileAttributes.Hidden | FileAttributes.System;
        }

        #endregion

        #region GetVersion

        /// <summary>
        /// Reads the version stored in the properties table and parses the text with en-US rules. A
        /// stored "1.5" gives 1.5 whatever the machine's decimal separator is. The first row is
        /// read without checking that it exists, so a missing property makes the column read fail.
        /// </summary>
        public double GetVersion()
        {
            string commandText = "SELECT value FROM properties WHERE property_name LIKE 'theme_manager_version'";
            using (var command = new SQLiteCommand(commandText, _connection))
            using (var reader = command.ExecuteReader())
            {
                reader.Read();
                return Convert.ToDouble(reader.GetString(reader.GetOrdinal("value")),
                                        System.Globalization.CultureInfo.GetCultureInfo("En-us"));
            }
        }
        #endregion

        #region Save Settings

        /// <summary>
        /// Updates the value of every settings row whose param_name matches, whatever its category.
        /// When no row matches, nothing is written and no row is added, so the setting must already
        /// exist in the database.
        /// </summary>
        public void SaveSettings(string paramName, string value)
        {
            string commandText = "UPDATE theme_manager_settings SET value = @value WHERE param_name = @param_name";

            using (var command = new SQLiteCommand(commandText, _connection))
            {
                command.Parameters.Add("@param_name", System.Data.DbType.String).Value = paramName;
                command.Parameters.Add("@value", System.Data.DbType.String).Value = value;

                command.ExecuteNonQuery();
            }
        }

        public string GetUpdatePeriod()
        {
            // In SQLite, LIKE without wildcards acts as an equality test that ignores ASCII case,
            // so a row stored as 'General' or 'Periodic_Update' would also match.
            string commandText = "SELECT value FROM theme_manager_settings WHERE category_name LIKE 'general' AND param_name LIKE 'periodic_update'";
            using (var command = new SQLiteCommand(commandText, _connection))
            using (var reader = command.ExecuteReader())
            {
                reader.Read();
                // The stored text is returned as is, with no parsing or validation.
                return reader.GetString(reader.GetOrdinal("value"));
            }
        }

        /// <summary>
        /// Convert.ToBoolean ignores the culture argument and accepts "True" or "false" in any
        /// case. Other text such as "1" throws a FormatException.
        /// </summary>
        public bool GetAutomaticallyDownload()
        {
            string commandText = "SELECT value FROM theme_manager_settings WHERE category_name LIKE 'general' AND param_name LIKE 'automatically_download'";
            using (var command = new SQLiteCommand(commandText, _connection))
            using (var reader = command.ExecuteReader())
            {
                reader.Read();
                return Convert.ToBoolean(reader.GetString(reader.GetOrdinal("value")), System.Globalization.CultureInfo.GetCultureInfo("En-us"));
            }
        }

        /// <summary>
        /// Parses the notify_theme_manager row the same way GetAutomaticallyDownload parses its
        /// row.
        /// </summary>
        public bool GetNotifyThemeManager()
        {
            string commandText = "SELECT value FROM theme_manager_settings WHERE category_name LIKE 'general' AND param_name LIKE 'notify_theme_manager'";
            using (var command = new SQLiteCommand(commandText, _connection))
            using (var reader = command.ExecuteReader())
            {
                reader.Read();
                return Convert.ToBoolean(reader.GetString(reader.GetOrdinal("value")), System.Globalization.CultureInfo.GetCultureInfo("En-us"));
            }
        }

        #endregion

        #region Update date

        /// <summary>
        /// No culture is passed to Convert.ToDateTime, so the stored text is parsed with the
        /// current thread culture.
        /// </summary>
        public DateTime GetLastUpdate()
        {
            string commandText = "SELECT value FROM theme_manager_settings WHERE category_name LIKE 'general' AND param_name LIKE 'last_update'";
            using (var command = new SQLiteCommand(commandText, _connection))
            using (var reader = command.ExecuteReader())
            {
                reader.Read();
                return Convert.ToDateTime(reader.GetString(reader.GetOrdinal("value")));
            }
        }
        #endregion

        #region Categories

        /// <summary>
        /// Builds the full list for display. The new themes entry comes first, then each other
        /// category in row order with all its themes from GetThemes.
        /// </summary>
        public List<Category> GetCategories()
        {
            List<Category> categories = new List<Category>();

            // If category -1 is absent, or reading it or the new themes fails, the exception is
            // swallowed and the list starts with the ordinary categories.
            try
            {
                var newThemes = GetCategory(-1);
                newThemes.Themes = GetNewThemes();
                categories.Add(newThemes);
            }
            catch { }

            // get the others categories
            string commandText = "SELECT category_id FROM theme_manager_categories WHERE NOT category_id = -1";
            // The nested GetCategory and GetThemes commands run on the same connection while this
            // reader is still open.
            using (var command = new SQLiteCommand(commandText, _connection))
            using (var reader = command.ExecuteReader())
                while (reader.Read())
                {
                    int id = reader.GetInt32(reader.GetOrdinal("category_id"));
                    Category category = GetCategory(id);
                    category.Themes = GetThemes(id);
                    categories.Add(category);
                }

            return categories;
        }


        /// <summary>
        /// Like GetCategories, but limited to categories flagged installed, each carrying only its
        /// installed themes. Category -1 appears only if its own row has installed = 1.
        /// </summary>
        public List<Category> GetInstalledCategories()
        {
            List<Category> categories = new List<Category>();

            string commandText = "SELECT category_id FROM theme_manager_categories WHERE installed = 1";
            using (var command = new SQLiteCommand(commandText, _connection))
            using (var reader = command.ExecuteReader())
                while (reader.Read())
                {
                    int id = reader.GetInt32(reader.GetOrdinal("category_id"));
                    Category category = GetCategory(id);
                    category.Themes = GetInstalledThemes(id);
                    categories.Add(category);
                }

            return categories;

        }

        /// <summary>
        /// Reads one category row into a Category without its themes; the caller fills Themes. The
        /// first row is read without a HasRows check, so an unknown id makes the column reads
        /// throw. GetCategories catches this for id -1.
        /// </summary>
        private Category GetCategory(int categoryID)
        {

            string commandText = "SELECT * FROM theme_manager_categories WHERE category_id = @category_id";
            using (var command = new SQLiteCommand(commandText, _connection))
            {
                command.Parameters.Add("@category_id", System.Data.DbType.Int32).Value = categoryID;

                using (var reader = command.ExecuteReader())
                {
                    reader.Read();
                    int id = reader.GetInt32(reader.GetOrdinal("category_id"));
                    string name = reader.GetString(reader.GetOrdinal("name"));
                    string imagePath = reader.GetString(reader.GetOrdinal("image_path"));
                    Category category = new Category(id, name, imagePath);

                    return category;
                }
            }
        }

        /// <summary>
        /// Inserts a row using the id, name and hash of the XML-RPC category. The image path comes
        /// from the caller, not from the category object, and the installed column is not written
        /// here.
        /// </summary>
        public void AddNewCategory(Core.BusinessObjects.XmlRpc.Category category, string imagePath)
        {
            string commandText = "INSERT INTO theme_manager_categories (category_id, name, image_path, hash) VALUES (@category_id, @name, @image_path, @hash)";
            using (var command = new SQLiteCommand(commandText, _connection))
            {
                command.Parameters.Add("@category_id", System.Data.DbType.Int32).Value = category.ID;
                command.Parameters.Add("@name", System.Data.DbType.String).Value = category.Name;
                command.Parameters.Add("@hash", System.Data.DbType.String).Value = category.Hash;
                command.Parameters.Add("@image_path", System.Data.DbType.String).Value = imagePath;

                command.ExecuteNonQuery();
            }

        }

        /// <summary>
        /// Overwrites the name, image path and hash of the row with category.ID. An unknown id
        /// changes no rows and raises no error.
        /// </summary>
        public void UpdateCategory(Core.BusinessObjects.XmlRpc.Category category, string imagePath)
        {
            string commandText = "UPDATE theme_manager_categories SET name = @name, image_path = @image_path, hash = @hash WHERE category_id = @category_id";
            using (var command = new SQLiteCommand(commandText, _connection))
            {
                command.Parameters.Add("@category_id", System.Data.DbType.Int32).Value = category.ID;
                command.Parameters.Add("@name", System.Data.DbType.String).Value = category.Name;
                command.Parameters.Add("@hash", System.Data.DbType.String).Value = category.Hash;
                command.Parameters.Add("@image_path", System.Data.DbType.String).Value = imagePath;

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns null when no row has this id, so a caller can tell an unknown category from a
        /// known one. Otherwise it returns the id together with its stored hash.
        /// </summary>
        public CategoryHash GetCategoryHashByID(int categoryID)
        {
            string commandText = "SELECT hash FROM theme_manager_categories WHERE category_id = @category_id";
            CategoryHash catHash = null;

            using (var command = new SQLiteCommand(commandText, _connection))
            {
                command.Parameters.Add("@category_id", System.Data.DbType.Int32).Value = categoryID;

                using (var reader = command.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        reader.Read();

                        catHash = new CategoryHash();
                        catHash.ID = categoryID;
                        catHash.Hash = reader.GetString(reader.GetOrdinal("hash"));
                    }

                    return catHash;
                }
            }
        }

        /// <summary>
        /// Deletes every category whose id is not in catHashes. For ids 3, 7 and 9 the loop builds
        /// (3,7,9), and the statement becomes "... category_id not in (3,7,9)". An empty array
        /// returns early, so nothing is deleted rather than every row. The -1 row is removed as
        /// well unless -1 is in the array.
        /// </summary>
        public void DeleteUnavailableCategories(CategoryHash[] catHashes)
        {
            if (catHashes.Count() == 0)
                return;

            string ids = "(" + catHashes[0].ID.ToString();

            for (int i = 1; i < catHashes.Count(); i++)
                ids += "," + catHashes[i].ID.ToString();

            ids += ")";


            string commandText = string.Format("DELETE FROM theme_manager_categories WHERE category_id not in {0}", ids);

            using (var command = new SQLiteCommand(commandText, _connection))
                command.ExecuteNonQuery();
        }

        #endregion

        #region Themes

        /// <summary>
        /// Loads every theme stored under categoryID. The date column is read with GetDateTime and
        /// rate as a 32-bit integer, so those columns must hold values the provider can convert.
        /// </summary>
        private ObservableCollection<Theme> GetThemes(int categoryID)
        {
            ObservableCollection<Theme> themes = new ObservableCollection<Theme>();
            string commandText = "SELECT * FROM theme_manager_themes WHERE category_id = @category_id";

            using (var command = new SQLiteCommand(commandText, _connection))
            {
                command.Parameters.Add("@category_id", System.Data.DbType.Int32).Value = categoryID;

                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        int id = reader.GetInt32(reader.GetOrdinal("theme_id"));
                        string name = reader.GetString(reader.GetOrdinal("name"));
                        string realThemeName = reader.GetString(reader.GetOrdinal("real_theme_name"));
                        string urlFile = reader.GetString(reader.GetOrdinal("url_file"));
                        string imagePath = reader.GetString(reader.GetOrdinal("image_path"));
                        string filePath = reader.GetString(reader.GetOrdinal("file_path"));
                        DateTime date = reader.GetDateTime(reader.GetOrdinal("date"));
                        int rate = reader.GetInt32(reader.GetOrdinal("rate"));
                        string hash = reader.GetString(reader.GetOrdinal("hash"));

                        // The category and the real category are both the queried category, since
                        // these themes are shown under their own category.
                        Theme theme = new Theme(id, name, realThemeName, urlFile, imagePath, filePath, categoryID, categoryID, date, rate, hash);

                        // Themes whose Image is null are left out, so the collection may hold
                        // fewer themes than the category has rows.
                        if (theme.Image != null)
                            themes.Add(theme);
                    }

                return themes;
            }
        }

        /// <summary>
        /// Uses the same row-to-Theme mapping as GetThemes, limited to rows with installed = 1.
        /// GetInstalledCategories uses it to fill each category.
        /// </summary>
        private ObservableCollection<Theme> GetInstalledThemes(int categoryID)
        {
            ObservableCollection<Theme> themes = new ObservableCollection<Theme>();
            string commandText = "SELECT * FROM theme_manager_themes WHERE category_id = @category_id AND installed = 1";

            using (var command = new SQLiteCommand(commandText, _connection))
            {
                command.Parameters.Add("@category_id", System.Data.DbType.Int32).Value = categoryID;

                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        int id = reader.GetInt32(reader.GetOrdinal("theme_id"));
                        string name = reader.GetString(reader.GetOrdinal("name"));
                        string realThemeName = reader.GetString(reader.GetOrdinal("real_theme_name"));
                        string urlFile = reader.GetString(reader.GetOrdinal("url_file"));
                        string imagePath = reader.GetString(reader.GetOrdinal("image_path"));
                        string filePath = reader.GetString(reader.GetOrdinal("file_path"));
                        DateTime date = reader.GetDateTime(reader.GetOrdinal("date"));
                        int rate = reader.GetInt32(reader.GetOrdinal("rate"));
                        string hash = reader.GetString(reader.GetOrdinal("hash"));

                        Theme theme = new Theme(id, name, realThemeName, urlFile, imagePath, filePath, categoryID, categoryID, date, rate, hash);

                        if(theme.Image != null)
                            themes.Add(theme);
                    }

                return themes;

            }
        }

        /// <summary>
        /// Returns at most 20 themes drawn from all categories. GetCategories uses them as the
        /// themes of the -1 entry.
        /// </summary>
        public ObservableCollection<Theme> GetNewThemes()
        {
            ObservableCollection<Theme> themes = new ObservableCollection<Theme>();

            // Takes the 20 newest rows, newest first. Their category is set to -1 while the real
            // category keeps the stored category_id, so the theme can still be tied to its real
            // category.
            string commandText = "SELECT * FROM theme_manager_themes ORDER BY date DESC LIMIT 20";

            using (var command = new SQLiteCommand(commandText, _connection))
            using (var reader = command.ExecuteReader())
                while (reader.Read())
                {
                    int id = reader.GetInt32(reader.GetOrdinal("theme_id"));
                    string name = reader.GetString(reader.GetOrdinal("name"));
                    string realThemeName = reader.GetString(reader.GetOrdinal("real_theme_name"));
                    string urlFile = reader.GetString(reader.GetOrdinal("url_file"));
                    string imagePath = reader.GetString(reader.GetOrdinal("image_path"));
                    string filePath = reader.GetString(reader.GetOrdinal("file_path"));
                    int categoryID = -1;
                    int realCategoryID = reader.GetInt32(reader.GetOrdinal("category_id"));
                    DateTime date = reader.GetDateTime(reader.GetOrdinal("date"));
                    int rate = reader.GetInt32(reader.GetOrdinal("rate"));
                    string hash = reader.GetString(reader.GetOrdinal("hash"));

                    Theme theme = new Theme(id, name, realThemeName, urlFile, imagePath, filePath, categoryID, realCategoryID, date, rate, hash);

                    // Themes with a null Image are skipped after the LIMIT has been applied, so
                    // fewer than 20 can come back even when more rows exist.
                    if(theme.Image != null)
                        themes.Add(theme);
                }

            return themes;
        }

        /// <summary>
        /// Inserts the XML-RPC theme under its own CategoryID, never -1. The installed column is
        /// not among the columns written.
        /// </summary>
        public void AddNewTheme(Core.BusinessObjects.XmlRpc.Theme theme, string imagePath, string filePath)
        {
            string commandText = "INSERT INTO theme_manager_themes (theme_id, name, real_theme_name, url_file, image_path, file_path, category_id, hash, date, rate) " +
                                    "VALUES (@theme_id, @name, @real_theme_name, @url_file, @image_path, @file_path, @category_id, @hash, @date, @rate)";
            using (var command = new SQLiteCommand(commandText, _connection))
            {
                command.Parameters.Add("@theme_id", System.Data.DbType.Int32).Value = theme.ID;
                command.Parameters.Add("@name", System.Data.DbType.String).Value = theme.Name;
                command.Parameters.Add("@real_theme_name", System.Data.DbType.String).Value = theme.RealThemeName;
                command.Parameters.Add("@url_file", System.Data.DbType.String).Value = theme.UrlFile;
                command.Parameters.Add("@category_id", System.Data.DbType.Int32).Value = theme.CategoryID;
                command.Parameters.Add("@hash", System.Data.DbType.String).Value = theme.Hash;
                command.Parameters.Add("@date", System.Data.DbType.DateTime).Value = theme.Date;
                command.Parameters.Add("@rate", System.Data.DbType.Int32).Value = theme.Rate;
                command.Parameters.Add("@image_path", System.Data.DbType.String).Value = imagePath;
                command.Parameters.Add("@file_path", System.Data.DbType.String).Value = filePath;

                command.ExecuteNonQuery();
            }

        }

        /// <summary>
        /// Rewrites every column except installed for the row with theme.ID, including image_path.
        /// The category_id is taken from ITheme.CategoryID as given.
        /// </summary>
        public void UpdateTheme(ITheme theme, string imagePath, string filePath)
        {
            string commandText = "UPDATE theme_manager_themes SET name = @name, real_theme_name = @real_theme_name, url_file = @url_file, image_path = @image_path, file_path = @file_path, " +
                                    "category_id = @category_id, hash = @hash, date = @date, rate = @rate WHERE theme_id = @theme_id";
            using (var command = new SQLiteCommand(commandText, _connection))
            {
                command.Parameters.Add("@theme_id", System.Data.DbType.Int32).Value = theme.ID;
                command.Parameters.Add("@name", System.Data.DbType.String).Value = theme.Name;
                command.Parameters.Add("@real_theme_name", System.Data.DbType.String).Value = theme.RealThemeName;
                command.Parameters.Add("@url_file", System.Data.DbType.String).Value = theme.UrlFile;
                command.Parameters.Add("@category_id", System.Data.DbType.Int32).Value = theme.CategoryID;
                command.Parameters.Add("@hash", System.Data.DbType.String).Value = theme.Hash;
                command.Parameters.Add("@date", System.Data.DbType.DateTime).Value = theme.Date;
                command.Parameters.Add("@rate", System.Data.DbType.Int32).Value = theme.Rate;
                command.Parameters.Add("@image_path", System.Data.DbType.String).Value = imagePath;
                command.Parameters.Add("@file_path", System.Data.DbType.String).Value = filePath;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Overload for a Theme produced by the read methods. It leaves image_path unchanged and
        /// takes category_id from RealCategoryID. A theme read through GetNewThemes, whose
        /// CategoryID is -1, therefore keeps its stored category instead of being moved to -1.
        /// </summary>
        public void UpdateTheme(Theme theme, string filePath)
        {
            string commandText = "UPDATE theme_manager_themes SET name = @name, real_theme_name = @real_theme_name, url_file = @url_file, file_path = @file_path, " +
                                    "category_id = @category_id, hash = @hash, date = @date, rate = @rate WHERE theme_id = @theme_id";
            using (var command = new SQLiteCommand(commandText, _connection))
            {
                command.Parameters.Add("@theme_id", System.Data.DbType.Int32).Value = theme.ID;
                command.Parameters.Add("@name", System.Data.DbType.String).Value = theme.Name;
                command.Parameters.Add("@real_theme_name", System.Data.DbType.String).Value = theme.RealThemeName;
                command.Parameters.Add("@url_file", System.Data.DbType.String).Value = theme.UrlFile;
                command.Parameters.Add("@category_id", System.Data.DbType.Int32).Value = theme.RealCategoryID;
                command.Parameters.Add("@hash", System.Data.DbType.String).Value = theme.Hash;
                command.Parameters.Add("@date", System.Data.DbType.DateTime).Value = theme.Date;
                command.Parameters.Add("@rate", System.Data.DbType.Int32).Value = theme.Rate;
                command.Parameters.Add("@file_path", System.Data.DbType.String).Value = filePath;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Flags the theme as installed, then flags its real category, so GetInstalledCategories
        /// lists that category. RealCategoryID is used because themes from GetNewThemes have
        /// CategoryID -1.
        /// </summary>
        public void AddThemeToInstalled(Theme theme)
        {
            string commandText = "UPDATE theme_manager_themes SET installed = 1 WHERE theme_id = @theme_id";
            using (var exeCommand = new SQLiteCommand(commandText, _connection))
            {
                exeCommand.Parameters.Add("@theme_id", System.Data.DbType.Int32).Value = theme.ID;
                exeCommand.ExecuteNonQuery();
            }

            commandText = "UPDATE theme_manager_categories SET installed = 1 WHERE category_id = @category_id";
            using (var exeCommand = new SQLiteCommand(commandText, _connection))
            {
                exeCommand.Parameters.Add("@category_id", System.Data.DbType.Int32).Value = theme.RealCategoryID;
                exeCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Clears the installed flag and the stored file path, then checks whether any theme of the
        /// same real category is still installed. The category is flagged as not installed only
        /// when none is left. For a category with installed themes 5 and 8, removing 5 leaves the
        /// category installed, and removing 8 afterwards clears it.
        /// </summary>
        public void RemoveThemeFromInstalled(Theme theme)
        {
            string commandText = "UPDATE theme_manager_themes SET installed = 0, file_path = '' WHERE theme_id = @theme_id";
            using (var command = new SQLiteCommand(commandText, _connection))
            {
                command.Parameters.Add("@theme_id", System.Data.DbType.Int32).Value = theme.ID;
                command.ExecuteNonQuery();
            }

            commandText = "SELECT theme_id FROM theme_manager_themes WHERE category_id = @category_id AND installed = 1";
            using (var command = new SQLiteCommand(commandText, _connection))
            {
                command.Parameters.Add("@category_id", System.Data.DbType.Int32).Value = theme.RealCategoryID;

                // HasRows tells whether at least one installed theme remains in the category. The
                // nested update runs on the same connection while this reader is open.
                using (var reader = command.ExecuteReader())
                    if (!reader.HasRows)
                    {
                        commandText = "UPDATE theme_manager_categories SET installed = 0 WHERE category_id = @category_id";
                        using (var exeCommand = new SQLiteCommand(commandText, _connection))
                        {
                            exeCommand.Parameters.Add("@category_id", System.Data.DbType.Int32).Value = theme.RealCategoryID;
                            exeCommand.ExecuteNonQuery();
                        }
                    }
            }
        }

        /// <summary>
        /// Works like GetCategoryHashByID: null for an unknown id, otherwise the id together with
        /// its stored hash.
        /// </summary>
        public ThemeHash GetThemeHashByID(int themeID)
        {
            string commandText = "SELECT hash FROM theme_manager_themes WHERE theme_id = @theme_id";
            ThemeHash themeHash = null;

            using (var command = new SQLiteCommand(commandText, _connection))
            {
                command.Parameters.Add("@theme_id", System.Data.DbType.Int32).Value = themeID;

                using (var reader = command.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        reader.Read();
                        themeHash = new ThemeHash();
                        themeHash.ID = themeID;
                        themeHash.Hash = reader.GetString(reader.GetOrdinal("hash"));
                    }

                    return themeHash;
                }
            }
        }

        /// <summary>
        /// Builds the id list and returns early on an empty array, as DeleteUnavailableCategories
        /// does, but for themes. For ids 12 and 40 the statement deletes every row whose theme_id
        /// is not in (12,40).
        /// </summary>
        public void DeleteUnavailableThemes(ThemeHash[] themHashes)
        {
            if (themHashes.Count() == 0)
                return;

            string ids = "(" + themHashes[0].ID.ToString();

            for (int i = 1; i < themHashes.Count(); i++)
                ids += "," + themHashes[i].ID.ToString();

            ids +=")";


            string commandText = string.Format("DELETE FROM theme_manager_themes WHERE theme_id not in {0}", ids);

            using (var command = new SQLiteCommand(commandText, _connection))
                command.ExecuteNonQuery();
        }

        #endregion
    }
}
