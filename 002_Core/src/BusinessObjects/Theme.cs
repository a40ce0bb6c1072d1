namespace Core.BusinessObjects
{
    using System;
    using System.Windows.Media;

    using Core.BusinessObjects.Interfaces;

    /// <summary>
    /// Objet de type theme
    /// </summary>
    public sealed class Theme : ITheme
    {
        /// <summary>
        /// ID du theme
        /// </summary>
        public int ID
        {
            get; set;
        }

        /// <summary>
        /// Nom du theme
        /// </summary>
        public string Name
        {
            get; set;
        }

        /// <summary>
        /// Vrai nom du theme
        /// </summary>
        public string RealThemeName
        {
            get; set;
        }

        /// <summary>
        /// Url vers l'image du theme
        /// </summary>
        public string UrlImage
        {
            get; set; 
        }

        /// <summary>
        /// Url vers le fichier .zip du theme
        /// </summary>
        public string UrlFile
        {
            get; set;
        }

        /// <summary>
        /// Image du theme
        /// </summary>
        public ImageSource Image
        {
            get; private set;
        }

        /// <summary>
        /// Chemin vers le fichier du theme
        /// </summary>
        public string FilePath
        {
            get; set;
        }

        /// <summary>
        /// Hash du theme
        /// </summary>
        public string Hash
        {
            get; set;
        }

        /// <summary>
        /// ID de la categorie ou le theme se trouve actuellement
        /// </summary>
        public int CategoryID
        {
            // Can be reassigned to move the theme. RealCategoryID keeps the server category, so
            // the two can differ.
            get; set;
        }

        /// <summary>
        /// ID de la categorie ou le theme est réelement situé sur le serveur
        /// </summary>
        public int RealCategoryID
        {
            // Fixed at construction, unlike CategoryID, so the server-side category survives when
            // the theme is moved.
            get; private set;
        }

        /// <summary>
        /// Date d'ajout du theme
        /// </summary>
        public DateTime Date
        {
            get; set;
        }

        /// <summary>
        /// Note du theme
        /// </summary>
        public int Rate
        {
            get; set;
        }

        /// <summary>
        /// Constructeur de la classe Theme
        /// </summary>
        /// <param name="id">ID du theme</param>
        /// <param name="name">Nom du theme</param>
        /// <param name="realThemeName">Vrai nom du thèmes</param>
        /// <param name="urlFile">Url vers le fichier .zip du theme</param>
        /// <param name="imagePath">Chemin vers l'image du theme</param>
        /// <param name="filePath">chemin vers le fichier du theme</param>
        /// <param name="categoryID">ID de la categorie</param>
        /// <param name="realCategoryID">ID de la vrai categorie</param>
        /// <param name="date">Date d'ajout du theme</param>
        /// <param name="rate">Notation du theme</param>
        /// <param name="hash">Hash du theme</param>
        public Theme(int id, string name, string realThemeName, string urlFile, string imagePath, string filePath, int categoryID, int realCategoryID, DateTime date, int rate, string hash)
        {
            // Every argument is stored as given, with no null, empty or range checks, so Rate and
            // the ids accept any int.
            this.ID = id;
            this.Name = name;
            this.RealThemeName = realThemeName;
            this.UrlFile = urlFile;
            this.FilePath = filePath;
            this.CategoryID = categoryID;
            this.RealCategoryID = realCategoryID;
            this.Date = date;
            this.Rate = rate;
            // Only the loaded image is kept, not imagePath itself. UrlImage is never set by this
            // constructor, so it stays null until assigned.
            this.Image = Common.Instance.GetImageFromMemory(imagePath);
            this.Hash = hash;
        }
    }
}
