namespace red.teltavex.ar.Models
{
    /// <summary>
    /// One entry of an article list, as the content server sends it.
    /// </summary>
    public class ArticleItemInfo
    {
        public string id { get; set; }
        public string title { get; set; }
        public string summary { get; set; }
        public string tag { get; set; }
        public string subcategory { get; set; }
        public string pictureurl { get; set; }
    }
}
