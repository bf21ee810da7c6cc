// Stand-in for the data-access framework that the workflow engine and the seller data layer stand
// on: a small working replacement with the members they call. An object is a row of one table,
// its columns the public properties of type decimal?, string and DateTime?; every statement runs
// on the host's transaction, and the values of the SQL written here go as parameters.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace SuperMap.RealEstate.ServiceModel
{
    public abstract class DataObject : IDisposable
    {
        // MariaDB 10.11 refuses an alias in a single-table DELETE, so "DELETE FROM S.T A WHERE …"
        // runs as "DELETE A FROM S.T A WHERE …".
        static readonly Regex DeleteWithAlias = new Regex(@"^\s*DELETE\s+FROM\s+([\w.]+)\s+(?!WHERE\b)(\w+)(?=\s+WHERE\b)", RegexOptions.IgnoreCase);

        readonly List<KeyValuePair<string, object>> _SearchParameters = new List<KeyValuePair<string, object>>();

        protected DataObject(DbTransaction Transaction)
        {
            this.Transaction = Transaction;
        }

        /// <summary>Shares the owner's transaction.</summary>
        protected DataObject(DataObject Owner) : this(Owner.Transaction) { }

        public DbTransaction Transaction { get; }

        /// <summary>SCHEMA.TABLE of the row; an object with no table leaves it null.</summary>
        protected virtual string TableName => null;

        /// <summary>The key column that Select and Delete use.</summary>
        protected virtual string KeyName => null;

        IEnumerable<PropertyInfo> Columns => GetType().GetProperties().Where(p => p.CanWrite &&
            (p.PropertyType == typeof(decimal?) || p.PropertyType == typeof(string) || p.PropertyType == typeof(DateTime?)));

        PropertyInfo Column(string Name) =>
            Columns.FirstOrDefault(p => string.Equals(p.Name, Name, StringComparison.OrdinalIgnoreCase))
            ?? throw new ArgumentException(TableName + " has no column " + Name);

        /// <summary>Runs SQL as given.</summary>
        public int ExecuteNonQuery(string Sql)
        {
            return Execute(DeleteWithAlias.Replace(Sql, "DELETE $2 FROM $1 $2"));
        }

        /// <summary>Adds "Column = Value" to the conditions of Search; the column name is case-insensitive.</summary>
        public void AddSearchParameter(string ColumnName, object Value)
        {
            _SearchParameters.Add(new KeyValuePair<string, object>(Column(ColumnName).Name, Value));
        }

        /// <summary>Loads the first row that meets every search condition; false when there is none.</summary>
        public bool Search()
        {
            return Load("WHERE " + string.Join(" AND ", _SearchParameters.Select((p, i) => p.Key + " = @p" + i)),
                _SearchParameters.Select(p => p.Value).ToArray());
        }

        /// <summary>Loads the row whose key is the one set; false when there is none.</summary>
        public bool Select()
        {
            return Load("WHERE " + KeyName + " = @p0", Column(KeyName).GetValue(this));
        }

        public bool Select(decimal? Id)
        {
            Column(KeyName).SetValue(this, Id);
            return Select();
        }

        public int Insert()
        {
            List<PropertyInfo> columns = Columns.ToList();
            return Execute("INSERT INTO " + TableName + " (" + string.Join(",", columns.Select(c => c.Name)) +
                ") VALUES (" + string.Join(",", columns.Select((c, i) => "@p" + i)) + ")",
                columns.Select(c => c.GetValue(this)).ToArray());
        }

        /// <summary>Deletes the row whose key is the one set.</summary>
        public int Delete()
        {
            return Execute("DELETE FROM " + TableName + " WHERE " + KeyName + " = @p0", Column(KeyName).GetValue(this));
        }

        /// <summary>Takes the values of the columns that Source has under the same names.</summary>
        public void CopyFrom(DataObject Source, bool CopyKey)
        {
            foreach (PropertyInfo target in Columns)
            {
                PropertyInfo source = Source.Columns.FirstOrDefault(p => p.Name == target.Name && p.PropertyType == target.PropertyType);
                if (source != null && (CopyKey || target.Name != KeyName))
                    target.SetValue(this, source.GetValue(Source));
            }
        }

        /// <summary>Clears every column.</summary>
        public void ResetProperty()
        {
            foreach (PropertyInfo column in Columns)
                column.SetValue(this, null);
        }

        /// <summary>
        /// The rows of this table that Where ("WHERE …", its values as @p0, @p1 …) picks, as objects
        /// of this type on the same transaction, all read before the list is returned.
        /// </summary>
        public List<DataObject> FillCollection(string Where, params object[] Values)
        {
            List<DataObject> rows = new List<DataObject>();
            using (DbCommand command = Command(SelectSql() + Where, Values))
            using (DbDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    DataObject row = (DataObject)Activator.CreateInstance(GetType(), Transaction);
                    row.Read(reader);
                    rows.Add(row);
                }
            }
            return rows;
        }

        /// <summary>Owns nothing: the connection and its transaction belong to the host.</summary>
        public void Dispose() { }

        string SelectSql() => "SELECT " + string.Join(",", Columns.Select(c => c.Name)) + " FROM " + TableName + " ";

        bool Load(string Where, params object[] Values)
        {
            using (DbCommand command = Command(SelectSql() + Where, Values))
            using (DbDataReader reader = command.ExecuteReader())
            {
                if (!reader.Read())
                    return false;
                Read(reader);
                return true;
            }
        }

        void Read(DbDataReader Reader)
        {
            foreach (PropertyInfo column in Columns)
            {
                object value = Reader[column.Name];
                column.SetValue(this, value is DBNull ? null
                    : Convert.ChangeType(value, Nullable.GetUnderlyingType(column.PropertyType) ?? column.PropertyType));
            }
        }

        int Execute(string Sql, params object[] Values)
        {
            using (DbCommand command = Command(Sql, Values))
                return command.ExecuteNonQuery();
        }

        DbCommand Command(string Sql, object[] Values)
        {
            DbCommand command = Transaction.Connection.CreateCommand();
            command.Transaction = Transaction;
            command.CommandText = Sql;
            for (int i = 0; i < Values.Length; i++)
            {
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = "@p" + i;
                parameter.Value = Values[i] ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
            return command;
        }
    }
}
