/*
 * Checks the importer base against a scratch SQLite database. The constructor seeds known rows,
 * defines eight columns over a four-row csv and loads the personnel. Each test then calls the
 * base's methods and reads results back through Personnel and PickListValues. The column lists,
 * csv reader, error log and connection string are static, so every test replaces them and tests
 * must not run in parallel. xUnit builds a new instance per test, so each test gets its own temp
 * database.
 */
using System;
using System.Collections;
using System.IO;
using Microsoft.Data.Sqlite;
using MyGeneration.dOOdads;
using TelreRo.Common;
using TelreRo.Common.Csv;
using TelreRo.TrainingManager.BLL;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelreRo.TrainingManager.BLL.Tests
{
    /// <summary>
    /// Each test imports into a fresh SQLite database holding the department Maintenance, the
    /// job title Mechanic (pick list 2) and the people John Smith (1001) and Ann Jones (1002).
    /// </summary>
    public class ImporterTests : BusinessEntityImporterBase
    {
        /// <summary>
        /// Row 2001 exercises trimming ("  Doe  "), a 5-character cut ("Janetta"), a quoted comma
        /// in the supervisor name and case-insensitive matches (" Welder ", "mAINTENANCE").
        /// "Electrician" meets the 8-character job-title limit, and No, Yes, false and 0 cover the
        /// Exclude forms.
        /// </summary>
        private const string Csv =
            "Badge,Last name,First name,Supervisor,Job title,Department,Exclude,Trainer\n" +
            "2001,  Doe  ,Janetta,\"Smith, John\", Welder ,mAINTENANCE,No,Someone\n" +
            "2002,Roe,Ann,,Welder,,Yes,\n" +
            "2003,Poe,Ed,,Mechanic,,false,\n" +
            "2004,Loe,Al,,Electrician,,0,\n";

        /// <summary>
        /// The error log's path sits next to the temp database, so tests can check whether the file
        /// exists or read its lines.
        /// </summary>
        private string logPath;

        public ImporterTests()
        {
            // GetTempFileName creates an empty file, which SQLite opens as a new database for the
            // schema script to fill.
            string path = Path.GetTempFileName();
            BusinessEntity.ConnectionString = "Data Source=" + path;
            Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Schema.sql")));
            // As first rows in their tables, Maintenance, Mechanic and John Smith are expected to
            // get ID 1, and Ann Jones ID 2.
            Execute("INSERT INTO Departments (DepartmentName) VALUES (@p0)", "Maintenance");
            Execute("INSERT INTO PickListValues (PickList_ID, DisplayText) VALUES (@p0, @p1)", 2, "Mechanic");
            Execute("INSERT INTO Personnel (PersonnelBarcode, FirstName, LastName) VALUES (@p0, @p1, @p2), (@p3, @p4, @p5)",
                "1001", "John", "Smith", "1002", "Ann", "Jones");
            logPath = path + ".errors.txt";
            ImportErrorLog = new FileInfo(logPath);

            SourceColumns = new ArrayList();
            DestinationColumns = new ArrayList();
            // Define takes explicit field numbers; these follow the header order, with Trainer as
            // column 7.
            Define(0, "Badge", "PersonnelBarcode", "System.String", 20, 0);
            Define(1, "Last name", "LastName", "System.String", 50, 0);
            // This limit of 5 is what should cut Janetta to Janet.
            Define(2, "First name", "FirstName", "System.String", 5, 0);
            Define(3, "Supervisor", "SupervisorID", "Supervisor", 0, 0);
            // A limit of 8 should cut Electrician to Electric; pick list 2 is the one seeded with
            // Mechanic.
            Define(4, "Job title", "JobTitleID", "PickList", 8, 2);
            Define(5, "Department", "DepartmentID", "Lookup", 50, 0);
            Define(6, "Exclude", "Exclude", "System.Boolean", 0, 0);
            Define(7, "Trainer", "TrainerID", "Trainer", 0, 0);
            // True drops the header line, leaving four records.
            CsvFile = new CachedCsvReader(new StringReader(Csv), true);
            // Called once the seed people are in the database, before any test resolves a
            // supervisor.
            LoadPersonnel();
        }

        [Fact]
        public void CopiesEachFieldOfTheRowByItsType()
        {
            // Adds the job titles the csv names but pick list 2 lacks before any row is copied, as
            // Program.Main does.
            AddMissingPickListValues(CsvFile);
            ImportAll();

            Personnel doe = Find("2001");
            Assert.Equal("Doe", doe.GetColumn("LastName"));
            Assert.Equal("Janet", doe.GetColumn("FirstName"));
            // "Smith, John" should resolve to PersonnelID 1; values read back as Int64 because
            // loaded columns take SQLite's integer type.
            Assert.Equal(1L, doe.GetColumn("SupervisorID"));
            // Welder is added after the seeded Mechanic, so it is expected to have ID 2.
            Assert.Equal(2L, doe.GetColumn("JobTitleID"));
            Assert.Equal(1L, doe.GetColumn("DepartmentID"));
            // "No" is expected as 0 and "Yes" as 1, while "false" and "0" also give 0.
            Assert.Equal(0L, doe.GetColumn("ExcludeFromAssignments"));
            Personnel roe = Find("2002");
            // An empty supervisor field leaves the column NULL.
            Assert.Equal(DBNull.Value, roe.GetColumn("SupervisorID"));
            Assert.Equal(1L, roe.GetColumn("ExcludeFromAssignments"));
            Assert.Equal(0L, Find("2003").GetColumn("ExcludeFromAssignments"));
            Assert.Equal(0L, Find("2004").GetColumn("ExcludeFromAssignments"));
            // No error log file is expected, so no field of these four rows may be logged.
            Assert.False(File.Exists(logPath));
        }

        [Fact]
        public void SkipsAndLogsFieldsThatAreNotFound()
        {
            // Replaces the column set with four fields over a headerless one-row csv whose
            // supervisor, department and license values match nothing seeded.
            SourceColumns = new ArrayList();
            DestinationColumns = new ArrayList();
            Define(0, "Badge", "PersonnelBarcode", "System.String", 20, 0);
            Define(1, "Supervisor", "SupervisorID", "Supervisor", 0, 0);
            Define(2, "Department", "DepartmentID", "Lookup", 50, 0);
            Define(3, "License", "LicenseTypeID", "PickList", 50, 1);
            CsvFile = new CachedCsvReader(new StringReader("3001,\"Nobody, Here\",Sales,Class Z\n"), false);
            int skipped = 0;
            // A named delegate lets the handler be removed afterwards; the static event would
            // otherwise keep counting in later tests.
            EventHandler count = delegate { skipped++; };
            FieldSkipped += count;

            AddMissingPickListValues(CsvFile);
            ImportAll();
            FieldSkipped -= count;

            // Three skips and three log lines in column order are expected, each line holding its
            // field's value.
            Assert.Equal(3, skipped);
            // The skipped supervisor is expected to leave the column NULL, while the row itself is
            // still saved.
            Assert.Equal(DBNull.Value, Find("3001").GetColumn("SupervisorID"));
            string[] log = File.ReadAllLines(logPath);
            Assert.Equal(3, log.Length);
            Assert.Contains("Nobody, Here", log[0]);
            Assert.Contains("Sales", log[1]);
            Assert.Contains("Class Z", log[2]);
        }

        [Fact]
        public void AddsEachMissingPickListValueOnce()
        {
            // These extra pick-list columns read file columns 1 and 2, the last and first names.
            Define(1, "License", "LicenseTypeID", "PickList", 50, 1);
            Define(2, "Reason", "ReasonID", "PickList", 50, 4);

            // Calling twice checks that values added by the first call are found by the second
            // instead of being added again.
            AddMissingPickListValues(CsvFile);
            AddMissingPickListValues(CsvFile);

            PickListValues values = new PickListValues();
            values.LoadAll();
            // Mechanic plus the two added job titles; no other rows are expected despite the extra
            // columns.
            Assert.Equal(3, values.RowCount);
            // Added values are expected to carry AuditSource "Import"; the seeded Mechanic has
            // none.
            values.Filter = "AuditSource = 'Import'";
            Assert.Equal(2, values.RowCount);
            // " Welder " should be stored trimmed, and "Electrician" cut to the job title's
            // 8-character limit.
            values.Filter = "PickList_ID = 2 AND DisplayText IN ('Welder', 'Electric')";
            Assert.Equal(2, values.RowCount);
        }

        [Fact]
        public void FindsPickListValueIDs()
        {
            AddMissingPickListValues(CsvFile);
            // Index 4 is the job-title definition, on pick list 2.
            DestinationFieldInfo jobTitle = (DestinationFieldInfo)DestinationColumns[4];

            // Mechanic was seeded first, so its ID is 1; an unknown value throws instead of
            // returning a default.
            Assert.Equal(1, GetPickListValue("Mechanic", jobTitle));
            Assert.Throws<MissingPickListException>(delegate { GetPickListValue("Plumber", jobTitle); });
        }

        [Fact]
        public void FindsPersonnelIDsByNumberOrName()
        {
            // A bare number matches a badge. A name may be "Last, First", "First Last" or "Last
            // First", with an optional trailing "(badge)", and surrounding spaces are ignored.
            Assert.Equal(2, getPersonnelID("1002"));
            Assert.Equal(1, getPersonnelID("Smith, John"));
            Assert.Equal(1, getPersonnelID("John Smith"));
            Assert.Equal(1, getPersonnelID("Smith John"));
            Assert.Equal(2, getPersonnelID("Jones, Ann (1002)"));
            Assert.Equal(1, getPersonnelID(" 1001 "));
            Assert.Equal(2, getPersonnelID(" Ann Jones"));
            // Blank input throws MissingPersonException, as does a first and last name taken from
            // different people.
            Assert.Throws<MissingPersonException>(delegate { getPersonnelID(" "); });
            Assert.Throws<MissingPersonException>(delegate { getPersonnelID("Ann Smith"); });
        }

        [Fact]
        public void FindsSourceColumnNumbersByLabel()
        {
            // The number is the label's position in the definitions, so Department gives 5 and an
            // unknown label gives -1.
            Assert.Equal(5, getSourceColumnNumber("Department"));
            Assert.Equal(-1, getSourceColumnNumber("Shoe size"));
        }

        [Fact]
        public void ClearsTheImportErrorLog()
        {
            ClearImportErrorLog();      //nothing to clear yet
            ExceptionLogger.Log("old error", ImportErrorLog);

            // Clearing an existing log is expected to delete the file, not just empty it.
            ClearImportErrorLog();

            Assert.False(File.Exists(logPath));
        }

        #region Helpers

        private static void Execute(string sql, params object[] values)
        {
            using (SqliteConnection connection = new SqliteConnection(BusinessEntity.ConnectionString))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                command.CommandText = sql;
                for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Unlike Program's AddColumn, the caller gives the field number, so a definition can point
        /// anywhere in the row; ForeignKey equals FieldName.
        /// </summary>
        private static void Define(int fieldNumber, string label, string name, string type, int maxLength, int pickListID)
        {
            SourceFieldInfo source = new SourceFieldInfo();
            source.FieldNumber = fieldNumber;
            DestinationFieldInfo destination = new DestinationFieldInfo();
            destination.FieldLabel = label;
            destination.FieldName = name;
            destination.ForeignKey = name;
            destination.FieldType = type;
            destination.MaxFieldLength = maxLength;
            destination.PickListID = pickListID;
            destination.SourceTable = "Departments";    //every lookup here is on the departments
            destination.SourceDisplayField = "DepartmentName";
            destination.SourceValueField = "DepartmentID";
            SourceColumns.Add(source);
            DestinationColumns.Add(destination);
        }

        /// <summary>
        /// Imports every record into a new person, as a caller does.
        /// </summary>
        private static void ImportAll()
        {
            while (CsvFile.ReadNextRecord())
            {
                Personnel person = new Personnel();
                // On a fresh entity AddNew loads only the table's columns, so Save inserts just
                // this one row.
                person.AddNew();
                CopyCsvRowToBusinessEntity(person);
                person.Save();
            }
        }

        /// <summary>
        /// Loads every person and filters to the badge, making that row current for GetColumn; with
        /// no match the current row is null and GetColumn throws.
        /// </summary>
        private static Personnel Find(string badge)
        {
            Personnel person = new Personnel();
            person.LoadAll();
            person.Filter = "PersonnelBarcode = '" + badge + "'";
            return person;
        }

        #endregion
    }
}
