using System;
using System.Data;
using System.Linq;
using Npgsql;

namespace GalviDex.Base
{
    /// <summary>
    /// Access to the suite's PostgreSQL database. Every call opens a pooled connection and closes it
    /// again. Values go in as parameters: names[i] takes values[i], and null is sent as NULL.
    /// </summary>
    public class WTDataProvider
    {
        /// <summary>
        /// The provider the application opened.
        /// </summary>
        public static WTDataProvider WTDP { get; set; }

        private readonly string _connectionString;

        public WTDataProvider(string connectionString)
        {
            _connectionString = connectionString;
        }

        private T Run<T>(string sql, string[] names, object[] values, Func<NpgsqlCommand, T> action)
        {
            using (var connection = new NpgsqlConnection(_connectionString))
            using (var command = new NpgsqlCommand(sql, connection))
            {
                for (int i = 0; i < (names?.Length ?? 0); i++)
                    command.Parameters.AddWithValue(names[i], values[i] ?? DBNull.Value);
                connection.Open();
                return action(command);
            }
        }

        public DataTable FillDataTable(string sql, string[] names = null, object[] values = null)
        {
            return Run(sql, names, values, command =>
            {
                var table = new DataTable();
                using (var adapter = new NpgsqlDataAdapter(command))
                    adapter.Fill(table);
                return table;
            });
        }

        public int ExecuteNonQuery(string sql, string[] names = null, object[] values = null)
        {
            return Run(sql, names, values, command => command.ExecuteNonQuery());
        }

        /// <summary>
        /// The first column of the first row, converted to T; default(T) when there is no row or
        /// the value is NULL.
        /// </summary>
        public T GetScalar<T>(string sql, string[] names = null, object[] values = null)
        {
            object value = Run(sql, names, values, command => command.ExecuteScalar());
            if (value == null || value is DBNull)
                return default(T);
            return (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
        }
    }

    /// <summary>
    /// A column's definition as the database holds it.
    /// </summary>
    public class FieldProperties
    {
        /// <summary>
        /// Maximum length of a character column; 0 for other columns or an unknown one.
        /// </summary>
        public int ColumnSize { get; }

        public FieldProperties(WTDataProvider wtdp, string table, string field)
        {
            ColumnSize = wtdp.GetScalar<int?>(
                "SELECT character_maximum_length FROM information_schema.columns WHERE table_name=lower(@Table) AND column_name=lower(@Field);",
                new string[] { "@Table", "@Field" }, new object[] { table, field }) ?? 0;
        }
    }

    public static class WTExtensions
    {
        public static bool IsEmpty(this DataTable table) => table.Rows.Count == 0;

        public static bool IsOneOf<T>(this T value, params T[] values) => values.Contains(value);
    }
}
