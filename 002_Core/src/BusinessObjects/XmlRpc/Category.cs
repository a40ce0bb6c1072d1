/*
 * Category record passed over XML-RPC; its public fields start as zero or empty strings, not null.
 */
namespace Core.BusinessObjects.XmlRpc
{
    public sealed class Category
    {
        public int ID = 0;
        public string Name = string.Empty;
        public string ImageByte = string.Empty;
        public string UrlImage = string.Empty;
        public string Hash = string.Empty;
    }
}
