// Stand-in for the ERP host's assemblies (see README): sales and purchase documents.
using System;
using System.Data;
using System.Linq;
using MercatorApi;

namespace MercatorUi.Engine.Gescom
{
    public static class Billing
    {
        public enum TypeVAEnum
        {
            V,
            A
        }
    }

    public class BillingEngine : EngineBase
    {
        protected override string HeaderTable => "PIEDS";
        protected override string Kind => "Billing";
        protected override string SequenceKey => Journal;
        protected override string[] LineTables => new[] { "LIGNES" };
        protected override string PriceColumn => "PU";

        public DataRow PIEDS => Header;
        public DataTable LIGNES => Lines;
        public DataRow CLI => Row("CLI");
        public DataRow CLI_LIV => Row("CLI_LIV");
        public DataRow FOU => Row("FOU");
        public DataRow TIERS => Row("TIERS");
        public DataTable COD_TVA => DataSet.Tables["COD_TVA"];
        public DataTable PAIEM => DataSet.Tables["PAIEM"];
        public DataTable MAGASINS => DataSet.Tables["MAGASINS"];
        public DataTable TARIFS => DataSet.Tables["TARIFS"];
        public string Id => Col<string>("ID");
        public string Journal => Col<string>("JOURNAL");
        public Billing.TypeVAEnum TypeVA => Col<Billing.TypeVAEnum>("TYPE_VA");
        public Billing.TypeVAEnum TypeVAP => TypeVA;
        public bool CreatedForExistingBilling => CreatedForExisting;
        public string VarQ => Setting<string>(nameof(VarQ));
        public int NiveauBO => Setting<int>(nameof(NiveauBO));
        public int Tiroir => Setting<int>(nameof(Tiroir));
        public bool ConverInv => Setting<bool>(nameof(ConverInv));
        public string LibDev => Dev()?["NOM"] as string;
        public int NDec
        {
            get
            {
                DataRow dev = Dev();
                return dev == null ? Globals.DEC_DEV_B : Api.To<int>(dev["NDEC"]);
            }
        }
        public int NDecPu => Globals.N_DEC_P;
        public string DisplayFormat => Format(NDec);
        public string DisplayFormatPu => Format(NDecPu);

        private string Tiers => TypeVA == Billing.TypeVAEnum.V ? "CLI" : "FOU";

        private static string Format(int decimals)
        {
            return decimals > 0 ? "0." + new string('0', decimals) : "0";
        }

        private DataRow Dev()
        {
            DataTable t = Query("SELECT * FROM DEV WHERE ID = @p0", Header["ID_DEV"]);
            return t != null && t.Rows.Count > 0 ? t.Rows[0] : null;
        }

        public static BillingEngine InitNew(Billing.TypeVAEnum typeVA, int type, string journal)
        {
            return new BillingEngine().Init(true, null, typeVA, type, journal);
        }

        public static BillingEngine InitExisting(Billing.TypeVAEnum typeVA, int type, string id, string journal, long piece)
        {
            return new BillingEngine().Init(false, string.IsNullOrEmpty(id) ? "JOURNAL = @p1 AND PIECE = @p2" : "ID = @p0", typeVA, type, id, journal, piece);
        }

        private BillingEngine Init(bool isNew, string where, Billing.TypeVAEnum typeVA, int type, params object[] args)
        {
            Start(Open(isNew, where, h =>
                {
                    h["TYPE_VA"] = typeVA.ToString();
                    h["TYPE"] = type;
                    h["JOURNAL"] = args[0];
                }, args)
                && Load("COD_TVA", "SELECT * FROM COD_TVA") && Load("PAIEM", "SELECT * FROM PAIEM")
                && Load("MAGASINS", "SELECT * FROM MAGASINS") && Load("TARIFS", "SELECT * FROM TARIFS")
                && Load("CLI", "SELECT * FROM CLI WHERE ID = @p0 AND @p1 = 'V'", Header["ID_TIERS"], Header["TYPE_VA"])
                && Load("FOU", "SELECT * FROM FOU WHERE ID = @p0 AND @p1 = 'A'", Header["ID_TIERS"], Header["TYPE_VA"])
                && Load("TIERS", $"SELECT * FROM {Tiers} WHERE ID = @p0", Header["ID_TIERS"])
                && Load("CLI_LIV", "SELECT * FROM CLI_LIV WHERE ID = @p0", Header["ID_CLI_LIV"]));
            return this;
        }

        public bool ApplyCustomerSupplier(string id)
        {
            if (!CanChange() || !Require(Tiers, Tiers, id))
                return false;
            Put("TIERS", DataSet.Tables[Tiers].Copy());
            Api.SmartReplace(Header, "ID_TIERS", id);
            if (TIERS["ID_DEV"] != DBNull.Value)
                Api.SmartReplace(Header, "ID_DEV", TIERS["ID_DEV"]);
            return true;
        }

        public bool ApplyCliLiv(string id)
        {
            if (!CanChange() || !Require("CLI_LIV", "CLI_LIV", id, "ID = @p0 AND ID_CLI = @p1", Header["ID_TIERS"]))
                return false;
            Api.SmartReplace(Header, "ID_CLI_LIV", id);
            return true;
        }

        public bool ChangeCurrency(string id)
        {
            if (!CanChange() || Find($"DEV «{id}» not found.", "SELECT ID FROM DEV WHERE ID = @p0", id) == null)
                return false;
            Api.SmartReplace(Header, "ID_DEV", id);
            return true;
        }

        public bool Group()
        {
            return Group("ID_ARTICLE", "PU") ?? false;
        }

        public bool Sort(string criteria)
        {
            if (!CanChange())
                return false;
            object[][] rows;
            try
            {
                rows = new DataView(Lines) { Sort = criteria }.Cast<DataRowView>().Select(v => v.Row.ItemArray).ToArray();
            }
            catch (Exception exc)
            {
                return Fail(exc.Message);
            }
            Lines.Rows.Clear();
            for (int i = 0; i < rows.Length; i++)
                Lines.Rows.Add(rows[i])["LIGNE"] = i + 1;
            return true;
        }

        public void ChangeQLiens(DataRow row, bool changePrix, double qNew, double qPrevious)
        {
            foreach (DataRow line in Lines.Rows.Cast<DataRow>().Where(r => r["ID_LIEN"].Equals(row["DL_ID"])))
            {
                line["Q"] = Api.To<double>(line["Q"]) * qNew / qPrevious;
                if (changePrix)
                    line["TOTAL"] = Api.To<double>(line["Q"]) * Api.To<double>(line["PU"]);
            }
        }

        public bool TransformDown(string newJournal)
        {
            return Transform(h => h["JOURNAL"] = newJournal);
        }

        public bool TransformEqual(string newJournal)
        {
            return Transform(h => h["JOURNAL"] = newJournal);
        }

        public bool TransformUp(string newJournal)
        {
            return Transform(h => h["JOURNAL"] = newJournal);
        }
    }
}
