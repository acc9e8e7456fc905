using System.Collections;
using System.Globalization;
using System.IO;
using CsvHelper;

namespace TelreRo.Common.Csv
{
    /// <summary>
    /// Reads a whole csv file into memory and steps through its records.
    /// </summary>
    public class CachedCsvReader
    {
        #region Local Variables

        private ArrayList records = new ArrayList();
        private int currentRecord = -1;

        #endregion

        #region Constructors

        public CachedCsvReader(TextReader reader, bool hasHeaders)
        {
            using (CsvParser parser = new CsvParser(reader, CultureInfo.InvariantCulture))
            {
                while (parser.Read())
                {
                    records.Add(parser.Record);
                }
            }
            if (hasHeaders && records.Count > 0)
            {
                records.RemoveAt(0);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Moves to the next record.
        /// </summary>
        /// <returns>False after the last record.</returns>
        public bool ReadNextRecord()
        {
            currentRecord++;
            return currentRecord < records.Count;
        }

        /// <summary>
        /// Returns the distinct values of the field over all records, without moving the current record.
        /// </summary>
        public ArrayList GetDistinctValues(int field)
        {
            ArrayList values = new ArrayList();
            foreach (string[] record in records)
            {
                if (!values.Contains(record[field])) values.Add(record[field]);
            }
            return values;
        }

        #endregion

        #region Properties

        public string this[int field]
        {
            get { return ((string[])records[currentRecord])[field]; }
        }

        #endregion
    }
}
