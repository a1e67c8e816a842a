// Stand-in for the ERP host's assemblies (see README): the API helpers that src/ calls, on a SQLite database.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Mono.Data.Sqlite;

namespace MercatorApi
{
    public enum ApiLangues
    {
        Fr,
        Nl,
        En
    }

    public static class Api
    {
        public static bool IsWeb;

        [ThreadStatic]
        public static string LastError;

        public static void MainDirUpdate(string mainDir, string notUsed1, string notUsed2, MercatorUi.Delegates.GenericDelegateVoid1String log)
        {
            string dir = LocalPath(mainDir);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
                log("Directory " + dir + " created.");
            }
        }

        public static DataSet Zselect(string repData, string sql)
        {
            return Zselect(repData, new SqlCommand(sql));
        }

        internal static DataSet Zselect(string repData, SqlCommand cmd)
        {
            try
            {
                DataSet ds = new DataSet();
                using (SqliteConnection cn = Open(repData))
                using (SqliteDataAdapter adapter = new SqliteDataAdapter(ToSqlite(cmd, cn)))
                {
                    adapter.Fill(ds);
                }
                LastError = null;
                return ds;
            }
            catch (Exception exc)
            {
                LastError = exc.Message;
                return null;
            }
        }

        // Runs the whole CommandText in one transaction.
        public static bool SqlExec(string repData, SqlCommand cmd)
        {
            try
            {
                using (SqliteConnection cn = Open(repData))
                using (SqliteTransaction tr = cn.BeginTransaction())
                using (SqliteCommand command = ToSqlite(cmd, cn))
                {
                    command.Transaction = tr;
                    command.ExecuteNonQuery();
                    tr.Commit();
                }
                LastError = null;
                return true;
            }
            catch (Exception exc)
            {
                LastError = exc.Message;
                return false;
            }
        }

        private static SqliteConnection Open(string repData)
        {
            SqliteConnection cn = new SqliteConnection(repData);
            cn.Open();
            return cn;
        }

        private static SqliteCommand ToSqlite(SqlCommand cmd, SqliteConnection cn)
        {
            SqliteCommand command = new SqliteCommand(cmd.CommandText, cn);
            foreach (SqlParameter p in cmd.Parameters)
                command.Parameters.Add(new SqliteParameter(p.ParameterName, p.Value ?? DBNull.Value));
            return command;
        }

        public static string Xsha1(string s)
        {
            using (SHA1 sha = SHA1.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(s))).Replace("-", "");
            }
        }

        public static object IsNull(object a, object b)
        {
            return a ?? b;
        }

        public static void SmartReplace(DataRow row, string column, object value)
        {
            object v = value ?? DBNull.Value;
            Type type = row.Table.Columns[column].DataType;
            if (v != DBNull.Value && v.GetType() != type)
                v = Convert.ChangeType(v, type, CultureInfo.InvariantCulture);
            if (!row[column].Equals(v))
                row[column] = v;
        }

        public static DateTime ConvertToDateTime(string s)
        {
            return DateTime.ParseExact(s, new[] { "yyyyMMdd", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }

        public static string DataSetToXmlString(DataSet ds)
        {
            using (StringWriter writer = new StringWriter())
            {
                ds.WriteXml(writer, XmlWriteMode.WriteSchema);
                return writer.ToString();
            }
        }

        // A stored value as type T: T's default for none, booleans also from "1"/"0", enums by name or number.
        internal static T To<T>(object value)
        {
            if (value == null || value == DBNull.Value)
                return default(T);
            Type type = typeof(T);
            if (type.IsEnum)
                return (T)Enum.Parse(type, value.ToString(), true);
            if (type == typeof(bool) && value is string s && int.TryParse(s, out int i))
                return (T)(object)(i != 0);
            return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        // The host's paths use backslashes; this machine's file system takes slashes.
        internal static string LocalPath(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }
    }
}

namespace MercatorCryptorEngine
{
    public static class CryptorEngine
    {
        public static bool UseLocalMachineStore;
    }
}
