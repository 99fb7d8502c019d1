-- Sample rows: the sites that Program.Insert names (YNET is WebsiteID 1) and feeds of website 1.
INSERT INTO Website (Name, LogoLink, Link) VALUES ('YNET', 'http://www.ynet.co.il/images/CENTRAL_logo.gif', 'http://www.ynet.co.il');
INSERT INTO Website (Name, LogoLink, Link) VALUES ('Walla', 'http://msc.wcdn.co.il/archive/1459067-35.jpg', 'http://www.walla.co.il');
INSERT INTO Website (Name, LogoLink, Link) VALUES ('CNN', 'http://msc.wcdn.co.il/archive/1459067-35.jpg', 'http://www.cnn.com');

INSERT INTO RssFeed (Title, Link, Description, WebsiteID, CategoryID) VALUES ('News', 'http://www.ynet.co.il/rss/news.xml', 'Latest news', 1, 1);
INSERT INTO RssFeed (Title, Link, Description, WebsiteID, CategoryID) VALUES ('Sport', 'http://www.ynet.co.il/rss/sport.xml', 'Sport news', 1, 2);
INSERT INTO RssFeed (Title, Link, Description, WebsiteID, CategoryID) VALUES ('Culture', 'http://www.ynet.co.il/rss/culture.xml', 'Culture and arts', 1, NULL);
