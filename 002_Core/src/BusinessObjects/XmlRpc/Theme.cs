namespace Core.BusinessObjects.XmlRpc
{
    using System;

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
            // There is no constructor and every property is publicly settable. Any property not
            // assigned keeps null, 0 or DateTime.MinValue.
            get;set;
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
        /// Image encoder en Base 64 du theme
        /// </summary>
        public string ImageByte
        {
            // Carries the image as text, where the core Theme holds a loaded ImageSource instead.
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
        /// ID de la categorie du theme
        /// </summary>
        public int CategoryID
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
        /// Date d'ajout du theme sur le server
        /// </summary>
        public DateTime Date
        {
            get; set;
        }

        /// <summary>
        /// Date au format Unix
        /// </summary>
        public string UnixDateTime
        {
            // A separate string: nothing here derives it from Date or keeps the two in agreement.
            get; set;
        }

        /// <summary>
        /// Note du theme
        /// </summary>
        public int Rate
        {
            get; set;
        }
    }
}
