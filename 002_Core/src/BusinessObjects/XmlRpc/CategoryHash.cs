/*
 * Pairs a category ID with its hash; GetCategoriesHashes returns an array of these.
 */
namespace Core.BusinessObjects.XmlRpc
{
    public sealed class CategoryHash
    {
        public int ID = 0;
        public string Hash = string.Empty;
    }
}
