/*
 * Console entry point that drives a website data layer. Main runs only the read path: it loads
 * website 1, then fetches that site's feeds by passing the loaded object back to the same
 * WebsiteDB. The insert, select, update and delete helpers are never called from Main. Each of
 * them creates its own WebsiteDB and works on fixed records.
 */
using System;
using RssOrm;

namespace Test
{
    class Program
    {
        static void Main(string[] args)
        {
            // Only this read routine runs; the other helpers take effect only if called here.
            ReadWithChilds();
        }
        private static void ReadWithChilds()
        {
            WebsiteDB wDB = new WebsiteDB();
            Website w = wDB.SelectByID(1);
            // Feeds come from a second call that takes the website just read, so SelectByID must
            // run first.
            w.RssFeeds = wDB.SelectRssFeedsChilds(w);
        }
        public static void Insert()
        {
            WebsiteDB wDB = new WebsiteDB();
            Website w = new Website();
            w.Name = "YNET";
            w.Link = "http://www.ynet.co.il";
            w.LogoLink = "http://www.ynet.co.il/images/CENTRAL_logo.gif";
            wDB.Insert(w);

            // A fresh Website is created after each insert, so every Insert call gets its own
            // object.
            w = new Website();
            w.Name = "Walla";
            w.Link = "http://www.walla.co.il";
            w.LogoLink = " http://msc.wcdn.co.il/archive/1459067-35.jpg";
            wDB.Insert(w);

          
            w = new Website();
            w.Name = "CNN";
            w.Link = "http://www.cnn.com";
            w.LogoLink = " http://msc.wcdn.co.il/archive/1459067-35.jpg";
            wDB.Insert(w);

        }
        public static void Select()
        {
            WebsiteDB wDB = new WebsiteDB();
            Websites ws = wDB.SelectAll();
            // Sorting returns a new list, so the list is printed in name order.
            foreach (Website w in ws.OrderByName())
            {
                Console.WriteLine(w.Name);
            }
        }
        public static void Update()
        {
            WebsiteDB wDB = new WebsiteDB();
            Website w = wDB.SelectByID(4);
            // Only Name and Link are changed on the object read for record 4 before it is passed
            // to Update.
            w.Name = "Test";
            w.Link = "http://www.test.co.il";
            wDB.Update(w);
        }
        public static void Delete()
        {
            WebsiteDB wDB = new WebsiteDB();
            // Delete takes a loaded object rather than an ID, so record 5 is read first.
            Website w = wDB.SelectByID(5);
            wDB.Delete(w);
        }

    }
}
