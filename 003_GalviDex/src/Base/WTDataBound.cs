using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace GalviDex.Base
{
    /// <summary>
    /// The table an entity is stored in, and the field that is its key.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DBTableAttribute : Attribute
    {
        public string TableName { get; }
        public string KeyName { get; set; }

        public DBTableAttribute(string tableName, string keyName)
        {
            TableName = tableName;
            KeyName = keyName;
        }
    }

    /// <summary>
    /// A property stored in the field of its name, or of DBFieldName.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public abstract class DBFieldAttribute : Attribute
    {
        public string DBFieldName { get; set; }
    }

    public class DBFieldIntAttribute : DBFieldAttribute { }

    public class DBFieldStringAttribute : DBFieldAttribute { }

    public class DBFieldTimeSpanAttribute : DBFieldAttribute { }

    /// <summary>
    /// Base of the entities: builds their SQL from the [DBTable] and [DBField...] attributes. Keys
    /// are not auto-incremented: a new row's key is the table's largest key plus one.
    /// </summary>
    public abstract class WTDataBound
    {
        private readonly WTDataProvider _wtdp;

        protected WTDataBound(WTDataProvider wtdp)
        {
            _wtdp = wtdp;
        }

        public WTDataProvider WTDP => _wtdp ?? WTDataProvider.WTDP;

        protected void SetField<T>(ref T field, T value) => field = value;

        private DBTableAttribute Table => GetType().GetCustomAttribute<DBTableAttribute>(true);

        private PropertyInfo KeyProperty => GetType().GetProperty(Table.KeyName);

        private IEnumerable<PropertyInfo> Fields => GetType().GetProperties().Where(p => p.IsDefined(typeof(DBFieldAttribute), true));

        private static string ColumnName(PropertyInfo p) => (p.GetCustomAttribute<DBFieldAttribute>(true).DBFieldName ?? p.Name).ToLowerInvariant();

        private static string FieldName(PropertyInfo p) => "\"" + ColumnName(p) + "\"";

        private string KeyCondition => $" WHERE {Table.KeyName}=@Key;";

        private long KeyValue => Convert.ToInt64(KeyProperty.GetValue(this));

        /// <summary>
        /// Reads the row of the current key into the properties; throwIfMissing throws when there
        /// is no such row, otherwise the properties stay as they are.
        /// </summary>
        public void FillData(bool throwIfMissing)
        {
            var table = WTDP.FillDataTable($"SELECT * FROM {Table.TableName}" + KeyCondition, new string[] { "@Key" }, new object[] { KeyValue });
            if (table.IsEmpty())
            {
                if (throwIfMissing)
                    throw new InvalidOperationException($"{Table.TableName}: no row with {Table.KeyName}={KeyValue}.");
                return;
            }
            foreach (var p in Fields)
            {
                object value = table.Rows[0][ColumnName(p)];
                if (value is DBNull)
                    value = null;
                else if (!p.PropertyType.IsInstanceOfType(value))
                    value = Convert.ChangeType(value, p.PropertyType);
                p.SetValue(this, value);
            }
        }

        public long GetLastKey() => WTDP.GetScalar<long?>($"SELECT MAX({Table.KeyName}) FROM {Table.TableName};") ?? 0;

        private int Execute(string sql, IEnumerable<PropertyInfo> fields)
        {
            var list = fields.ToList();
            var names = list.Select((p, i) => "@p" + i).Concat(new[] { "@Key" }).ToArray();
            var values = list.Select(p => p.GetValue(this)).Concat(new object[] { KeyValue }).ToArray();
            return WTDP.ExecuteNonQuery(sql, names, values);
        }

        /// <summary>
        /// Inserts the entity; a key of 0 is replaced by the largest key plus one.
        /// </summary>
        public void DBInsert()
        {
            if (KeyValue == 0)
                KeyProperty.SetValue(this, Convert.ChangeType(GetLastKey() + 1, KeyProperty.PropertyType));
            var fields = Fields.ToList();
            Execute($"INSERT INTO {Table.TableName} ({string.Join(", ", fields.Select(FieldName))}) VALUES ({string.Join(", ", fields.Select((p, i) => "@p" + i))});", fields);
        }

        public void DBUpdate()
        {
            var fields = Fields.ToList();
            Execute($"UPDATE {Table.TableName} SET {string.Join(", ", fields.Select((p, i) => FieldName(p) + "=@p" + i))}" + KeyCondition, fields);
        }

        /// <summary>
        /// Updates the row of the current key, or inserts the entity when there is none.
        /// </summary>
        public void DBUpdateOrInsert()
        {
            if (KeyValue != 0 && !WTDP.FillDataTable($"SELECT {Table.KeyName} FROM {Table.TableName}" + KeyCondition, new string[] { "@Key" }, new object[] { KeyValue }).IsEmpty())
                DBUpdate();
            else
                DBInsert();
        }
    }
}
