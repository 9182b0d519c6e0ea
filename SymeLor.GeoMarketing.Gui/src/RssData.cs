namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// One news item of the notification feed: its title, link, text and the address of its
    /// picture (empty if it has none).
    /// </summary>
    public class RssData
    {
        public string Title { get; set; }

        public string Url { get; set; }

        public string Text { get; set; }

        public string Icon { get; set; }
    }
}
