-- The first rows: the first administrator (e-mail admin@dornevio.example, mobile 5550100001, password Admin@123,
-- stored encrypted as CommonLogic does), config values, countries and languages. Change them for production.
INSERT INTO Users (UserName, Email, Password, Mobile, RoleId, AddedBy, Status, CreatedDate, IsPasswordChange)
VALUES ('Administrator', 'PqUSD4zq0yiTiNxsxsoizWMp+7Ne9jFBnMTq3ci8Ubs=', 'Mq8Zo76K9kph8zAuOdS98w==', 'oEnGfaxuepBQNt5+fFvvYA==', 1, 0, 'Active', GETDATE(), 0)
GO
INSERT INTO Config (ConfigKey, ConfigValue) VALUES ('HOME_URL', 'https://portal.dornevio.example/')
GO
INSERT INTO Country (CountryName) VALUES ('Saudi Arabia'), ('United Arab Emirates'), ('Kuwait'), ('Qatar'), ('Bahrain'), ('Oman'), ('Egypt'), ('Jordan'), ('India'), ('Pakistan'), ('Philippines'), ('United Kingdom'), ('United States')
GO
INSERT INTO Language (LanguageName) VALUES ('Arabic'), ('English'), ('Urdu'), ('Hindi'), ('Tagalog'), ('French')
GO
