-- Stands in for the fax server's own database (catalog faxdb): the Documents table that rfimg2tif reads, used because no SQL Server runs here.
CREATE TABLE dbo.Documents
(
    handle int NOT NULL PRIMARY KEY
)
GO
