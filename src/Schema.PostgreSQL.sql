-- Schema of the module for PostgreSQL (databaseOwner dbo, objectQualifier empty). Safe to run again.
CREATE SCHEMA IF NOT EXISTS dbo;

CREATE TABLE IF NOT EXISTS dbo.Fusion_EUP_GlobalOptions (
    SettingName varchar(100) PRIMARY KEY,
    SettingValue text
);

CREATE TABLE IF NOT EXISTS dbo.Fusion_EUP_ProfilesAllowed (
    AllowedProfileId serial PRIMARY KEY,
    PropertyDefinitionId int NOT NULL
);

CREATE TABLE IF NOT EXISTS dbo.Fusion_EUP_LicenseDomains (
    DomainLicId serial PRIMARY KEY,
    Domain text,
    LastCheck text,
    DomainStatus text
);

CREATE OR REPLACE FUNCTION dbo.Fusion_EUP_LicenseDomainsAdd(pDomain text, pLastCheck text, pDomainStatus text) RETURNS int AS $$
    INSERT INTO dbo.Fusion_EUP_LicenseDomains (Domain, LastCheck, DomainStatus) VALUES (pDomain, pLastCheck, pDomainStatus) RETURNING DomainLicId;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION dbo.Fusion_EUP_LicenseDomainsUpdate(pDomainLicId int, pDomain text, pLastCheck text, pDomainStatus text) RETURNS void AS $$
    UPDATE dbo.Fusion_EUP_LicenseDomains SET Domain = pDomain, LastCheck = pLastCheck, DomainStatus = pDomainStatus WHERE DomainLicId = pDomainLicId;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION dbo.Fusion_EUP_LicenseDomainsDelete(pDomainLicId int) RETURNS void AS $$
    DELETE FROM dbo.Fusion_EUP_LicenseDomains WHERE DomainLicId = pDomainLicId;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION dbo.Fusion_EUP_LicenseDomainsGet(pDomainLicId int) RETURNS SETOF dbo.Fusion_EUP_LicenseDomains AS $$
    SELECT * FROM dbo.Fusion_EUP_LicenseDomains WHERE DomainLicId = pDomainLicId;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION dbo.Fusion_EUP_LicenseDomainsCountAll() RETURNS int AS $$
    SELECT count(*)::int FROM dbo.Fusion_EUP_LicenseDomains;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION dbo.Fusion_EUP_LicenseDomainsGetAll() RETURNS SETOF dbo.Fusion_EUP_LicenseDomains AS $$
    SELECT * FROM dbo.Fusion_EUP_LicenseDomains ORDER BY DomainLicId;
$$ LANGUAGE sql;
