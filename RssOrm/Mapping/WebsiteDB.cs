/*
 * Reads rows of the Website table into Website objects through one SqlConnection and one
 * SqlCommand created per WebsiteDB instance. Each query method first sets the command text and
 * parameters. It then opens the connection and copies the WebsiteID, Name, LogoLink and Link
 * columns of each row. Finally it closes the reader and connection, so each call leaves the
 * connection closed for the next one. The command and reader are fields reused across calls, so
 * one instance should run only one query at a time.
 */
using RssOrm;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace RssOrm.Mapping
{
    public class WebsiteDB 
    {
        SqlConnection connection;
        SqlCommand command;
        SqlDataReader reader;

        /// <summary>
        /// The RSSORM_CONNECTION environment variable is used when set; otherwise the built-in SQL
        /// Server string with Windows authentication applies.
        /// </summary>
        private string connectionString = Environment.GetEnvironmentVariable("RSSORM_CONNECTION") ?? @"Data Source=dbserver.example\SQLEXPRESS;Initial Catalog=RssFeedDB;Integrated Security=True";

        /// <summary>
        /// Only builds the connection and command; nothing is opened until a query method runs.
        /// </summary>
        public WebsiteDB()
        {
            this.connection = new SqlConnection(connectionString);
            this.command = new SqlCommand();
            this.command.Connection = connection;
            
        }
        /// <summary>
        /// If opening or reading throws, the exception is caught and the returned list holds only
        /// the rows read before it, possibly none.
        /// </summary>
        public Websites SelectAll()
        {
            command.CommandText = "SELECT * FROM Website";
            command.Parameters.Clear();

            Websites websites = new Websites();
            try
            {
                command.Connection = connection;
                this.connection.Open();
                reader = command.ExecuteReader();
               

                while (reader.Read())
                { 
                    Website website = new Website();
                   

                    website.WebsiteID = (int)reader["WebsiteID"];
                    website.Name = reader["Name"].ToString();
                    website.LogoLink = reader["LogoLink"].ToString();
                    website.Link = reader["Link"].ToString();

                    websites.Add(website);

                   
                }

            }
            catch (Exception)
            {
                
                
            }
            finally
            {
                
                // Runs on success and failure alike, so the shared connection is closed again;
                // opening an already open SqlConnection would throw on the next call.
                if (reader != null) { reader.Close(); }
                if (this.connection.State == ConnectionState.Open) { this.connection.Close(); }

            }
            return websites;
        }
        
        /// <summary>
        /// Exact whole-value match on Name, unlike the in-memory Websites.SelectByName, which
        /// matches prefixes.
        /// </summary>
        public Websites SelectByName(string name)
        {
            command.CommandText = "SELECT * FROM Website WHERE Name = @Name";
            command.Parameters.Clear();
            // A null name is sent as DBNull, and under SQL Server's default ANSI_NULLS setting
            // Name = NULL matches no row, so the list comes back empty.
            command.Parameters.AddWithValue("@Name", (object)name ?? DBNull.Value);

            Websites websites = new Websites();
            try
            {
                command.Connection = connection;
                this.connection.Open();
                reader = command.ExecuteReader();
                while (reader.Read())
                {
                    Website website = new Website();

                    website.WebsiteID = (int)reader["WebsiteID"];
                    website.Name = reader["Name"].ToString();
                    website.LogoLink = reader["LogoLink"].ToString();
                    website.Link = reader["Link"].ToString();

                    websites.Add(website);




                }

            }
            catch (Exception)
            {
                
                
            }
            finally
            {
                
                if (reader != null) { reader.Close(); }
                if (this.connection.State == ConnectionState.Open) { this.connection.Close(); }
            }
                return websites;
        }

        public Website SelectByID(string id)
        {
            command.CommandText = "SELECT * FROM Website WHERE WebsiteID = @WebsiteID";
            command.Parameters.Clear();
            // The id string is compared with WebsiteID and converted by the server; a non-numeric
            // id makes the query fail, the error is caught and null is returned.
            command.Parameters.AddWithValue("@WebsiteID", (object)id ?? DBNull.Value);

            Websites websites = new Websites();
            try
            {
                command.Connection = connection;
                this.connection.Open();
                reader = command.ExecuteReader();
                while (reader.Read())
                {
                    Website website = new Website();

                    website.WebsiteID = (int)reader["WebsiteID"];
                    website.Name = reader["Name"].ToString();
                    website.LogoLink = reader["LogoLink"].ToString();
                    website.Link = reader["Link"].ToString();

                    websites.Add(website);

                   
                }

            }
            catch (Exception)
            {
                

                }
            finally
            {

                if (reader != null) { reader.Close(); }
                if (this.connection.State == ConnectionState.Open) { this.connection.Close(); }
            }

            // Only exactly one row yields a Website; zero rows, a failed query or duplicate IDs
            // all yield null.
            if (websites.Count() == 1)
            {
                return websites[0];
            }
            else
                return null;
        }
    }
}
