/*
 * Pairs a theme ID with its hash; GetThemesHashes returns an array of these.
 */
namespace Core.BusinessObjects.XmlRpc
{
    public sealed class ThemeHash
    {
        public int ID = 0;
        public string Hash = string.Empty;
    }
}
