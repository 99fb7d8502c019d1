/*
 * Holds one RssFeed row as plain properties over private fields. RssFeedDB.CreateModel fills them
 * from the table's columns, and Insert and Update read them back; nothing here touches the
 * database.
 */
namespace RssOrm
{
    public class RssFeed
    {
        private int rssFeedID;

        public int RssFeedID
        {
            get { return rssFeedID; }
            set { rssFeedID = value; }
        }
        private string title;

        public string Title
        {
            get { return title; }
            set { title = value; }
        }
        private string link;

        public string Link
        {
            get { return link; }
            set { link = value; }
        }
        private string description;

        public string Description
        {
            get { return description; }
            set { description = value; }
        }
        private int websiteID;

        public int WebsiteID
        {
            get { return websiteID; }
            set { websiteID = value; }
        }
        /// <summary>
        /// RssFeedDB never sets this. WebsiteDB.SelectRssFeedsChilds assigns it, so feeds returned
        /// by RssFeedDB queries carry null here.
        /// </summary>
        private Website website;

        public Website Website
        {
            get { return website; }
            set { website = value; }
        }
        /// <summary>
        /// Nullable because the CategoryID column may hold DBNull; Insert and Update write
        /// DBNull.Value for null.
        /// </summary>
        private int? categoryID;

        public int? CategoryID
        {
            get { return categoryID; }
            set { categoryID = value; }
        }
    }
}
