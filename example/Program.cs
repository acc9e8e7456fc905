/*
 * Imports a personnel csv into a SQLite training database from the command line. Main creates the
 * database when its file is absent, then sets the importer base's static error log, csv reader and
 * column lists. It adds missing pick-list values, then copies each record into a new Personnel row
 * and saves it. The columns must be defined before any import call, because field numbers come
 * from definition order. Skipped fields are counted through an event, and the error log is echoed
 * at the end.
 */
using System;
using System.Collections;
using System.IO;
using Microsoft.Data.Sqlite;
using MyGeneration.dOOdads;
using TelreRo.Common.Csv;
using TelreRo.TrainingManager.BLL;

namespace TelreRo.TrainingManager.Example
{
    /// <summary>
    /// Imports a personnel csv file into a training database: Example DATABASE CSVFILE.
    /// </summary>
    public class PersonnelImporter : BusinessEntityImporterBase
    {
        private static int skippedFields;

        public static int Main(string[] args)
        {
            // Wrong arguments give exit code 1; a finished import returns 0 even when fields were
            // skipped.
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: Example DATABASE CSVFILE");
                return 1;
            }
            // Checked before any connection opens, because opening a SQLite connection creates a
            // missing file.
            bool newDatabase = !File.Exists(args[0]);
            BusinessEntity.ConnectionString = "Data Source=" + args[0];
            if (newDatabase)
            {
                CreateDatabase();
            }

            // The log sits beside the csv, so staff.csv gives staff.csv.errors.txt; clearing it
            // first means only this run's errors are printed.
            ImportErrorLog = new FileInfo(args[1] + ".errors.txt");
            ClearImportErrorLog();
            CsvFile = new CachedCsvReader(new StreamReader(args[1]), true);
            SourceColumns = new ArrayList();
            DestinationColumns = new ArrayList();
            // Order matters: each call takes the next field number, so these definitions match the
            // csv's columns 0 to 6.
            AddColumn("Badge", "PersonnelBarcode", "System.String", 20, 0, null);
            AddColumn("Last name", "LastName", "System.String", 50, 0, null);
            AddColumn("First name", "FirstName", "System.String", 50, 0, null);
            AddColumn("Supervisor", "SupervisorID", "Supervisor", 0, 0, null);
            // Job titles go to pick list 2; values that the file names but the list lacks are
            // added before the loop.
            AddColumn("Job title", "JobTitleID", "PickList", 50, 2, null);
            AddColumn("Department", "DepartmentID", "Lookup", 50, 0, "Departments");
            AddColumn("Exclude", "Exclude", "System.Boolean", 0, 0, null);
            FieldSkipped += delegate { skippedFields++; };

            AddMissingPickListValues(CsvFile);
            int imported = 0;
            while (CsvFile.ReadNextRecord())
            {
                Personnel person = new Personnel();
                // On a fresh entity AddNew loads only the column layout, so Save inserts just this
                // one row.
                person.AddNew();
                CopyCsvRowToBusinessEntity(person);
                person.Save();
                LoadPersonnel();    //later rows may name this person as their supervisor
                imported++;
            }

            Console.WriteLine(imported + " records imported, " + skippedFields + " fields skipped.");
            // ExceptionLogger.Log refreshes this FileInfo after each append, so Exists reflects
            // errors logged during the run.
            if (ImportErrorLog.Exists)
            {
                foreach (string line in File.ReadAllLines(ImportErrorLog.FullName))
                {
                    Console.WriteLine(line);
                }
            }
            return 0;
        }

        /// <summary>
        /// Creates the tables and the two departments of a new database.
        /// </summary>
        private static void CreateDatabase()
        {
            using (SqliteConnection connection = new SqliteConnection(BusinessEntity.ConnectionString))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                // Schema.sql is read from the program's own folder; the script and the department
                // inserts run as one command.
                command.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Schema.sql")) +
                    "INSERT INTO Departments (DepartmentName) VALUES (@first), (@second);";
                command.Parameters.AddWithValue("@first", "Maintenance");
                command.Parameters.AddWithValue("@second", "Operations");
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Adds the next csv column, in file order, and where its value goes.
        /// </summary>
        private static void AddColumn(string label, string name, string type, int maxLength, int pickListID, string lookupTable)
        {
            SourceFieldInfo source = new SourceFieldInfo();
            // Read before the Add below, so the first column gets 0 and each later one the count
            // so far.
            source.FieldNumber = SourceColumns.Count;
            DestinationFieldInfo destination = new DestinationFieldInfo();
            destination.FieldLabel = label;
            destination.FieldName = name;
            // ForeignKey repeats the name, so pick-list, lookup and supervisor values land in that
            // same column.
            destination.ForeignKey = name;
            destination.FieldType = type;
            destination.MaxFieldLength = maxLength;
            destination.PickListID = pickListID;
            // Null except for the department column, the one lookup.
            destination.SourceTable = lookupTable;
            destination.SourceDisplayField = "DepartmentName";     //the one lookup here is on the departments
            destination.SourceValueField = "DepartmentID";
            SourceColumns.Add(source);
            DestinationColumns.Add(destination);
        }
    }
}
