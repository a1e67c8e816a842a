// Stand-in for the ERP host's assemblies (see README): a CRM action on a master record.
using System;
using System.Data;
using MercatorApi;

namespace MercatorUi.Engine.Crm
{
    public class ActionEngine : EngineBase
    {
        protected override string HeaderTable => "ACTIONS";
        protected override string Kind => "Action";
        protected override string SequenceKey => null;

        public DataRow ACTIONS => Header;
        public DataRow ACTTEMPL => Row("ACTTEMPL");
        public DataRow SIG => Row("SIG");
        public string Id => Col<string>("ID");
        public Sig._SigEnum Module => Col<Sig._SigEnum>("MODULE");
        public string IdSig => Col<string>("ID_SIG");
        public bool GenAuto => Header["ID_ACTTEMPL"] != DBNull.Value;
        public override string Text => Col<string>("TEXTE");

        public static ActionEngine InitNew(Sig._SigEnum module, string id_sig, string id_actempl)
        {
            ActionEngine e = new ActionEngine();
            bool template = !string.IsNullOrEmpty(id_actempl);
            e.Start(e.Open(true, null, h =>
                {
                    h["MODULE"] = module.ToString();
                    h["ID_SIG"] = id_sig;
                    h["FAIT"] = false;
                    if (template)
                        h["ID_ACTTEMPL"] = id_actempl;
                })
                && e.Require("SIG", module.ToString(), id_sig)
                && (!template || e.Require("ACTTEMPL", "ACTTEMPL", id_actempl))
                && e.FillText());
            return e;
        }

        public static ActionEngine InitExisting(string id, Sig._SigEnum module, string id_sig)
        {
            ActionEngine e = new ActionEngine();
            e.Start(e.Open(false, "ID = @p0", null, id)
                && e.Require("SIG", module.ToString(), id_sig)
                && (!e.GenAuto || e.Require("ACTTEMPL", "ACTTEMPL", e.Col<string>("ID_ACTTEMPL"))));
            return e;
        }

        private bool FillText()
        {
            if (ACTTEMPL != null)
                Header["TEXTE"] = ACTTEMPL["TEXTE"];
            return true;
        }

        public bool MarkAsDone(bool done)
        {
            if (!CanChange())
                return false;
            Api.SmartReplace(Header, "FAIT", done);
            return true;
        }
    }
}
