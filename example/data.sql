-- The example's data, run by the SQL Server stand-in when it starts.
CREATE TABLE Color (Id INT, Name NVARCHAR(20));
INSERT INTO Color VALUES (1, 'Red');
INSERT INTO Color VALUES (2, 'Green');
INSERT INTO Color VALUES (3, 'Blue');
CREATE TABLE Item (Id INT, Name NVARCHAR(50), Price DECIMAL(18,2), ColorId INT);
INSERT INTO Item VALUES (1, 'Pen', 1.50, 3);
INSERT INTO Item VALUES (2, 'Ink', 12.25, 1);
INSERT INTO Item VALUES (3, 'Pad', 4.00, 2);
