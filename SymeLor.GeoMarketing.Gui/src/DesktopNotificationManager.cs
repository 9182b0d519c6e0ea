using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Reads the news of the RSS feed named by AppConfig.NotificationFeedUrl in the background,
    /// once Start is called; the help page and the start dialog show what GetRssData returns.
    /// </summary>
    public class DesktopNotificationManager
    {
        static DesktopNotificationManager _Instance;

        private readonly object _Lock = new object();
        private RssData[] _RssData = new RssData[0];
        private Thread _Reader;

        public static DesktopNotificationManager Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new DesktopNotificationManager();
                }

                return _Instance;
            }
        }

        /// <summary>
        /// Starts reading the feed once; without a feed address nothing is read.
        /// </summary>
        public void Start()
        {
            if (_Reader != null || string.IsNullOrEmpty(AppConfig.NotificationFeedUrl))
                return;
            _Reader = new Thread(ReadFeed);
            _Reader.IsBackground = true;
            _Reader.Start();
        }

        /// <summary>
        /// The news read so far; empty until the feed has been read.
        /// </summary>
        public RssData[] GetRssData()
        {
            lock (_Lock)
            {
                return _RssData;
            }
        }

        private void ReadFeed()
        {
            try
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.XmlResolver = null;
                settings.DtdProcessing = DtdProcessing.Ignore;
                XmlDocument doc = new XmlDocument();
                using (XmlReader reader = XmlReader.Create(AppConfig.NotificationFeedUrl, settings))
                {
                    doc.Load(reader);
                }
                List<RssData> items = new List<RssData>();
                foreach (XmlNode item in doc.SelectNodes("/rss/channel/item"))
                {
                    RssData rss = new RssData();
                    rss.Title = GetText(item, "title");
                    rss.Url = GetText(item, "link");
                    rss.Text = GetText(item, "description");
                    XmlAttribute image = item.SelectSingleNode("enclosure/@url") as XmlAttribute;
                    rss.Icon = image != null ? image.Value : "";
                    items.Add(rss);
                }
                lock (_Lock)
                {
                    _RssData = items.ToArray();
                }
            }
            catch (Exception ex)
            {
                // News are optional: a feed that cannot be read leaves the list empty.
                AppLog.WriteLine("Notification feed not read: {0}", ex.Message);
            }
        }

        private static string GetText(XmlNode item, string name)
        {
            XmlNode node = item.SelectSingleNode(name);
            return node != null ? node.InnerText : "";
        }
    }
}
