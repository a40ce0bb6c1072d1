namespace Core.BusinessObjects
{
    using System.Collections.ObjectModel;
    using System.Windows.Media;

    /// <summary>
    /// Objet de type categorie
    /// </summary>
    public sealed class Category
    {

        /// <summary>
        /// ID d'une categorie
        /// </summary>
        public int ID
        {
            get;private set;
        }

        /// <summary>
        /// Nom d'une categorie
        /// </summary>
        public string Name
        {
            get;private set;
        }

        /// <summary>
        /// Image associé a la categorie
        /// </summary>
        public ImageSource Image
        {
            get;private set;
        }

        /// <summary>
        /// Liste d'objet de type theme associé a la categorie
        /// </summary>
        public ObservableCollection<Theme> Themes
        {
            // Not set by the constructor, so it stays null until a caller assigns a collection.
            get; set;
        }

        /// <summary>
        /// constructeur de la classe Categorie
        /// </summary>
        /// <param name="id">ID de la categorie</param>
        /// <param name="name">Nom de la categorie</param>
        /// <param name="imagePath">Chemin de l'image associée a la categorie</param>
        public Category(int id, string name, string imagePath)
        {
            this.ID = id;
            this.Name = name;
            // The image is loaded once here from imagePath; the private setter means it cannot be
            // replaced afterwards.
            this.Image = Common.Instance.GetImageFromMemory(imagePath);
        }
    }
}
