namespace red.teltavex.ar.Models
{
    /// <summary>
    /// The settings of a page that shows a shop: its heading, photos and video.
    /// </summary>
    public class PageConfig
    {
        public string title { get; set; }
        public string address { get; set; }
        public string openingHours { get; set; }
        public string tel { get; set; }
        public string[] thumbnails { get; set; }
        public string[] pics { get; set; }
        public string videoUrl { get; set; }
        public string videoPoster { get; set; }
        public string videoTitle { get; set; }
        public string videoDate { get; set; }
        public string videoSize { get; set; }
    }
}
