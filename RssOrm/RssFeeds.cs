/*
 * Adds in-memory sorting and prefix filtering to a list of feeds. Both helpers return null for an
 * empty list and a new list otherwise, leaving this one unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RssOrm
{
    public class RssFeeds : List<RssFeed>
    {
        public List<RssFeed> OrderByTitle()
        {
            if (this.Count > 0)
                return this.OrderBy(item => item.Title).ToList();
            else
                return null;
        }

        public List<RssFeed> SelectByTitle(string title)
        {
            if (this.Count > 0)
                return this.Where(item => item.Title.StartsWith(title)).ToList();
            else
                return null;
        }
    }
}
