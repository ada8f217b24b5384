-- Stand-in of the DNN platform: the host's own tables and seed (host GUID, users of portal 0, profile properties and values).
CREATE SCHEMA IF NOT EXISTS dbo;

CREATE TABLE dbo.HostSettings (SettingName varchar(50) PRIMARY KEY, SettingValue text);
CREATE TABLE dbo.Users (UserID serial PRIMARY KEY, PortalID int NOT NULL, Username varchar(100) NOT NULL,
    IsSuperUser boolean NOT NULL DEFAULT false, IsDeleted boolean NOT NULL DEFAULT false);
CREATE TABLE dbo.UserRoles (UserID int NOT NULL, RoleName varchar(50) NOT NULL);
CREATE TABLE dbo.ProfilePropertyDefinition (PropertyDefinitionID serial PRIMARY KEY, PortalID int NOT NULL,
    PropertyName varchar(50) NOT NULL, ViewOrder int NOT NULL);
CREATE TABLE dbo.UserProfile (UserID int NOT NULL, PropertyDefinitionID int NOT NULL, PropertyValue text,
    PRIMARY KEY (UserID, PropertyDefinitionID));

INSERT INTO dbo.HostSettings VALUES ('GUID', gen_random_uuid()::text);
INSERT INTO dbo.Users (UserID, PortalID, Username, IsSuperUser) VALUES
    (1, 0, 'admin', true), (2, 0, 'alice', false), (3, 0, 'bob', false), (4, 0, 'carol', false);
SELECT setval('dbo.users_userid_seq', 4);
INSERT INTO dbo.UserRoles VALUES (1, 'Administrators'), (2, 'Registered Users'), (3, 'Registered Users'), (4, 'Registered Users');
INSERT INTO dbo.ProfilePropertyDefinition (PropertyDefinitionID, PortalID, PropertyName, ViewOrder) VALUES
    (1, 0, 'FirstName', 1), (2, 0, 'LastName', 2), (3, 0, 'Telephone', 3), (4, 0, 'City', 4);
SELECT setval('dbo.profilepropertydefinition_propertydefinitionid_seq', 4);
INSERT INTO dbo.UserProfile VALUES
    (1, 1, 'Ada'), (1, 2, 'Admin'), (1, 3, '555-0100'), (1, 4, 'London'),
    (2, 1, 'Alice'), (2, 2, 'Smith'), (2, 3, '555-0101'), (2, 4, 'Paris'),
    (3, 1, 'Bob'), (3, 2, 'Jones'), (3, 3, '555-0102'),
    (4, 1, 'Carol'), (4, 2, 'White'), (4, 4, 'Rome');
