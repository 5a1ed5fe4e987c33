namespace red.teltavex.ar.Models
{
    /// <summary>
    /// Which list, or which page's settings, a load asks the content server for.
    /// </summary>
    public class LoadItemsCommandParameter
    {
        public string PageName { get; set; }
        public int StartPosition { get; set; }
        public int PageSize { get; set; }
        public string CategoryId { get; set; }
    }
}
