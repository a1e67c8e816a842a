// Stand-in for the ERP host's assemblies (see README): what every document engine does.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using MercatorApi;

namespace MercatorUi.Engine
{
    public abstract class EngineBase : Interfaces.IEngine, IDisposable
    {
        public DataSet DataSet { get; private set; }
        public string LastError { get; protected set; }
        public string UniqueIdForExtApp { get; private set; }
        public bool IsNew { get; private set; }
        public bool MultiUserLocked { get; private set; }
        public bool ReadOnly => MultiUserLocked;
        public bool IsModified => DataSet != null && DataSet.HasChanges();
        public string UserName => Globals.MercatorNomUtil;
        public long ForcedNumber { get; set; }
        public long SavedNumber { get; private set; }
        public string DocLockIdent => HeaderTable + "|" + Header["ID"];
        public DataRow SEQUENC => Row("SEQUENC");
        public long Piece => Col<long>("PIECE");
        public int Type => Col<int>("TYPE");
        public virtual string Text => $"{Kind} {SequenceKey} {(IsNew ? "new" : Piece.ToString())}";

        protected bool CreatedForExisting { get; private set; }
        protected abstract string HeaderTable { get; }
        protected abstract string Kind { get; }
        // The journal, or the type as text, whose SEQUENC row numbers the document; null where none does.
        protected abstract string SequenceKey { get; }
        protected virtual string[] LineTables => new string[0];
        protected virtual string ItemColumn => "ID_ARTICLE";
        protected virtual string PriceColumn => "PRIX";
        protected DataRow Header => DataSet.Tables[HeaderTable].Rows[0];
        protected DataTable Lines => DataSet.Tables[LineTables[0]];

        protected DataRow Row(string table)
        {
            DataTable t = DataSet?.Tables[table];
            return t != null && t.Rows.Count > 0 ? t.Rows[0] : null;
        }

        protected T Col<T>(string column)
        {
            return Api.To<T>(Header[column]);
        }

        protected T Setting<T>(string name)
        {
            DataRow s = SEQUENC;
            return s != null && s.Table.Columns.Contains(name) ? Api.To<T>(s[name]) : default(T);
        }

        protected bool Fail(string message)
        {
            LastError = message;
            return false;
        }

        // Every change starts here: it clears LastError and refuses a read-only engine.
        protected bool CanChange()
        {
            LastError = null;
            return !ReadOnly || Fail("Document " + DocLockIdent + " is locked by another user.");
        }

        protected DataTable Query(string sql, params object[] args)
        {
            DataTable t = Globals.Select(sql, args);
            if (t == null)
                LastError = Api.LastError;
            return t;
        }

        protected bool Put(string name, DataTable t)
        {
            if (DataSet.Tables.Contains(name))
                DataSet.Tables.Remove(name);
            t.TableName = name;
            DataSet.Tables.Add(t);
            return true;
        }

        protected bool Load(string name, string sql, params object[] args)
        {
            DataTable t = Query(sql, args);
            return t != null && Put(name, t);
        }

        private bool LoadSequenc()
        {
            return SequenceKey == null || Load("SEQUENC", "SELECT * FROM SEQUENC WHERE ID = @p0", SequenceKey);
        }

        // The first row that sql finds; null with LastError where there is none.
        protected DataRow Find(string notFound, string sql, params object[] args)
        {
            DataTable t = Query(sql, args);
            if (t != null && t.Rows.Count == 0)
                LastError = notFound;
            return t != null && t.Rows.Count > 0 ? t.Rows[0] : null;
        }

        // Loads a master row into table `name` of the DataSet; false with LastError where there is none.
        protected bool Require(string name, string table, string id, string where = "ID = @p0", params object[] more)
        {
            DataRow row = Find($"{table} «{id}» not found.", $"SELECT * FROM {table} WHERE {where}", new object[] { id }.Concat(more).ToArray());
            return row != null && Put(name, row.Table);
        }

        // Opens the header (a new one where isNew, filled by fill), its SEQUENC row and its lines.
        protected bool Open(bool isNew, string where, Action<DataRow> fill, params object[] args)
        {
            DataSet = new DataSet();
            IsNew = isNew;
            CreatedForExisting = !isNew;
            if (!Load(HeaderTable, $"SELECT * FROM {HeaderTable} WHERE {(isNew ? "0" : where)}", args))
                return false;
            DataTable h = DataSet.Tables[HeaderTable];
            if (isNew)
            {
                DataRow row = h.NewRow();
                row["ID"] = Guid.NewGuid().ToString();
                fill(row);
                h.Rows.Add(row);
            }
            else if (h.Rows.Count == 0)
                return Fail($"No document in {HeaderTable} for {string.Join(", ", args)}.");
            if (!LoadSequenc())
                return false;
            foreach (string line in LineTables)
            {
                if (!Load(line, $"SELECT * FROM {line} WHERE ID_PIEDS = @p0 ORDER BY LIGNE", Header["ID"]))
                    return false;
            }
            return true;
        }

        // Registers an opened engine; one that failed to open keeps a null DataSet.
        protected void Start(bool opened)
        {
            if (!opened)
            {
                DataSet = null;
                return;
            }
            MultiUserLocked = Globals.EnginesUsedByExtApp.Values.OfType<EngineBase>().Any(e => e.DocLockIdent == DocLockIdent);
            UniqueIdForExtApp = Guid.NewGuid().ToString();
            Globals.EnginesUsedByExtApp[UniqueIdForExtApp] = this;
        }

        public void Close()
        {
            if (UniqueIdForExtApp != null)
                Globals.EnginesUsedByExtApp.TryRemove(UniqueIdForExtApp, out _);
        }

        public void Dispose()
        {
            DataSet?.Dispose();
            DataSet = null;
        }

        public bool Save()
        {
            if (!CanChange())
                return false;
            SqlCommand cmd = new SqlCommand();
            StringBuilder sql = new StringBuilder();
            long number = 0;
            if (SequenceKey != null)
            {
                number = Piece;
                if (IsNew)
                {
                    number = ForcedNumber;
                    if (number <= 0)
                    {
                        DataTable seq = Query("SELECT PIECE FROM SEQUENC WHERE ID = @p0", SequenceKey);
                        if (seq == null)
                            return false;
                        number = seq.Rows.Count == 0 ? 1 : Api.To<long>(seq.Rows[0][0]) + 1;
                    }
                    sql.Append("INSERT OR IGNORE INTO SEQUENC (ID, PIECE) VALUES (@seq, 0); UPDATE SEQUENC SET PIECE = @num WHERE ID = @seq;");
                    cmd.Parameters.AddWithValue("@seq", SequenceKey);
                    cmd.Parameters.AddWithValue("@num", number);
                    Header["PIECE"] = number;
                }
            }
            Insert(sql, cmd, "INSERT OR REPLACE", Header);
            foreach (string line in LineTables.Where(DataSet.Tables.Contains))
            {
                sql.Append($"DELETE FROM {line} WHERE ID_PIEDS = @id;");
                DataRowCollection rows = DataSet.Tables[line].Rows;
                for (int i = 0; i < rows.Count; i++)
                {
                    rows[i]["LIGNE"] = i + 1;
                    Insert(sql, cmd, "INSERT", rows[i]);
                }
            }
            cmd.Parameters.AddWithValue("@id", Header["ID"]);
            cmd.CommandText = sql.ToString();
            if (!Api.SqlExec(Globals.RepData, cmd))
            {
                if (IsNew && SequenceKey != null)
                    Header["PIECE"] = DBNull.Value;
                return Fail(Api.LastError);
            }
            DataSet.AcceptChanges();
            IsNew = false;
            SavedNumber = number;
            return LoadSequenc();
        }

        private static void Insert(StringBuilder sql, SqlCommand cmd, string verb, DataRow row)
        {
            string[] columns = row.Table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray();
            string[] names = columns.Select(c => "@v" + cmd.Parameters.Count + "_" + c).ToArray();
            for (int i = 0; i < columns.Length; i++)
                cmd.Parameters.AddWithValue(names[i], row[columns[i]]);
            sql.Append($"{verb} INTO {row.Table.TableName} ({string.Join(", ", columns)}) VALUES ({string.Join(", ", names)});");
        }

        public int AppendLine()
        {
            if (!CanChange())
                return -1;
            DataRow row = Lines.NewRow();
            row["ID_PIEDS"] = Header["ID"];
            row["DL_ID"] = Guid.NewGuid().ToString();
            row["LIGNE"] = Lines.Rows.Count + 1;
            Lines.Rows.Add(row);
            return Lines.Rows.Count - 1;
        }

        public int AppendLine(bool ifLastLineIsNotBlank)
        {
            int last = Lines.Rows.Count - 1;
            if (ifLastLineIsNotBlank && last >= 0 && Lines.Rows[last][ItemColumn] == DBNull.Value)
                return CanChange() ? last : -1;
            return AppendLine();
        }

        protected bool CheckRow(DataTable table, int row)
        {
            return CanChange() && (row >= 0 && row < table.Rows.Count || Fail($"Bad index {row} for a line of {table.TableName}."));
        }

        public bool InsertItem(string id, int row, double defaultQ = 1)
        {
            if (!CheckRow(Lines, row))
                return false;
            DataRow item = Find($"Item «{id}» not found.", "SELECT ID, NOM, PRIX FROM STOCK WHERE ID = @p0", id);
            if (item == null)
                return false;
            DataRow line = Lines.Rows[row];
            line[ItemColumn] = id;
            line["NOM"] = item["NOM"];
            line[PriceColumn] = item["PRIX"];
            line["Q"] = defaultQ;
            return true;
        }

        public virtual bool UpdateAmounts()
        {
            if (!CanChange())
                return false;
            double total = 0;
            foreach (DataRow line in Lines.Rows)
            {
                double amount = Api.To<double>(line["Q"]) * Api.To<double>(line[PriceColumn]);
                Api.SmartReplace(line, "TOTAL", amount);
                total += amount;
            }
            Api.SmartReplace(Header, "TOTAL", total);
            return true;
        }

        // The open document becomes a new, unsaved copy; change sets its new journal or type.
        protected bool Transform(Action<DataRow> change)
        {
            if (!CanChange())
                return false;
            string id = Guid.NewGuid().ToString();
            Header["ID"] = id;
            Header["PIECE"] = DBNull.Value;
            change(Header);
            foreach (string line in LineTables.Where(DataSet.Tables.Contains))
            {
                foreach (DataRow row in DataSet.Tables[line].Rows)
                    row["ID_PIEDS"] = id;
            }
            IsNew = true;
            ForcedNumber = 0;
            SavedNumber = 0;
            return LoadSequenc();
        }

        // Merges the lines that share the columns of key, their Q summed; null where there are no lines.
        protected bool? Group(params string[] key)
        {
            if (!CanChange())
                return false;
            if (Lines.Rows.Count == 0)
                return null;
            foreach (IGrouping<string, DataRow> group in Lines.Rows.Cast<DataRow>().Where(r => r[ItemColumn] != DBNull.Value)
                .GroupBy(r => string.Join("|", key.Select(k => r[k]))).ToList())
            {
                DataRow first = group.First();
                first["Q"] = group.Sum(r => Api.To<double>(r["Q"]));
                foreach (DataRow other in group.Skip(1))
                    Lines.Rows.Remove(other);
            }
            return true;
        }
    }
}
