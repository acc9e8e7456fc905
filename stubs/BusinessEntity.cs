// Stand-in for the MyGeneration dOOdads ORM, storing in SQLite through Microsoft.Data.Sqlite.
// It holds only the members that the training-records library calls.
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.Sqlite;

namespace MyGeneration.dOOdads
{
    /// <summary>
    /// A table's rows loaded into memory, with a current row, a row filter and inserts of new rows.
    /// </summary>
    public abstract class BusinessEntity
    {
        #region Local Variables

        private static string connectionString;

        private string tableName;
        private DataTable table;
        private DataView view;
        private DataRow currentRow;
        private DynamicQuery query;

        #endregion

        #region Methods

        /// <summary>
        /// Loads every row of the table.
        /// </summary>
        public void LoadAll()
        {
            LoadFromSql("SELECT * FROM " + tableName);
        }

        /// <summary>
        /// Adds a new row and makes it current; loads the table's columns first when nothing is loaded.
        /// </summary>
        public void AddNew()
        {
            if (table == null)
            {
                LoadFromSql("SELECT * FROM " + tableName + " WHERE 0");
            }
            currentRow = table.NewRow();
            table.Rows.Add(currentRow);
        }

        /// <summary>
        /// Inserts the rows added since the last load or save, leaving out NULL columns.
        /// </summary>
        public void Save()
        {
            using (SqliteConnection connection = Open())
            {
                foreach (DataRow row in table.Rows)
                {
                    if (row.RowState != DataRowState.Added) continue;

                    List<string> names = new List<string>();
                    List<string> parameters = new List<string>();
                    List<object> values = new List<object>();
                    foreach (DataColumn column in table.Columns)
                    {
                        if (row.IsNull(column)) continue;
                        names.Add(column.ColumnName);
                        parameters.Add("@p" + values.Count);
                        values.Add(row[column]);
                    }
                    CreateCommand(connection, "INSERT INTO " + tableName + " (" + string.Join(", ", names) +
                        ") VALUES (" + string.Join(", ", parameters) + ")", values.ToArray()).ExecuteNonQuery();
                }
            }
            table.AcceptChanges();
        }

        public void SetColumn(string columnName, object value)
        {
            currentRow[columnName] = value;
        }

        public object GetColumn(string columnName)
        {
            return currentRow[columnName];
        }

        /// <summary>
        /// Loads the rows of a SELECT whose values @p0, @p1, ... are given as parameters.
        /// </summary>
        protected void LoadFromSql(string sql, params object[] values)
        {
            table = new DataTable();
            using (SqliteConnection connection = Open())
            using (SqliteDataReader reader = CreateCommand(connection, sql, values).ExecuteReader())
            {
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    table.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
                }
                object[] row = new object[reader.FieldCount];
                while (reader.Read())
                {
                    reader.GetValues(row);
                    table.Rows.Add(row);
                }
            }
            table.AcceptChanges();
            view = new DataView(table);
            Filter = string.Empty;
        }

        private static SqliteConnection Open()
        {
            SqliteConnection connection = new SqliteConnection(connectionString);
            connection.Open();
            return connection;
        }

        private static SqliteCommand CreateCommand(SqliteConnection connection, string sql, object[] values)
        {
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
            {
                command.Parameters.AddWithValue("@p" + i, values[i]);
            }
            return command;
        }

        #endregion

        #region Properties

        /// <summary>
        /// SQLite connection string of every entity, set by the caller at start.
        /// </summary>
        public static string ConnectionString
        {
            get { return connectionString; }
            set { connectionString = value; }
        }

        /// <summary>
        /// The table that the entity maps, set in the subclass's constructor.
        /// </summary>
        protected string TableName
        {
            get { return tableName; }
            set { tableName = value; }
        }

        /// <summary>
        /// Row filter over the loaded rows; setting it makes the first row that it shows current.
        /// </summary>
        public string Filter
        {
            set
            {
                view.RowFilter = value;
                currentRow = view.Count > 0 ? view[0].Row : null;
            }
        }

        /// <summary>
        /// The number of loaded rows that the filter shows.
        /// </summary>
        public int RowCount
        {
            get { return view.Count; }
        }

        public DynamicQuery Query
        {
            get
            {
                if (query == null) query = new DynamicQuery(this);
                return query;
            }
        }

        #endregion

        /// <summary>
        /// Loads chosen columns of every row of the entity's table.
        /// </summary>
        public class DynamicQuery
        {
            private BusinessEntity entity;
            private List<string> resultColumns = new List<string>();

            internal DynamicQuery(BusinessEntity entity)
            {
                this.entity = entity;
            }

            public void AddResultColumn(string columnName)
            {
                resultColumns.Add(columnName);
            }

            public void Load()
            {
                entity.LoadFromSql("SELECT " + string.Join(", ", resultColumns) + " FROM " + entity.tableName);
            }
        }
    }
}
