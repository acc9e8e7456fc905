using System;
using System.Collections;
using System.Data.Common;
using TelreRo.Common;
using TelreRo.Common.Csv;
using MyGeneration.dOOdads;
using System.IO;

namespace TelreRo.TrainingManager.BLL
{
    /// <summary>
    /// All import state is static, so every importer shares one csv file, one column map, one pick
    /// list cache and one personnel cache. CsvFile, SourceColumns and DestinationColumns must be
    /// set before a row is copied.
    /// </summary>
    public abstract class BusinessEntityImporterBase
    {
        #region Delegates

        /// <summary>
        /// Raised once for each field that is dropped because its lookup, pick list value or person
        /// could not be resolved. Sender and args are always null.
        /// </summary>
        public static event EventHandler FieldSkipped;

        #endregion

        #region Local Variables

        private static FileInfo importErrorLog;

        private static ArrayList sourceColumns;
        private static ArrayList destinationColumns;
        private static CachedCsvReader csvFile;
        private static PickListValues pickListValues;


        private BusinessEntity businessEntity;

        private enum PersonnelIdentifierType
        {
            PersonnelNumber, NameCommaName, NameSpaceName, NameAndNumber, UnknownType
        };

        #endregion

        #region Constructors

        public BusinessEntityImporterBase()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Every exception is swallowed, including the one thrown when ImportErrorLog has not been
        /// set.
        /// </summary>
        public static void ClearImportErrorLog()
        {
            try
            {
                if (importErrorLog.Exists)
                    importErrorLog.Delete();
            }
            catch { }
        }

        /// <summary>
        /// Copies the contents of the current row of the csv file into the indicated business entity.
        /// </summary>
        /// <param name="businessEntity">MyGeneration business entity to load.</param>
        public static void CopyCsvRowToBusinessEntity(BusinessEntity businessEntity)
        {
            // SourceColumns and DestinationColumns are parallel lists: entry i of each describes
            // the same field. DestinationColumns needs at least as many entries as SourceColumns.
            for (int i = 0; i < SourceColumns.Count; i++)
            {
                DestinationFieldInfo destinationColumn = (DestinationFieldInfo)DestinationColumns[i];
                SourceFieldInfo sourceColumn = (SourceFieldInfo)SourceColumns[i];

                object sourceColumnValue = csvFile[sourceColumn.FieldNumber];    //source columns begin at index of 0 since they are actually the index of the collection for a csv record!!!
                string columnName = string.Empty;

                // Blank or whitespace-only cells are skipped, so the entity keeps whatever value
                // that column already had rather than being set to null.
                if (!string.IsNullOrEmpty(sourceColumnValue.ToString().Trim()))
                {
                    // For entities whose ToString() text contains "Course", CourseVersion,
                    // EffectiveDate and any field whose name contains "Document" are never
                    // imported.
                    if (!(businessEntity.ToString().Contains("Course") &&
                        (destinationColumn.FieldName == "CourseVersion" ||
                        destinationColumn.FieldName == "EffectiveDate" ||
                        destinationColumn.FieldName.Contains("Document"))))
                    {
                        if (destinationColumn.FieldName == "Exclude")
                        {
                            destinationColumn.FieldName = "ExcludeFromAssignments";
                        }
                        try
                        {
                            switch (destinationColumn.FieldType)
                            {
                                case "PickList":
                                    #region Code Snippet
                                    // Truncating to MaxFieldLength before the lookup keeps the
                                    // text in line with the values AddMissingPickListValues
                                    // stored, which were cut to the same length.
                                    if (sourceColumnValue.ToString().Length > destinationColumn.MaxFieldLength)
                                    {
                                        sourceColumnValue = sourceColumnValue.ToString().Remove(destinationColumn.MaxFieldLength);
                                    }
                                    sourceColumnValue = GetPickListValue(sourceColumnValue.ToString().Trim(), destinationColumn);
                                    columnName = destinationColumn.ForeignKey;
                                    break;
                                #endregion
                                case "Lookup":
                                    #region Code Snippet
                                    if (sourceColumnValue.ToString().Length > destinationColumn.MaxFieldLength)
                                    {
                                        sourceColumnValue = sourceColumnValue.ToString().Remove(destinationColumn.MaxFieldLength);
                                    }
                                    sourceColumnValue = SchemaVersion.CaseInsensitiveLookupValue(destinationColumn.SourceTable,
                                        destinationColumn.SourceDisplayField, sourceColumnValue.ToString(), destinationColumn.SourceValueField);
                                    columnName = destinationColumn.ForeignKey;
                                    break;
                                #endregion
                                case "Supervisor":
                                    sourceColumnValue = getPersonnelID(sourceColumnValue.ToString());
                                    columnName = destinationColumn.ForeignKey;
                                    break;
                                case "Trainer":
                                case "JobRoleSummary":
                                    // Inside the switch, continue moves to the next column of the
                                    // for loop, so SetColumn is never called for these fields.
                                    continue;   //these need to be computed when loading into the PersonnelTraining table, not imported!
                                #region Code Snippet
                                default:
                                    columnName = destinationColumn.FieldName;
                                    break;
                                #endregion
                            }

                        }
                        catch (MissingLookUpException mle)
                        {
                            ExceptionLogger.Log(mle.Message, importErrorLog);
                            if (FieldSkipped != null) FieldSkipped(null, null);
                            continue;
                        }
                        catch (MissingPickListException mpe)
                        {
                            ExceptionLogger.Log(mpe.Message, importErrorLog);
                            if (FieldSkipped != null) FieldSkipped(null, null);
                            continue;
                        }
                        catch (MissingPersonException mse)
                        {
                            ExceptionLogger.Log(mse.Message, importErrorLog);
                            if (FieldSkipped != null) FieldSkipped(null, null);
                            continue;
                        }

                        // Remove(n) keeps the first n characters. With MaxFieldLength 5, "
                        // Smithson " is trimmed and then cut to "Smith".
                        if (destinationColumn.FieldType == "System.String")
                        {
                            sourceColumnValue = sourceColumnValue.ToString().Trim();
                            if (sourceColumnValue.ToString().Length > destinationColumn.MaxFieldLength)
                            {
                                sourceColumnValue = sourceColumnValue.ToString().Remove(destinationColumn.MaxFieldLength);
                            }
                        }
                        if (destinationColumn.FieldType == "System.Byte")
                        {
                            sourceColumnValue = Utilities.ConvertStringToByteArray(sourceColumnValue.ToString());
                        }
                        // Only "no", "false" (any case) and "0" become 0. Any other non-blank
                        // text, such as "Y" or "maybe", becomes 1. The value is stored as an int,
                        // not a bool.
                        if (destinationColumn.FieldType == "System.Boolean")
                        {
                            if (sourceColumnValue.ToString().ToLower().Trim() == "no" ||
                                sourceColumnValue.ToString().ToLower().Trim() == "false" ||
                                sourceColumnValue.ToString().Trim() == "0")
                            {
                                sourceColumnValue = 0;
                            }
                            else
                            {
                                sourceColumnValue = 1;
                            }
                        }
                        businessEntity.SetColumn(columnName, sourceColumnValue);
                        
                    }
                }
            }
        }

        /// <summary>
        /// getSourceColumnNumber returns the csv file column number based on the DestinationFieldLabel
        /// obtained from the app.config file. If no match is found, it returns -1.
        /// </summary>
        /// <param name="DestinationFieldLabel">Field label of the destination business entity.</param>
        /// <returns>Integer value of the column number in the csv file that corresponds with the destination table column.</returns>
        protected int getSourceColumnNumber(string DestinationFieldLabel)
        {
            // Returns the source column of the first destination whose label matches, or -1 when
            // none matches.
            for (int i = 0; i < DestinationColumns.Count; i++)
            {
                DestinationFieldInfo destinationColumn = (DestinationFieldInfo)DestinationColumns[i];
                SourceFieldInfo sourceColumn = (SourceFieldInfo)SourceColumns[i];
                if (destinationColumn.FieldLabel == DestinationFieldLabel)
                    return sourceColumn.FieldNumber;
            }

            return -1;
        }

        /// <summary>
        /// Scans the pick lists indicated by the file format definition and checks if the pick list values
        /// that exist in the import file are already in the database. If they aren't, they are automatically
        /// added at the end of the pick list.
        /// </summary>
        protected static void AddMissingPickListValues(CachedCsvReader CsvFile)
        {
            // The full pick list table is loaded once and filtered in memory, rather than queried
            // once per distinct value.
            pickListValues = new PickListValues();
            pickListValues.LoadAll();

            for (int i = 0; i < DestinationColumns.Count; i++)
            {
                DestinationFieldInfo destinationColumn = (DestinationFieldInfo)DestinationColumns[i];
                SourceFieldInfo sourceColumn = (SourceFieldInfo)SourceColumns[i];
                if (destinationColumn.FieldType == "PickList" &&
                    destinationColumn.PickListID != 1 && destinationColumn.PickListID != 4) //do not automatically find license types and reactivation reasons as these may be left blank in the training records
                {
                    ArrayList unique = CsvFile.GetDistinctValues(sourceColumn.FieldNumber);
                    foreach (object item in unique)
                    {
                        // Trimming and truncating here must match what CopyCsvRowToBusinessEntity
                        // does before calling GetPickListValue, or a newly added value will not be
                        // found on import.
                        string column = item.ToString().Trim();
                        if (column.Length > destinationColumn.MaxFieldLength)
                        {
                            column = column.Remove(destinationColumn.MaxFieldLength);
                        }
                        pickListValues.Filter = "PickList_ID = " + destinationColumn.PickListID + " AND DisplayText = '" + Utilities.EscapeApostrophes(column) + "'";
                        // Blank values are never added. A value is added only when no row with the
                        // same pick list ID and exact display text exists.
                        if (pickListValues.RowCount < 1 && !string.IsNullOrEmpty(column))
                        {
                            pickListValues.AddNew();
                            pickListValues.AuditSource = "Import";
                            pickListValues.PickList_ID = destinationColumn.PickListID;
                            pickListValues.DisplayText = column;
                            pickListValues.Save();
                        }
                    }
                }
            }
            // Reloading replaces the filtered cache with a fresh, unfiltered list that includes
            // the rows just saved, so later GetPickListValue calls can resolve them.
            pickListValues = new PickListValues();
            pickListValues.LoadAll();

        }

        /// <summary>
        /// Takes the given source string and finds the PickListValueID in the PickList table that matches the given field definition.
        /// </summary>
        /// <param name="sourceColumnValue">Value found in the import source file.</param>
        /// <param name="fieldInfo">Destination field information from index.</param>
        /// <returns>PickListValueID integer value that matches the given string.</returns>
        public static int GetPickListValue(string sourceColumnValue, DestinationFieldInfo fieldInfo)
        {
            // Loads the cache on first use if AddMissingPickListValues was not called. Values
            // added to the table after that load are not seen until it is reloaded.
            if (pickListValues == null)
            {
                pickListValues = new PickListValues();
                pickListValues.LoadAll();
            }
            pickListValues.Filter = "PickList_ID = " + fieldInfo.PickListID + " AND DisplayText = '" + Utilities.EscapeApostrophes(sourceColumnValue) + "'";
            if (pickListValues.RowCount == 0)
            {
                throw new MissingPickListException("The pick list value '" + sourceColumnValue + "' was not found " +
                    "in the [" + fieldInfo.FieldName + "] field.");
            }
            return pickListValues.PickListValueID;
        }

        /// <summary>
        /// Finds the PersonnelID of the person given by personnel number or name.
        /// </summary>
        public static int getPersonnelID(string PersonnelIdentifier)
        {
            string[] nameArray = new string[0];

            // The personnel list is loaded once and reused for every later call. Call
            // LoadPersonnel to pick up records added since then.
            if (personnelList == null)
            {
                LoadPersonnel();
            }

            PersonnelIdentifierType type = getIDType(PersonnelIdentifier);
            switch (type)
            {
                case PersonnelIdentifierType.UnknownType:
                    throw new MissingPersonException("Could not identify the format of personnel identifier: '" + PersonnelIdentifier + "'.");

                case PersonnelIdentifierType.PersonnelNumber:
                    PersonnelIdentifier = PersonnelIdentifier.Trim();
                    personnelList.Filter = "PersonnelBarcode = '" + Utilities.EscapeApostrophes(PersonnelIdentifier) + "'";
                    break;

                case PersonnelIdentifierType.NameCommaName:
                    PersonnelIdentifier = PersonnelIdentifier.Trim();
                    nameArray = PersonnelIdentifier.Split(',');
                    break;

                case PersonnelIdentifierType.NameSpaceName:
                    PersonnelIdentifier = PersonnelIdentifier.Trim();
                    nameArray = PersonnelIdentifier.Split(' ');
                    break;

                case PersonnelIdentifierType.NameAndNumber:
                    PersonnelIdentifier = PersonnelIdentifier.Trim();
                    int position = PersonnelIdentifier.IndexOf("(");
                    // This assumes ")" is the last character. For "Smith, John (1234)", "(" is at
                    // 12 and the length is 18, so Substring(13, 4) gives "1234".
                    string number = PersonnelIdentifier.Substring(position + 1, PersonnelIdentifier.Length - position - 2);
                    personnelList.Filter = "PersonnelBarcode = '" + Utilities.EscapeApostrophes(number) + "'";
                    break;
            }

            //Checks for two sets of names, first in the same order as the file, then in reversed order
            //Naive way to deal with the fact that people don't know the proper ordering of names
            if (type == PersonnelIdentifierType.NameCommaName || type == PersonnelIdentifierType.NameSpaceName)
            {
                // Only the first two parts are used, so "Mary Ann Smith" is tried as LastName
                // "Mary" and FirstName "Ann", then the reverse.
                personnelList.Filter = "LastName = '" + Utilities.EscapeApostrophes(nameArray[0].Trim()) + "' " +
                    "AND FirstName = '" + Utilities.EscapeApostrophes(nameArray[1].Trim()) + "'";

                if (personnelList.RowCount == 0)
                {
                    personnelList.Filter = "FirstName = '" + Utilities.EscapeApostrophes(nameArray[0].Trim()) + "' " +
                    "AND LastName = '" + Utilities.EscapeApostrophes(nameArray[1].Trim()) + "'";
                }
            }

            // Each filter path leaves personnelList filtered, and the PersonnelID of the filtered
            // list's current row is returned.
            if (personnelList.RowCount == 0)
            {
                throw new MissingPersonException("Could not find '" + PersonnelIdentifier + "' in the personnel records.");
            }
            else
            {
                return personnelList.PersonnelID;
            }
        }

        /// <summary>
        /// The order of the checks decides the type. Text with no space and no comma is a personnel
        /// number. A comma plus both parentheses means name and number. Any other comma means
        /// "Last, First". Only then does a space mean "First Last", so "Smith (1234)" is treated as
        /// two names, not as a name and number.
        /// </summary>
        private static PersonnelIdentifierType getIDType(string PersonnelIdentifier)
        {
            PersonnelIdentifier = PersonnelIdentifier.Trim();

            if (string.IsNullOrEmpty(PersonnelIdentifier)) return PersonnelIdentifierType.UnknownType;

            if (!PersonnelIdentifier.Contains(" ") && !PersonnelIdentifier.Contains(",")) return PersonnelIdentifierType.PersonnelNumber;

            if (PersonnelIdentifier.Contains(","))
            {
                if (PersonnelIdentifier.Contains("(") && PersonnelIdentifier.Contains(")"))
                {
                    return PersonnelIdentifierType.NameAndNumber;
                }
                else
                {
                    return PersonnelIdentifierType.NameCommaName;
                }
            }

            if (PersonnelIdentifier.Contains(" ")) return PersonnelIdentifierType.NameSpaceName;

            return PersonnelIdentifierType.UnknownType;
        }

        public static void LoadPersonnel()
        {
            // Only these four columns are loaded. The name and barcode filters in getPersonnelID
            // rely on them.
            personnelList = new Personnel();
            personnelList.Query.AddResultColumn("PersonnelID");
            personnelList.Query.AddResultColumn("FirstName");
            personnelList.Query.AddResultColumn("LastName");
            personnelList.Query.AddResultColumn("PersonnelBarcode");
            personnelList.Query.Load();
        }

        #endregion

        #region Properties

        public BusinessEntity BusinessEntity
        {
            get { return businessEntity; }
            set { businessEntity = value; }
        }

        public static CachedCsvReader CsvFile
        {
            get { return csvFile; }
            set { csvFile = value; }
        }

        public static FileInfo ImportErrorLog
        {
            get { return importErrorLog; }
            set { importErrorLog = value; }
        }

        /// <summary>
        /// Source column struct collection. Note that this list doesn't really correspond with
        /// the column numbers in the import source. It is only a place to store the charcteristics
        /// of the collection of fields so that the code is more easily reusable for every data
        /// collection import function.
        /// </summary>
        public static ArrayList SourceColumns
        {
            get { return sourceColumns; }

            set { sourceColumns = value; }
        }

        /// <summary>
        /// Destination column structure collection. Note that this list doesn't really 
        /// correspond with the column numbers in the import source. It is only a 
        /// place to store the charcteristics of the collection of fields so that 
        /// the code is more easily reusable for every data collection import function.
        /// </summary>
        public static ArrayList DestinationColumns
        {
            get { return destinationColumns; }
            set { destinationColumns = value; }
        }



        #endregion
    
        /// <summary>
        /// Shared personnel cache used by getPersonnelID, filled by LoadPersonnel.
        /// </summary>
        private static Personnel personnelList;
    }

    public class MissingPickListException : ApplicationException
    {
        public MissingPickListException() { }

        public MissingPickListException(string s) : base(s) { }

        public MissingPickListException(string s, Exception ex) : base(s, ex) { }
    }

    public class MissingLookUpException : ApplicationException
    {
        public MissingLookUpException() { }

        public MissingLookUpException(string s) : base(s) { }

        public MissingLookUpException(string s, Exception ex) : base(s, ex) { }
    }

    public class MissingPersonException : ApplicationException
    {
        public MissingPersonException() { }

        public MissingPersonException(string s) : base(s) { }

        public MissingPersonException(string s, Exception ex) : base(s, ex) { }
    }
}
