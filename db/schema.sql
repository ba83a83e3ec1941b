-- The tables and procedures that the library reads, in the plainest form the SQL Server
-- stand-in (stubs/SqlServer) runs. Batches are separated by GO.

-- Stores: Check_IsAll_Delguur looks for a design with an id of 0 or below.
CREATE TABLE tWarehouseDesign (
    design_id INT PRIMARY KEY,
    design_name NVARCHAR(100) NOT NULL
);
GO

-- Permissions of a user on a module (the module's namespace, lower case).
CREATE TABLE tUserPermission (
    user_id INT NOT NULL,
    module_path NVARCHAR(100) NOT NULL,
    is_can_edit BIT,
    is_can_delete BIT,
    is_can_print BIT,
    is_can_override BIT,
    is_can_see_cost BIT,
    is_only_can_insert BIT,
    is_can_repair_others BIT,
    PRIMARY KEY (user_id, module_path)
);
GO

CREATE PROCEDURE dbo.usp_get_user_permission_usr_pms @user_id INT, @path NVARCHAR(100)
AS
SELECT is_can_edit, is_can_delete, is_can_print, is_can_override, is_can_see_cost, is_only_can_insert, is_can_repair_others
FROM tUserPermission
WHERE user_id = @user_id AND module_path = @path;
GO

-- Whether the database's triggers are on; spSetTriggers switches them.
CREATE TABLE tTriggerState (
    is_enabled BIT NOT NULL,
    is_of_db BIT NOT NULL
);
INSERT INTO tTriggerState (is_enabled, is_of_db) VALUES (1, 0);
GO

CREATE PROCEDURE dbo.spSetTriggers @is_enable BIT, @is_of_db BIT = 0
AS
UPDATE tTriggerState SET is_enabled = @is_enable, is_of_db = @is_of_db;
GO

-- User manuals of a module form (namespace.form name); file_path is opened with the system's
-- viewer.
CREATE TABLE tUserManual (
    manual_id INT PRIMARY KEY,
    module_form NVARCHAR(200) NOT NULL,
    title NVARCHAR(200) NOT NULL,
    file_path NVARCHAR(500) NOT NULL
);
GO
