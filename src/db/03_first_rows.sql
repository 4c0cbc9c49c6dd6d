-- The first rows: the first administrator (e-mail admin@dornevio.example, mobile 5550100001, password Admin@123,
-- stored encrypted as CommonLogic does), config values, the Zoho Books authentication, countries and languages.
-- Change them for production.
INSERT INTO Users (UserName, Email, Password, Mobile, RoleId, AddedBy, Status, CreatedDate, IsPasswordChange)
VALUES ('Administrator', 'PqUSD4zq0yiTiNxsxsoizWMp+7Ne9jFBnMTq3ci8Ubs=', 'Mq8Zo76K9kph8zAuOdS98w==', 'oEnGfaxuepBQNt5+fFvvYA==', 1, 0, 'Active', GETDATE(), 0)
GO
INSERT INTO Config (ConfigKey, ConfigValue) VALUES ('HOME_URL', 'https://portal.dornevio.example/')
GO
-- Zoho Books: the OAuth client, its refresh token and the organization (placeholders to replace in production); a
-- TokenValidTime in the past makes the first Zoho call refresh the access token.
INSERT INTO ZohoAuthentication (GrantType, ClientID, ClientSecret, RefreshToken, AccessToken, TokenValidTime, OrganizationId)
VALUES ('refresh_token', 'CHANGE_ME_CLIENT_ID', 'CHANGE_ME_CLIENT_SECRET', 'CHANGE_ME_REFRESH_TOKEN', '', '2000-01-01 00:00:00', 'CHANGE_ME_ORGANIZATION_ID')
GO
INSERT INTO Country (CountryName) VALUES ('Saudi Arabia'), ('United Arab Emirates'), ('Kuwait'), ('Qatar'), ('Bahrain'), ('Oman'), ('Egypt'), ('Jordan'), ('India'), ('Pakistan'), ('Philippines'), ('United Kingdom'), ('United States')
GO
INSERT INTO Language (LanguageName) VALUES ('Arabic'), ('English'), ('Urdu'), ('Hindi'), ('Tagalog'), ('French')
GO
