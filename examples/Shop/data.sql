-- The example's small data set, on top of db/schema.sql.
CREATE TABLE tProduct (
    id INT PRIMARY KEY,
    IdStr NVARCHAR(20) NOT NULL,
    name NVARCHAR(100) NOT NULL,
    code NVARCHAR(20) NOT NULL,
    price DECIMAL(18,2) NOT NULL
);
INSERT INTO tProduct VALUES (1, '1_1', 'Ногоон цай', 'T-100', 3500);
INSERT INTO tProduct VALUES (2, '1_2', 'Хар кофе', 'C-200', 7250.50);
INSERT INTO tProduct VALUES (3, '1_3', 'Сүү 1л', 'M-300', 2800);
INSERT INTO tProduct VALUES (4, '1_4', 'Талх', 'B-400', 1900);
INSERT INTO tWarehouseDesign VALUES (1, 'Төв дэлгүүр');
INSERT INTO tUserPermission VALUES (1, 'shop', 1, 1, 1, 0, 1, 0, 1);
INSERT INTO tUserManual VALUES (1, 'Shop.FSale', 'Борлуулалт', 'README.md');
GO
