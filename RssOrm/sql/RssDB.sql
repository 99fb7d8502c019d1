-- The RssDB schema: the tables that WebsiteDB and RssFeedDB read and write.
CREATE TABLE Website (
    WebsiteID int IDENTITY(1,1) PRIMARY KEY,
    Name nvarchar(100),
    LogoLink nvarchar(255),
    Link nvarchar(255)
);

CREATE TABLE RssFeed (
    RssFeedID int IDENTITY(1,1) PRIMARY KEY,
    Title nvarchar(200),
    Link nvarchar(255),
    Description nvarchar(1000),
    WebsiteID int NOT NULL,
    CategoryID int NULL
);
