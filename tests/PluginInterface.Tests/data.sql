-- Test data on top of db/schema.sql.
CREATE TABLE tProduct (
    id INT PRIMARY KEY,
    IdStr NVARCHAR(20) NOT NULL,
    name NVARCHAR(100) NOT NULL,
    price DECIMAL(18,2) NOT NULL,
    weight FLOAT,
    added DATETIME
);
INSERT INTO tProduct VALUES (1, '1_1', 'Green tea', 2.50, 0.25, '2026-01-05 10:00:00');
INSERT INTO tProduct VALUES (2, '1_2', 'Black coffee', 7.25, 0.5, '2026-02-05 11:30:00');
INSERT INTO tProduct VALUES (3, '1_3', 'Milk', 1.20, 1.0, NULL);
INSERT INTO tWarehouseDesign VALUES (0, 'Every store');
INSERT INTO tWarehouseDesign VALUES (1, 'Main store');
INSERT INTO tUserPermission VALUES (7, 'shop', 1, 0, 1, 1, 0, 1, NULL);
INSERT INTO tUserManual VALUES (1, 'Shop.FSale', 'Selling', '/tmp/plugininterface-manual.sh');
INSERT INTO tUserManual VALUES (2, 'Shop.FSale', 'Returns', '/nonexistent/returns.pdf');
INSERT INTO tUserManual VALUES (3, 'Shop.FStock', 'Stock', '/nonexistent/stock.pdf');
GO
