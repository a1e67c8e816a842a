// Stand-in for the ERP host's assemblies (see README): an accounting entry.
using System;
using System.Data;
using System.Linq;
using MercatorApi;

namespace MercatorUi.Engine.Cpta
{
    public class BookingEngine : EngineBase
    {
        protected override string HeaderTable => "PIEDS_C";
        protected override string Kind => "Booking";
        protected override string SequenceKey => Journal;
        protected override string[] LineTables => IsAnaSimpl ? new[] { "LIGNES_C", "LIGNES_ISTAT" } : new[] { "LIGNES_C", "LIGNES_C_ANA", "LIGNES_ISTAT" };
        protected override string ItemColumn => "ID_COMPTE";

        public DataRow PIEDS_C => Header;
        public DataRow CLI => Row("CLI");
        public DataRow FOU => Row("FOU");
        public DataTable LIGNES_C => DataSet.Tables["LIGNES_C"];
        public DataTable LIGNES_C_ANA => DataSet.Tables["LIGNES_C_ANA"];
        public DataTable LIGNES_ISTAT => DataSet.Tables["LIGNES_ISTAT"];
        public DataTable TVACODES => DataSet.Tables["TVACODES"];
        public string Journal => Col<string>("JOURNAL");
        public int NumEx => Col<int>("NUM_EX");
        public bool CreatedForExistingBooking => CreatedForExisting;
        public string DisplayFormat => Globals.PictCpta;
        public string DlIdHeader => LIGNES_C.Rows.Count == 0 ? null : LIGNES_C.Rows[0]["DL_ID"] as string;
        public bool Credit => Setting<bool>(nameof(Credit));
        public bool IsAnaSimpl => Setting<bool>(nameof(IsAnaSimpl));
        public bool ConverInv => Setting<bool>(nameof(ConverInv));
        public string AccountIdDefault => Setting<string>(nameof(AccountIdDefault));
        public string AccountLibDefault => Setting<string>(nameof(AccountLibDefault));
        public string AccountSigDefault => Setting<string>(nameof(AccountSigDefault));
        public string VatIdDefault => Setting<string>(nameof(VatIdDefault));
        public string IstatCodeDefault => Setting<string>(nameof(IstatCodeDefault));
        public string IstatLibDefault => Setting<string>(nameof(IstatLibDefault));
        public bool IstatQDefault => Setting<bool>(nameof(IstatQDefault));
        public bool BlockModifHeaderMatching => Setting<bool>(nameof(BlockModifHeaderMatching));
        public bool BlockVatCash => Setting<bool>(nameof(BlockVatCash));

        public static BookingEngine InitNew(int type, string journal)
        {
            BookingEngine e = new BookingEngine();
            e.Start(e.Open(true, null, h =>
                {
                    h["TYPE"] = type;
                    h["JOURNAL"] = journal;
                })
                && e.PeriodFromDate(DateTime.Today) && e.LoadLookups());
            return e;
        }

        public static BookingEngine InitExisting(int type, int num_ex, string journal, long piece)
        {
            BookingEngine e = new BookingEngine();
            e.Start(e.Open(false, "JOURNAL = @p0 AND NUM_EX = @p1 AND PIECE = @p2", null, journal, num_ex, piece) && e.LoadLookups());
            return e;
        }

        private bool LoadLookups()
        {
            string tiers = Col<string>("ID_TIERS");
            return Load("TVACODES", "SELECT * FROM COD_TVA")
                && Load("CLI", "SELECT * FROM CLI WHERE ID = @p0", tiers)
                && Load("FOU", "SELECT * FROM FOU WHERE ID = @p0 AND NOT EXISTS (SELECT 1 FROM CLI WHERE ID = @p0)", tiers);
        }

        public bool ApplyCustomerSupplier(string id)
        {
            if (!CanChange())
                return false;
            DataTable cli = Query("SELECT ID, NOM, ID_DEV FROM CLI WHERE ID = @p0", id);
            DataTable fou = Query("SELECT ID, NOM, ID_DEV FROM FOU WHERE ID = @p0", id);
            if (cli == null || fou == null)
                return false;
            if (cli.Rows.Count == 0 && fou.Rows.Count == 0)
                return Fail($"Customer or supplier «{id}» not found.");
            Put("CLI", cli.Rows.Count > 0 ? cli : cli.Clone());
            Put("FOU", cli.Rows.Count > 0 ? fou.Clone() : fou);
            Api.SmartReplace(Header, "ID_TIERS", id);
            return true;
        }

        public bool InsertAccount(Sig._SigEnum sig, string id, int row)
        {
            if (!CheckRow(LIGNES_C, row))
                return false;
            DataRow account = Find($"Account «{id}» not found in {sig}.", $"SELECT ID, NOM FROM {sig} WHERE ID = @p0", id);
            if (account == null)
                return false;
            DataRow line = LIGNES_C.Rows[row];
            line["SIG"] = sig.ToString();
            line["ID_COMPTE"] = id;
            line["NOM"] = account["NOM"];
            return true;
        }

        public int AppendLineAna(int plan, string dl_id)
        {
            if (!CanChange())
                return -1;
            if (LIGNES_C_ANA == null)
                LastError = "No table LIGNES_C_ANA for this journal.";
            else if (!LIGNES_C.Rows.Cast<DataRow>().Any(r => r["DL_ID"].Equals(dl_id)))
                LastError = $"No line «{dl_id}» in LIGNES_C.";
            if (LastError != null)
                return -1;
            DataRow row = LIGNES_C_ANA.NewRow();
            row["ID_PIEDS"] = Header["ID"];
            row["DL_ID"] = Guid.NewGuid().ToString();
            row["LIGNE"] = LIGNES_C_ANA.Rows.Count + 1;
            row["ID_LIGNE"] = dl_id;
            row["PLAN"] = plan;
            LIGNES_C_ANA.Rows.Add(row);
            return LIGNES_C_ANA.Rows.Count - 1;
        }

        public bool InsertAnaFull(string id_ana, int row, int plan)
        {
            if (LIGNES_C_ANA == null)
                return Fail("No table LIGNES_C_ANA for this journal.");
            return SetAna(LIGNES_C_ANA, id_ana, row, plan);
        }

        public bool InsertAnaSimpl(string id_ana, int row, int plan)
        {
            return SetAna(LIGNES_C, id_ana, row, plan);
        }

        private bool SetAna(DataTable lines, string id_ana, int row, int plan)
        {
            if (!CheckRow(lines, row) || Find($"Analytic account «{id_ana}» not found in plan {plan}.", "SELECT ID FROM ANA WHERE ID = @p0 AND PLAN = @p1", id_ana, plan) == null)
                return false;
            lines.Rows[row]["ID_ANA"] = id_ana;
            return true;
        }

        // The fiscal year starts OffsetFiscalYear months after January.
        public bool PeriodFromDate(DateTime date, string forcedPeriod = null, bool doNoReturnLastPerIfNotFound = false)
        {
            if (!CanChange())
                return false;
            DateTime fiscal = date.AddMonths(-Globals.OffsetFiscalYear);
            int period = Globals.PeridocityCpta == PeriodicityEnum.Quarterly ? (fiscal.Month + 2) / 3 : fiscal.Month;
            Api.SmartReplace(Header, "DATE", date);
            Api.SmartReplace(Header, "NUM_EX", fiscal.Year);
            Api.SmartReplace(Header, "PERIODE", string.IsNullOrEmpty(forcedPeriod) ? (object)period : forcedPeriod);
            return true;
        }

        public override bool UpdateAmounts()
        {
            if (!CanChange())
                return false;
            Api.SmartReplace(Header, "TOTAL", LIGNES_C.Rows.Cast<DataRow>().Select(r => Api.To<double>(r["MONTANT"])).Where(m => m > 0).Sum());
            return true;
        }
    }
}
