-- Test data for the SQL Server stand-in, run when it starts.
CREATE TABLE Item (Id INTEGER PRIMARY KEY, Name NVARCHAR(50), Price DECIMAL(18,2));
INSERT INTO Item (Name, Price) VALUES ('Pen', 1.50);
CREATE TABLE Note (Id INTEGER PRIMARY KEY, Body NVARCHAR(50));
CREATE TABLE Color (Id INT, Name NVARCHAR(20));
INSERT INTO Color VALUES (1, 'Red');
INSERT INTO Color VALUES (2, 'Green');
INSERT INTO Color VALUES (3, 'Blue');
GO
CREATE PROCEDURE EchoParams @Text NVARCHAR(50) = NULL, @Int INT = NULL, @Big BIGINT = NULL,
    @Dec DECIMAL(18,2) = NULL, @Real REAL = NULL, @Float FLOAT = NULL, @When DATETIME = NULL,
    @Id UNIQUEIDENTIFIER = NULL, @Obj NVARCHAR(50) = NULL, @Flag BIT = NULL
AS
SELECT @Text, @Int, @Big, @Dec, @Real, @Float, @When, @Id, @Obj, @Flag;
GO
CREATE PROCEDURE SetCode @In INT = 0, @ErrorCode INT OUTPUT AS SET @ErrorCode = @In * 2;
GO
CREATE PROCEDURE Greet @Name NVARCHAR(50) OUTPUT AS SET @Name = 'Hello ' || @Name;
GO
CREATE PROCEDURE AddItem @Name NVARCHAR(50), @Result INT OUTPUT AS
INSERT INTO Item (Name) VALUES (@Name);
SET @Result = SCOPE_IDENTITY();
GO
CREATE PROCEDURE ItemName @Id INT, @Result NVARCHAR(50) OUTPUT AS
SET @Result = (SELECT Name FROM Item WHERE Id = @Id);
GO
CREATE PROCEDURE Pair @A INT OUTPUT, @Skip INT OUTPUT, @B INT OUTPUT AS
SET @A = 7;
SET @Skip = 8;
SET @B = 9;
GO
CREATE PROCEDURE Rename @output_Id INT OUTPUT, @output_Info VARCHAR(8000) OUTPUT AS
BEGIN
    UPDATE Item SET Name = @output_Info WHERE Id = @output_Id;
    SET @output_Info = 'renamed ' || @output_Info;
    SET @output_Id = @output_Id + 100;
    RETURN 5;
END
GO
CREATE PROCEDURE SetPrice @Id INT, @Price DECIMAL(18,2) AS UPDATE Item SET Price = @Price WHERE Id = @Id;
GO
CREATE PROCEDURE ItemById @Id INT AS SELECT Name, Price FROM Item WHERE Id = @Id;
GO
CREATE PROCEDURE ListItems @ErrorCode INT = NULL OUTPUT AS
SELECT Id, Name FROM Item ORDER BY Id;
SELECT COUNT(*) AS Total FROM Item;
SET @ErrorCode = 3;
