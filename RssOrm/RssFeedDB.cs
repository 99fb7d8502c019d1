/*
 * Reads and writes rows of the RssFeed table through one SqlConnection and one SqlCommand that
 * every call on an instance reuses. Query methods set CommandText, and sometimes parameters, then
 * call Select, which opens the connection, runs the reader and hands it to CreateModel to build an
 * RssFeeds list. Insert, Update and Delete pass SQL text to SaveChanges, which opens, executes and
 * closes. Because the command, its parameter collection and the reader are shared fields, calls on
 * one instance must not overlap. Every exception is swallowed, so a failure shows up as null or 0.
 */
using System;
using System.Linq;
using System.Text;
using System.Data.SqlClient;

namespace RssOrm
{
    public class RssFeedDB
    {
        SqlConnection connection;
        SqlCommand command;
        SqlDataReader reader;
        /// <summary>
        /// Taken from the RSSORM_CONNECTION environment variable when it is set, else the built-in
        /// string; it is read once, when the instance is constructed.
        /// </summary>
        string connectionString = Environment.GetEnvironmentVariable("RSSORM_CONNECTION") ?? @"Data Source=dbhost.example\SQLEXPRESS;Initial Catalog=RssDB;Integrated Security=True";

        /// <summary>
        /// The connection is created here but not opened; each Select or SaveChanges opens it and
        /// closes it again.
        /// </summary>
        public RssFeedDB()  // constructor
        {
            connection = new SqlConnection(connectionString);

            command = new SqlCommand();
            command.Connection = connection;
        }

        /// <summary>
        /// Select all RssFeeds from DB (RssFeed table) 
        /// </summary>
        /// <returns>RssFeeds</returns>
        public RssFeeds SelectAll()
        {
            command.CommandText = "SELECT * FROM RssFeed";
            return Select();
        }

        /// <summary>
        /// Select RssFeed by title
        /// </summary>
        /// <param name="title">The title of RssFeed</param>
        /// <returns>RssFeeds</returns>
        public RssFeeds SelectByTitle(string title)
        {
            command.CommandText = "SELECT * FROM RssFeed WHERE Title = @Title";
            command.Parameters.Clear();
            // A null title is sent as an empty string, so it matches rows whose Title is empty,
            // not rows where Title is NULL.
            command.Parameters.AddWithValue("@Title", title ?? string.Empty);
            return Select();
        }

        /// <summary>
        /// Select RssFeed by ID
        /// </summary>
        /// <param name="id">The ID of RssFeed</param>
        /// <returns>RssFeed</returns>
        public RssFeed SelectByID(string id)
        {
            command.CommandText = "SELECT * FROM RssFeed WHERE RssFeedID = @RssFeedID";
            command.Parameters.Clear();
            // The id goes in as a string parameter and SQL Server converts it for the comparison
            // with the int column; a non-numeric id makes the query throw, which Select turns into
            // null.
            command.Parameters.AddWithValue("@RssFeedID", id ?? string.Empty);
            var result = Select();
            // Zero rows, several rows or a failed query all give null; only an exact single match
            // is returned.
            if (result != null && result.Count() == 1)
                return result[0];
            else
                return null;
        }

        /// <summary>
        /// Select parent Website object for selected RssFeed
        /// </summary>
        /// <param name="feed">Selected RssFeed object</param>
        /// <returns>Website</returns>
        public Website SelectParentWebsite(RssFeed feed)
        {
            // Uses a separate WebsiteDB with its own connection; the result is not stored in
            // feed.Website.
            WebsiteDB db = new WebsiteDB();
            return db.SelectByID(feed.WebsiteID);
        }

        /// <summary>
        /// Select RssFeeds of the given Website
        /// </summary>
        /// <param name="website">The parent Website</param>
        /// <returns>RssFeeds, or null if there are none</returns>
        public RssFeeds SelectByWebSite(Website website)
        {
            // website is read outside any try, so a null argument throws NullReferenceException
            // before a query runs.
            command.CommandText = string.Format("SELECT * FROM RssFeed WHERE WebsiteID = {0}", website.WebsiteID);
            var result = Select();

            // Unlike SelectAll, an empty result becomes null, which is why
            // WebsiteDB.SelectRssFeedsChilds tests for null.
            if (result != null && result.Count() > 0)
                return result;
            else
                return null;
        }

        /// <summary>
        /// Select and create model of RssFeeds
        /// </summary>
        /// <returns>RssFeeds</returns>
        private RssFeeds Select()
        {
            // Stays null if anything in the try throws, because the empty catch swallows it; a
            // successful query with no rows yields an empty list instead.
            RssFeeds result = null;

            try
            {
                command.Connection = connection;
                connection.Open();
                reader = command.ExecuteReader();
                result = CreateModel();
            }
            catch (Exception)
            {
            }
            finally
            {
                // reader is a field and still holds the previous call's reader if ExecuteReader
                // failed, so this may close one already closed.
                if (reader != null)
                    reader.Close();
                // Leaving the shared connection closed matters because the next Open would throw
                // on a connection that is still open.
                if (connection.State == System.Data.ConnectionState.Open)
                    connection.Close();
            }
            return result;
        }

        /// <summary>
        /// Creates model of RssFeeds
        /// </summary>
        /// <returns>RssFeeds</returns>
        private RssFeeds CreateModel()
        {
            // Consumes every remaining row of the shared reader, so Select must have called
            // ExecuteReader first.
            RssFeeds result = new RssFeeds();
            while (reader.Read())
            {
                RssFeed item = new RssFeed();
                // These casts need non-null int columns; a NULL RssFeedID or WebsiteID throws
                // InvalidCastException, and Select then returns null for the whole query.
                item.RssFeedID = (int)reader["RssFeedID"];
                // ToString on a NULL text column gives an empty string, because DBNull.ToString
                // returns empty.
                item.Title = reader["Title"].ToString();
                item.Link = reader["Link"].ToString();
                item.Description = reader["Description"].ToString();
                item.WebsiteID = (int)reader["WebsiteID"];
                // When CategoryID is DBNull the property keeps its default null.
                if (reader["CategoryID"] != DBNull.Value)
                    item.CategoryID = (int?)reader["CategoryID"];

                result.Add(item);
            }

            return result;
        }

        /// <summary>
        /// Insert new RssFeed 
        /// </summary>
        /// <param name="rssfeed">New RssFeed object</param>
        /// <returns>Count of new rows</returns>
        public int Insert(RssFeed rssfeed)
        {
            StringBuilder query = new StringBuilder();
            query.Append("INSERT INTO RssFeed (Title, Link, Description, WebsiteID, CategoryID) VALUES (@Title, @Link, @Description, @WebsiteID, @CategoryID) ");
            // Clearing drops parameters left on the shared command by an earlier select or save.
            command.Parameters.Clear();
            command.Parameters.AddWithValue("@Title", rssfeed.Title ?? string.Empty);
            command.Parameters.AddWithValue("@Link", rssfeed.Link ?? string.Empty);
            command.Parameters.AddWithValue("@Description", rssfeed.Description ?? string.Empty);
            command.Parameters.AddWithValue("@WebsiteID", rssfeed.WebsiteID);
            // The cast to object lets ?? yield DBNull.Value, which is how ADO.NET sends SQL NULL
            // when CategoryID has no value.
            command.Parameters.AddWithValue("@CategoryID", (object)rssfeed.CategoryID ?? DBNull.Value);
            return SaveChanges(query.ToString());
        }

        /// <summary>
        /// Update RssFeed x
        /// </summary>
        /// <param name="rssfeed">Update Value x</param>
        /// <returns>Count of new rows</returns>
        public int Update(RssFeed rssfeed)
        {
            StringBuilder query = new StringBuilder();
            query.Append("UPDATE RssFeed SET Title=@Title, Link=@Link, Description =@Description, WebsiteID=@WebsiteID, CategoryID =@CategoryID  WHERE RssFeedID = @RssFeedID");
            command.Parameters.Clear();
            command.Parameters.AddWithValue("@Title", rssfeed.Title ?? string.Empty);
            command.Parameters.AddWithValue("@Link", rssfeed.Link ?? string.Empty);
            command.Parameters.AddWithValue("@Description", rssfeed.Description ?? string.Empty);
            command.Parameters.AddWithValue("@WebsiteID", rssfeed.WebsiteID);
            command.Parameters.AddWithValue("@CategoryID", (object)rssfeed.CategoryID ?? DBNull.Value);
            // RssFeedID only picks the row in WHERE and is never changed; an ID matching no row
            // updates nothing and returns 0.
            command.Parameters.AddWithValue("@RssFeedID", rssfeed.RssFeedID);
            return SaveChanges(query.ToString());
        }

        /// <summary>
        /// Delete RssFeed by Object
        /// </summary>
        /// <param name="rssfeed">Delete model RssFeed</param>
        /// <returns>Count of new rows</returns>
        public int Delete(RssFeed rssfeed)
        {
            StringBuilder query = new StringBuilder();
            // Returns 1 when a row with this RssFeedID existed, and 0 when none did or the
            // statement failed.
            query.AppendFormat("DELETE FROM RssFeed WHERE RssFeedID = {0}", rssfeed.RssFeedID);
            return SaveChanges(query.ToString());
        }

        /// <summary>
        /// Saves changes in DB
        /// </summary>
        /// <param name="command_text">Command like Insert, Update, Delete</param>
        /// <returns>Count of new/changed rows</returns>
        private int SaveChanges(string command_text)
        {
            // Stays 0 when Open or ExecuteNonQuery throws, so 0 means either no affected rows or a
            // failure.
            int result = 0;
            try
            {
                command.CommandText = command_text;
                connection.Open();
                result = command.ExecuteNonQuery();
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs even after a failed Open; closing a connection that never opened does
                // nothing, so the instance stays usable.
                connection.Close();
            }
            return result;
        }
    }
}
