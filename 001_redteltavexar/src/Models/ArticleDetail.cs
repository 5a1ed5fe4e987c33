namespace red.teltavex.ar.Models
{
    /// <summary>
    /// One article with its HTML content and its share address.
    /// </summary>
    public class ArticleDetail
    {
        public string title { get; set; }
        public string content { get; set; }
        public string shareurl { get; set; }
        public int category_value { get; set; }
    }
}
