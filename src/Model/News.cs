/*
 * A news item with date, title, content, URL, author user ID and status, all strings.
 */
namespace melsafen.Model
{
    public class News
    {
        public string no { get; set; }
        public string date { get; set; }
        public string title { get; set; }
        public string content { get; set; }
        public string url { get; set; }
        public string userID { get; set; }
        public string status { get; set; }
    }
}
