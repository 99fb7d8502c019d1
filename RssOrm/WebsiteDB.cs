using System;
using System.Linq;
using System.Text;
using System.Data.SqlClient;

namespace RssOrm
{
    /// <summary>
    /// Data access for the Website table. It shares one connection and one command across all
    /// calls, like RssFeedDB.
    /// </summary>
    public class WebsiteDB
    {
        SqlConnection connection;
        SqlCommand command;
        SqlDataReader reader;
        string connectionString = Environment.GetEnvironmentVariable("RSSORM_CONNECTION") ?? @"Data Source=dbhost.example\SQLEXPRESS;Initial Catalog=RssDB;Integrated Security=True";

        public WebsiteDB()  // constructor
        {
            connection = new SqlConnection(connectionString);

            command = new SqlCommand();
            command.Connection = connection;
        }

        /// <summary>
        /// Select all Websites from DB (Website table) 
        /// </summary>
        /// <returns>Websites</returns>
        public Websites SelectAll()
        {
            command.CommandText = "SELECT * FROM Website";
            return Select();
        }

        /// <summary>
        /// Select Website by name
        /// </summary>
        /// <param name="name">The name of Website</param>
        /// <returns>Websites</returns>
        public Websites SelectByName(string name)
        {
            command.CommandText = "SELECT * FROM Website WHERE Name = @Name";
            command.Parameters.Clear();
            // A null name is sent as an empty string, so it matches only empty names.
            command.Parameters.AddWithValue("@Name", name ?? string.Empty);
            return Select();
        }

        /// <summary>
        /// Select the Website by ID
        /// </summary>
        /// <param name="id">The ID of Website</param>
        /// <returns>Website</returns>
        public Website SelectByID(int id)
        {
            // The int id is formatted straight into the SQL text.
            command.CommandText = string.Format("SELECT * FROM Website WHERE WebsiteID = {0}", id);
            var result = Select();
            // Returns null unless exactly one row is found; a failed query also gives null.
            if (result != null && result.Count() == 1)
                return result[0];
            else
                return null;
        }

        /// <summary>
        /// Select childs RssFeds for selected website
        /// </summary>
        /// <param name="website">Seleceted websit object</param>
        /// <returns>RssFeeds</returns>
        public RssFeeds SelectRssFeedsChilds(Website website)
        {
            // Loads the feeds through a new RssFeedDB, then links each one back to the same
            // Website instance.
            RssFeedDB db = new RssFeedDB();
            RssFeeds listFeed = db.SelectByWebSite(website);

            // SelectByWebSite returns null for no feeds, so the result here is null rather than
            // empty in that case.
            if (listFeed != null)
            {
                for (int i = 0; i < listFeed.Count(); i++)
                {
                    listFeed[i].Website = website;
                }
            }
            return listFeed;
        }

        /// <summary>
        /// Select and create model of Websites
        /// </summary>
        /// <returns>Websites</returns>
        private Websites Select()
        {
            // Stays null if opening, executing or reading throws, because the exception is caught.
            Websites result = null;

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
                // The reader is closed first, then the connection, but only if it actually opened.
                if (reader != null)
                    reader.Close();
                if (connection.State == System.Data.ConnectionState.Open)
                    connection.Close();
            }
            return result;
        }

        /// <summary>
        /// Creates model of Websites
        /// </summary>
        /// <returns>Websites</returns>
        private Websites CreateModel()
        {
            // Empty list, not null, when no rows match.
            Websites result = new Websites();
            while (reader.Read())
            {
                Website item = new Website();
                // The cast throws on a NULL WebsiteID; Select then returns null for the whole
                // query.
                item.WebsiteID = (int)reader["WebsiteID"];
                // NULL text columns become "" through DBNull.ToString.
                item.Name = reader["Name"].ToString();
                item.LogoLink = reader["LogoLink"].ToString();
                item.Link = reader["Link"].ToString();

                result.Add(item);
            }

            return result;
        }

        /// <summary>
        /// Insert new Website 
        /// </summary>
        /// <param name="website">New Website object</param>
        /// <returns>Count of new rows</returns>
        public int Insert(Website website)
        {
            StringBuilder query = new StringBuilder();
            query.Append("INSERT INTO Website (Name, LogoLink, Link) VALUES (@Name, @LogoLink, @Link) ");
            command.Parameters.Clear();
            // Null fields are stored as empty strings, never as SQL NULL.
            command.Parameters.AddWithValue("@Name", website.Name ?? string.Empty);
            command.Parameters.AddWithValue("@LogoLink", website.LogoLink ?? string.Empty);
            command.Parameters.AddWithValue("@Link", website.Link ?? string.Empty);
            return SaveChanges(query.ToString());
        }

        /// <summary>
        /// Update Website x
        /// </summary>
        /// <param name="website">Update Value x</param>
        /// <returns>Count of new rows</returns>
        public int Update(Website website)
        {
            StringBuilder query = new StringBuilder();
            query.Append("UPDATE Website SET Name=@Name, LogoLink=@LogoLink, Link =@Link WHERE WebsiteID = @WebsiteID");
            command.Parameters.Clear();
            command.Parameters.AddWithValue("@Name", website.Name ?? string.Empty);
            command.Parameters.AddWithValue("@LogoLink", website.LogoLink ?? string.Empty);
            command.Parameters.AddWithValue("@Link", website.Link ?? string.Empty);
            // Only the row whose WebsiteID matches is updated; 0 rows are reported when none
            // matches.
            command.Parameters.AddWithValue("@WebsiteID", website.WebsiteID);
            return SaveChanges(query.ToString());
        }

        /// <summary>
        /// Delete Website by Object
        /// </summary>
        /// <param name="website">Delete model Website</param>
        /// <returns>Count of new rows</returns>
        public int Delete(Website website)
        {
            StringBuilder query = new StringBuilder();
            // Only WebsiteID is used. Any RssFeed rows that point at this site are not touched
            // here.
            query.AppendFormat("DELETE FROM Website WHERE WebsiteID = {0}", website.WebsiteID);
            return SaveChanges(query.ToString());
        }

        /// <summary>
        /// Saves changes in DB
        /// </summary>
        /// <param name="command_text">Command like Insert, Update, Delete</param>
        /// <returns>Count of new/changed rows</returns>
        private int SaveChanges(string command_text)
        {
            // Stays 0 when Open or execution throws, so 0 covers both no rows affected and a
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
                connection.Close();
            }
            return result;
        }
    }
}
