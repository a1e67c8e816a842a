// Stand-in for the ERP host's assemblies (see README): inventory and transfer documents.
using System.Data;

namespace MercatorUi.Engine.Gescom
{
    public abstract class StockEngine : EngineBase
    {
        protected override string HeaderTable => "PIEDS_D";
        protected override string SequenceKey => Type.ToString();
        protected override string[] LineTables => new[] { "LIGNES_D" };

        public DataRow PIEDS_D => Header;
        public DataTable LIGNES_D => Lines;
        public DataTable MAGASINS => DataSet.Tables["MAGASINS"];
        public string IdDoc => Col<string>("ID");
        public string Nature => Setting<string>(nameof(Nature));

        protected static T Init<T>(T e, bool isNew, int type, string id_doc, long piece) where T : StockEngine
        {
            bool byId = !string.IsNullOrEmpty(id_doc);
            e.Start(e.Open(isNew, byId ? "ID = @p0" : "TYPE = @p1 AND PIECE = @p2", h => h["TYPE"] = type, id_doc, type, piece)
                && e.Load("MAGASINS", "SELECT * FROM MAGASINS"));
            if (isNew && e.DataSet != null)
                e.Header["NATURE"] = e.Nature;
            return e;
        }

        public bool TransformDown(int newType)
        {
            return Transform(h => h["TYPE"] = newType);
        }

        public bool TransformUp(int newType)
        {
            return Transform(h => h["TYPE"] = newType);
        }
    }

    public class InventoryEngine : StockEngine
    {
        protected override string Kind => "Inventory";

        public bool CreatedForExistingInventory => CreatedForExisting;

        public static InventoryEngine InitNew(int type)
        {
            return Init(new InventoryEngine(), true, type, null, 0);
        }

        public static InventoryEngine InitExisting(int type, string id_doc, long piece)
        {
            return Init(new InventoryEngine(), false, type, id_doc, piece);
        }

        public bool? Group()
        {
            return Group("ID_ARTICLE");
        }
    }

    public class TransferEngine : StockEngine
    {
        protected override string Kind => "Transfer";

        public bool CreatedForExistingTransfer => CreatedForExisting;

        public static TransferEngine InitNew(int type)
        {
            return Init(new TransferEngine(), true, type, null, 0);
        }

        public static TransferEngine InitExisting(int type, string id_doc, long piece)
        {
            return Init(new TransferEngine(), false, type, id_doc, piece);
        }
    }
}
