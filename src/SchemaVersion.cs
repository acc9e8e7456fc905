using MyGeneration.dOOdads;

namespace TelreRo.TrainingManager.BLL
{
    /// <summary>
    /// Reads values from any table of the database schema.
    /// </summary>
    public class SchemaVersion : BusinessEntity
    {
        #region Methods

        /// <summary>
        /// Finds the row of the table whose display field equals the value, ignoring case.
        /// </summary>
        /// <returns>The value field of that row.</returns>
        public static object CaseInsensitiveLookupValue(string table, string displayField, string value, string valueField)
        {
            SchemaVersion lookup = new SchemaVersion();
            lookup.LoadFromSql("SELECT " + valueField + " FROM " + table + " WHERE " + displayField + " = @p0 COLLATE NOCASE", value);
            if (lookup.RowCount == 0)
            {
                throw new MissingLookUpException("The lookup value '" + value + "' was not found in the [" + table + "] table.");
            }
            return lookup.GetColumn(valueField);
        }

        #endregion
    }
}
