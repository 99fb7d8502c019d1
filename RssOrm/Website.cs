/*
 * Website is a plain data holder that WebsiteDB fills from table rows, and Websites is a list of
 * them with in-memory sort and prefix-search helpers.
 */
using System.Collections.Generic;
using System.Linq;

namespace RssOrm
{
    public class Website
    {
        private int websiteID;
        private string name;
        private string logoLink;
        private string link;
        private RssFeeds rssFeeds;

        public int WebsiteID { get => websiteID; set => websiteID = value; }
        public string Name { get => name; set => name = value; }
        public string LogoLink { get => logoLink; set => logoLink = value; }
        public string Link { get => link; set => link = value; }
        public RssFeeds RssFeeds { get => rssFeeds; set => rssFeeds = value; }

    }
    /// <summary>
    /// Both helpers return a new List&lt;Website&gt; rather than a Websites, and return null
    /// instead of an empty list when this list is empty.
    /// </summary>
    public class Websites : List<Website>
    {
        public List<Website> OrderByName()
        {
            if (this.Count > 0)
            {
                return this.OrderBy(item => item.Name).ToList();
            }
            else return null;

        }
        public List<Website> SelectByName(string name)
        {
            if (this.Count > 0)
            {
                // Case-sensitive, culture-sensitive prefix test: "Tech" matches "TechNews" but not
                // "technews".
                return this.Where(item => item.Name.StartsWith(name)).ToList();
            }
            else return null;

        }

    }

}
