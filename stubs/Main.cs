// Stand-in for the ERP host's assemblies (see README): start, settings and the shared types that src/ calls.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using MercatorApi;
using Mono.Data.Sqlite;

namespace MercatorUi.Interfaces
{
    public interface IEngine
    {
        void Close();
    }
}

namespace MercatorUi
{
    public static class Delegates
    {
        public delegate void GenericDelegateVoid1String(string s);
    }

    public static class Sig
    {
        public enum _SigEnum
        {
            CLI,
            FOU,
            GEN,
            STOCK
        }
    }

    public enum PeriodicityEnum
    {
        Monthly,
        Quarterly
    }

    public enum MercatorAppl
    {
        Standard
    }

    public class Main : IDisposable
    {
        public delegate void ShadowUpdatedEventHandler(ShadowUpdatedEventArgs e);

        public static event ShadowUpdatedEventHandler ShadowUpdated;

        public class ShadowUpdatedEventArgs
        {
            public string SourceAssembly { get; set; }
            public Version SourceAssemblyVersion { get; set; }
            public string TargetAssembly { get; set; }
            public Version TargetAssemblyVersion { get; set; }
            public bool IsOK { get; set; }
            public Exception Exception { get; set; }
        }

        public Main(string mainDir, string sName, string sUser, string sPwd, Delegates.GenericDelegateVoid1String log)
        {
            string file = Path.GetFullPath(Path.Combine(Api.LocalPath(mainDir), Api.LocalPath(sName)));
            Globals.MainDir = mainDir;
            Globals.SqlServer = sName;
            Globals.DatabaseName = Path.GetFileNameWithoutExtension(file);
            Globals.RepData = "Data Source=" + file + ";Version=3;Default Timeout=30";
            Globals.MercatorNomUtil = sUser;
            Globals.CurrentSessionId = Guid.NewGuid().ToString();
            Globals.CurrentSpId = Process.GetCurrentProcess().Id;
            string schema;
            using (StreamReader reader = new StreamReader(typeof(Main).Assembly.GetManifestResourceStream("schema.sql")))
                schema = reader.ReadToEnd();
            if (!Api.SqlExec(Globals.RepData, new SqlCommand(schema)))
                throw new ApplicationException(Api.LastError);
            log("Database " + file + " opened.");
        }

        public static void ShadowUpdate(string mainDir, string logFile)
        {
            foreach (string source in Directory.GetFiles(Api.LocalPath(mainDir), "*.dll"))
            {
                string target = Path.Combine(HttpRuntime.BinDirectory, Path.GetFileName(source));
                if (!File.Exists(target))
                    continue;
                ShadowUpdatedEventArgs e = new ShadowUpdatedEventArgs { SourceAssembly = source, TargetAssembly = target };
                try
                {
                    e.SourceAssemblyVersion = AssemblyName.GetAssemblyName(source).Version;
                    e.TargetAssemblyVersion = AssemblyName.GetAssemblyName(target).Version;
                }
                catch (BadImageFormatException)
                {
                    continue;
                }
                if (e.TargetAssemblyVersion >= e.SourceAssemblyVersion)
                    continue;
                try
                {
                    File.Copy(source, target, true);
                    e.IsOK = true;
                }
                catch (Exception exc)
                {
                    e.Exception = exc;
                }
                File.AppendAllText(Api.LocalPath(logFile), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {source} {e.SourceAssemblyVersion} -> {target} {e.TargetAssemblyVersion}: {(e.IsOK ? "OK" : e.Exception.Message)}{Environment.NewLine}");
                ShadowUpdated?.Invoke(e);
            }
        }

        public void Dispose()
        {
            foreach (Interfaces.IEngine engine in Globals.EnginesUsedByExtApp.Values.ToList())
                engine.Close();
        }
    }

    // Every setting is read from the database when asked.
    public static class Globals
    {
        public static string MainDir;
        public static string SqlServer;
        public static string DatabaseName;
        public static string RepData;
        public static string MercatorNomUtil;
        public static string CurrentSessionId;
        public static int CurrentSpId;
        public static ApiLangues Langue;
        public static readonly ConcurrentDictionary<string, Interfaces.IEngine> EnginesUsedByExtApp = new ConcurrentDictionary<string, Interfaces.IEngine>();

        // The result of sql, its values bound as @p0, @p1...; null with Api.LastError where it fails.
        internal static DataTable Select(string sql, params object[] args)
        {
            SqlCommand cmd = new SqlCommand(sql);
            for (int i = 0; i < args.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
            DataSet ds = Api.Zselect(RepData, cmd);
            if (ds == null)
                return null;
            DataTable t = ds.Tables[0];
            ds.Tables.Remove(t);
            return t;
        }

        private static Dictionary<string, string> Table(string table)
        {
            return Select("SELECT ID, VALEUR FROM " + table).Rows.Cast<DataRow>().ToDictionary(r => (string)r["ID"], r => r["VALEUR"] as string);
        }

        private static T Param<T>(string id)
        {
            DataTable t = Select("SELECT VALEUR FROM PARAMS WHERE ID = @p0", id);
            return t.Rows.Count == 0 ? default(T) : Api.To<T>(t.Rows[0][0]);
        }

        public static Dictionary<string, string> Params => Table("PARAMS");
        public static Dictionary<string, string> ParamIdentif => Table("PARAM_IDENTIF");
        public static Dictionary<string, string> ParamPos => Table("PARAM_POS");

        public static DataRow CurrentUser
        {
            get
            {
                DataTable t = Select("SELECT ID, NOM FROM USERS WHERE ID = @p0", MercatorNomUtil);
                return t.Rows.Count == 0 ? null : t.Rows[0];
            }
        }

        public static string DepotDefNom
        {
            get
            {
                DataTable t = Select("SELECT NOM FROM MAGASINS WHERE ID = @p0", DepotDef);
                return t.Rows.Count == 0 ? null : t.Rows[0][0] as string;
            }
        }

        public static int MercatorVersion => typeof(Globals).Assembly.GetName().Version.Major;
        public static int SqlServerMajorVersion => int.Parse(SqliteConnection.SQLiteVersion.Split('.')[0]);

        public static bool DateMDY => Param<bool>(nameof(DateMDY));
        public static string DepotDef => Param<string>(nameof(DepotDef));
        public static string ComplSqlPwdDb => Param<string>(nameof(ComplSqlPwdDb));
        public static string MercatorNomSite => Param<string>(nameof(MercatorNomSite));
        public static string MercatorOptions => Param<string>(nameof(MercatorOptions));
        public static MercatorAppl MercatorAppl => Param<MercatorAppl>(nameof(MercatorAppl));
        public static bool MercatorComptaAvailable => Param<bool>(nameof(MercatorComptaAvailable));
        public static bool AnyComptaAvailable => Param<bool>(nameof(AnyComptaAvailable));
        public static string PictQ => Param<string>(nameof(PictQ));
        public static string PictP => Param<string>(nameof(PictP));
        public static string PictBase => Param<string>(nameof(PictBase));
        public static string PictCpta => Param<string>(nameof(PictCpta));
        public static string PictCptaDC => Param<string>(nameof(PictCptaDC));
        public static string DebitSign => Param<string>(nameof(DebitSign));
        public static string CreditSign => Param<string>(nameof(CreditSign));
        public static int DEC_DEV_B => Param<int>(nameof(DEC_DEV_B));
        public static int DEC_DEV_C => Param<int>(nameof(DEC_DEV_C));
        public static int N_DEC_Q => Param<int>(nameof(N_DEC_Q));
        public static int N_DEC_P => Param<int>(nameof(N_DEC_P));
        public static int DEC_EURO => Param<int>(nameof(DEC_EURO));
        public static double TAUX_EUR => Param<double>(nameof(TAUX_EUR));
        public static int OffsetFiscalYear => Param<int>(nameof(OffsetFiscalYear));
        public static PeriodicityEnum PeridocityImm => Param<PeriodicityEnum>(nameof(PeridocityImm));
        public static PeriodicityEnum PeridocityCpta => Param<PeriodicityEnum>(nameof(PeridocityCpta));
    }
}
