/*
 * Checks the in-memory list helpers of Websites and RssFeeds, which need no database: sorting by
 * name or title, selecting by a leading prefix, and returning null from an empty list.
 */
using System.Linq;
using RssOrm;
using Xunit;

namespace RssOrm.Tests
{
    public class ListHelpersTests
    {
        [Fact]
        public void HelpersSortAndMatchPrefixAndGiveNullWhenEmpty()
        {
            var sites = new Websites();
            foreach (var name in new[] { "Walla", "YNET", "CNN", "Ynet news" })
                sites.Add(new Website { Name = name });
            Assert.Equal(new[] { "CNN", "Walla", "YNET", "Ynet news" }, sites.OrderByName().Select(w => w.Name));
            // Prefix matching is case-sensitive here: "YN" matches "YNET" but not "Ynet news".
            Assert.Equal(new[] { "YNET" }, sites.SelectByName("YN").Select(w => w.Name));

            var feeds = new RssFeeds();
            foreach (var title in new[] { "Sport", "News", "Sport live" })
                feeds.Add(new RssFeed { Title = title });
            Assert.Equal(new[] { "News", "Sport", "Sport live" }, feeds.OrderByTitle().Select(f => f.Title));
            // "Sport" matches both itself and "Sport live".
            Assert.Equal(new[] { "Sport", "Sport live" }, feeds.SelectByTitle("Sport").Select(f => f.Title));

            Assert.Null(new Websites().OrderByName());
            Assert.Null(new Websites().SelectByName("Y"));
            Assert.Null(new RssFeeds().OrderByTitle());
            Assert.Null(new RssFeeds().SelectByTitle("S"));
        }
    }
}
