-- PostgreSQL database as left by the first three migration cases (PersonalInfoChanges, the two IsDefault
-- columns): PersonalAddress without FullName and State, PersonalDocumentProcess without SearchText,
-- SearchIndex and ProjectId; one info, one address and one process of the example's user.
CREATE TABLE PersonalInfo (Id VARCHAR(36) PRIMARY KEY, AccountId VARCHAR(36) NOT NULL, WorkspaceId VARCHAR(36),
    FirstName VARCHAR(255) NOT NULL, LastName VARCHAR(255) NOT NULL,
    CreatedAt TIMESTAMP NOT NULL DEFAULT NOW(), UpdatedAt TIMESTAMP NOT NULL DEFAULT NOW());
CREATE TABLE PersonalAddress (Id VARCHAR(36) PRIMARY KEY, PersonalInfoId VARCHAR(36) NOT NULL REFERENCES PersonalInfo(Id),
    Address VARCHAR(255) NOT NULL, Country VARCHAR(50) NOT NULL, City VARCHAR(50) NOT NULL, PostalCode VARCHAR(20) NOT NULL,
    IsDefault BOOLEAN NOT NULL DEFAULT FALSE, CreatedAt TIMESTAMP NOT NULL DEFAULT NOW(), UpdatedAt TIMESTAMP NOT NULL DEFAULT NOW());
CREATE TABLE PersonalPhone (Id VARCHAR(36) PRIMARY KEY, PersonalInfoId VARCHAR(36) NOT NULL REFERENCES PersonalInfo(Id),
    PhoneNumber VARCHAR(50) NOT NULL, IsDefault BOOLEAN NOT NULL DEFAULT FALSE,
    CreatedAt TIMESTAMP NOT NULL DEFAULT NOW(), UpdatedAt TIMESTAMP NOT NULL DEFAULT NOW());
CREATE TABLE PersonalDocumentProcess (Id VARCHAR(36) PRIMARY KEY, AccountId VARCHAR(36) NOT NULL, WorkspaceId VARCHAR(36),
    ProcessType VARCHAR(50) NOT NULL, Status VARCHAR(50) NOT NULL, Documents JSONB NOT NULL, BlockedNote VARCHAR(256),
    CreatedAt TIMESTAMP NOT NULL DEFAULT NOW(), UpdatedAt TIMESTAMP NOT NULL DEFAULT NOW());
CREATE TABLE PersonalInfoChanges (Id VARCHAR(36) PRIMARY KEY, LinkedToId VARCHAR(36) NOT NULL, LinkedType VARCHAR(10) NOT NULL,
    ChangeType VARCHAR(50) NOT NULL, Processed BOOLEAN NOT NULL DEFAULT FALSE, CreatedAt TIMESTAMP NOT NULL DEFAULT NOW());
CREATE TABLE PersonalInfoMigrationHistory (MigrationKey VARCHAR(255) NOT NULL PRIMARY KEY, AppliedAt TIMESTAMP NOT NULL DEFAULT CURRENT_TIMESTAMP);
INSERT INTO PersonalInfoMigrationHistory (MigrationKey) VALUES ('20251122132000_add_PersonalInfoChangesTable'),
    ('20251122140000_add_PersonalAddress_IsDefault'), ('20251122140001_add_PersonalPhone_IsDefault');
INSERT INTO PersonalInfo (Id, AccountId, WorkspaceId, FirstName, LastName)
    VALUES ('cccccccc-0000-0000-0000-000000000001', 'aaaaaaaa-0000-0000-0000-000000000001', '33333333-3333-3333-3333-333333333333', 'Ana', 'Old');
INSERT INTO PersonalAddress (Id, PersonalInfoId, Address, Country, City, PostalCode, IsDefault)
    VALUES ('cccccccc-0000-0000-0000-000000000002', 'cccccccc-0000-0000-0000-000000000001', 'Old Street 1', 'US', 'Austin', '73301', TRUE);
INSERT INTO PersonalDocumentProcess (Id, AccountId, WorkspaceId, ProcessType, Status, Documents)
    VALUES ('cccccccc-0000-0000-0000-000000000003', 'aaaaaaaa-0000-0000-0000-000000000001', '33333333-3333-3333-3333-333333333333',
    'IdentityVerification', 'PendingSubmit',
    '[{"DocumentNumber":2,"Status":"InReview","Note":null,"Content":{"ContentType":"File","ContentFields":null,"FileUrl":"old/front.png","SecondaryFileUrl":"old/back.png"}}]');
