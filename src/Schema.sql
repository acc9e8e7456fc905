CREATE TABLE PickListValues (PickListValueID INTEGER PRIMARY KEY AUTOINCREMENT, PickList_ID INTEGER, DisplayText TEXT, AuditSource TEXT);
CREATE TABLE Departments (DepartmentID INTEGER PRIMARY KEY AUTOINCREMENT, DepartmentName TEXT);
CREATE TABLE Personnel (PersonnelID INTEGER PRIMARY KEY AUTOINCREMENT, PersonnelBarcode TEXT, FirstName TEXT, LastName TEXT,
    SupervisorID INTEGER, JobTitleID INTEGER, DepartmentID INTEGER, ExcludeFromAssignments INTEGER);
