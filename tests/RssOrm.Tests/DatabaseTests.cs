using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace RssOrm.Tests
{
    /// <summary>
    /// Each database job through the library's own classes, on a stand-in that holds only the
    /// schema, so that every test makes its own rows.
    /// </summary>
    [Collection(StandIn.Collection)]
    public class DatabaseTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own server on a free
        /// port and its own in-memory database holding only the RssDB.sql schema.
        /// </summary>
        public DatabaseTests() => StandIn.Connect("RssDB.sql");

        static Website NewSite(string name)
        {
            var site = new Website { Name = name, Link = "http://" + name, LogoLink = "http://" + name + "/logo.gif" };
            Assert.Equal(1, new WebsiteDB().Insert(site));
            site.WebsiteID = new WebsiteDB().SelectByName(name).Single().WebsiteID;
            return site;
        }

        [Fact]
        public void WebsitesAreWrittenAndReadBack()
        {
            var db = new WebsiteDB();
            Assert.Equal(1, db.Insert(new Website { Name = "YNET", Link = "http://www.ynet.co.il", LogoLink = "logo" }));
            Assert.Equal(1, db.Insert(new Website { Name = "CNN", Link = "http://www.cnn.com" }));
            // SelectAll is expected to return the rows in the order they were inserted.
            Assert.Equal(new[] { "YNET", "CNN" }, db.SelectAll().Select(w => w.Name));

            var cnn = db.SelectByName("CNN").Single();
            // A LogoLink left unset comes back as an empty string, not null.
            Assert.Equal("", cnn.LogoLink);
            Assert.Equal("http://www.cnn.com", db.SelectByID(cnn.WebsiteID).Link);

            cnn.Name = "Test";
            cnn.Link = "http://www.test.co.il";
            Assert.Equal(1, db.Update(cnn));
            var updated = db.SelectByID(cnn.WebsiteID);
            Assert.Equal(("Test", "http://www.test.co.il"), (updated.Name, updated.Link));

            Assert.Equal(1, db.Delete(cnn));
            // Once the row is deleted, SelectByID gives null rather than throwing.
            Assert.Null(db.SelectByID(cnn.WebsiteID));
            Assert.Equal("YNET", db.SelectAll().Single().Name);
        }

        [Fact]
        public void FeedsAreWrittenAndReadBack()
        {
            var db = new RssFeedDB();
            Assert.Equal(1, db.Insert(new RssFeed { Title = "News", Link = "n", Description = "d", WebsiteID = 1, CategoryID = 7 }));
            Assert.Equal(1, db.Insert(new RssFeed { Title = "Sport", Link = "s", WebsiteID = 1 }));
            // A CategoryID left unset is stored and read back as null, not 0.
            Assert.Equal(new int?[] { 7, null }, db.SelectAll().Select(f => f.CategoryID));

            var sport = db.SelectByTitle("Sport").Single();
            Assert.Equal(("s", "", 1, (int?)null), (sport.Link, sport.Description, sport.WebsiteID, sport.CategoryID));
            // RssFeedDB.SelectByID takes the ID as a string, unlike WebsiteDB.SelectByID.
            Assert.Equal("Sport", db.SelectByID(sport.RssFeedID.ToString()).Title);

            sport.Title = "Sport live";
            sport.CategoryID = 3;
            Assert.Equal(1, db.Update(sport));
            var updated = db.SelectByID(sport.RssFeedID.ToString());
            Assert.Equal(("Sport live", (int?)3), (updated.Title, updated.CategoryID));

            Assert.Equal(1, db.Delete(sport));
            Assert.Null(db.SelectByID(sport.RssFeedID.ToString()));
            Assert.Equal("News", db.SelectAll().Single().Title);
        }

        [Fact]
        public void FeedsOfAWebsiteAreLinkedToIt()
        {
            var ynet = NewSite("YNET");
            var cnn = NewSite("CNN");
            var feeds = new RssFeedDB();
            feeds.Insert(new RssFeed { Title = "News", WebsiteID = ynet.WebsiteID });
            feeds.Insert(new RssFeed { Title = "World", WebsiteID = cnn.WebsiteID });
            feeds.Insert(new RssFeed { Title = "Sport", WebsiteID = ynet.WebsiteID });

            var children = new WebsiteDB().SelectRssFeedsChilds(ynet);
            Assert.Equal(new[] { "News", "Sport" }, children.Select(f => f.Title));
            // Assert.Same requires each child's Website to be the very object passed in.
            Assert.All(children, f => Assert.Same(ynet, f.Website));
        }

        [Fact]
        public void ParentOfAFeedIsItsWebsite()
        {
            NewSite("YNET");
            var cnn = NewSite("CNN");
            Assert.Equal("CNN", new RssFeedDB().SelectParentWebsite(new RssFeed { WebsiteID = cnn.WebsiteID }).Name);
        }

        [Fact]
        public void OlderVariantReadsTheRowsWritten()
        {
            NewSite("YNET");
            var cnn = NewSite("CNN");
            var db = new Mapping.WebsiteDB();
            Assert.Equal(new[] { "YNET", "CNN" }, db.SelectAll().Select(w => w.Name));
            Assert.Equal(cnn.WebsiteID, db.SelectByName("CNN").Single().WebsiteID);
            Assert.Equal("http://CNN", db.SelectByID(cnn.WebsiteID.ToString()).Link);
        }

        [Fact]
        public void NothingToFindGivesNullOrZero()
        {
            var site = NewSite("YNET");
            var sites = new WebsiteDB();
            var feeds = new RssFeedDB();
            // Searches that match nothing give null, not an empty list.
            Assert.Null(sites.SelectRssFeedsChilds(site));
            Assert.Null(feeds.SelectByWebSite(site));
            Assert.Null(sites.SelectByID(99));
            Assert.Null(feeds.SelectByID("99"));
            Assert.Null(new Mapping.WebsiteDB().SelectByID("99"));
            // Update and Delete of an ID that does not exist report zero rows affected.
            Assert.Equal(0, sites.Update(new Website { WebsiteID = 99 }));
            Assert.Equal(0, sites.Delete(new Website { WebsiteID = 99 }));
            Assert.Equal(0, feeds.Update(new RssFeed { RssFeedID = 99 }));
            Assert.Equal(0, feeds.Delete(new RssFeed { RssFeedID = 99 }));

            feeds.Insert(new RssFeed { Title = "News", WebsiteID = site.WebsiteID });
            // A non-numeric ID also gives null rather than an exception, even with a feed in the
            // table.
            Assert.Null(feeds.SelectByID("one"));
        }

        [Fact]
        public void NoServerGivesNullEmptyOrZero()
        {
            // Takes a free port and stops listening on it, so no server answers there; the
            // two-second Connect Timeout set by StandIn keeps the failures quick.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            StandIn.PointAt(port);

            Assert.Null(new WebsiteDB().SelectAll());
            Assert.Null(new RssFeedDB().SelectAll());
            // The older Mapping.WebsiteDB gives an empty list where the newer classes give null,
            // and the inserts report zero rows.
            Assert.Empty(new Mapping.WebsiteDB().SelectAll());
            Assert.Equal(0, new WebsiteDB().Insert(new Website()));
            Assert.Equal(0, new RssFeedDB().Insert(new RssFeed()));
        }
    }
}
