/*
 * Exercises sales documents through the billing engine. Data seeds a euro customer with a delivery
 * address, two currencies and two priced items, and Init opens a new sales document in a given
 * journal and returns its handle for B. The main test fills lines, then groups, links and totals
 * them, saves, and reopens the saved piece under lock. It then transforms the first document into
 * another journal and saves it there; the second test checks each error message.
 */
using System.Xml.Linq;
using Xunit;

[Collection("service")]
public class BillingTests(Service s)
{
    XElement B(string name, string id, params object[] args) => s.Engine("BillingEngine", name, id, args);

    /// <summary>
    /// Every document these tests open passes typeVA "V" and type 1 as they are.
    /// </summary>
    string Init(string journal) => s.Call("BillingEngineInitNew", "typeVA", "V", "type", 1, "journal", journal).V();

    void Data() => Assert.Null(s.Call("SqlExec", "reqSql", "INSERT OR REPLACE INTO CLI VALUES ('C1', 'Customer one', 'EUR'); INSERT OR REPLACE INTO CLI_LIV VALUES ('L1', 'C1', 'Depot'); " +
        "INSERT OR REPLACE INTO DEV VALUES ('EUR', 'Euro', 2), ('USD', 'Dollar', 3); INSERT OR REPLACE INTO STOCK VALUES ('A1', 'Apple', 2.5), ('B1', 'Banana', 1.2)").Error());

    [Fact]
    public void SalesDocumentIsFilledSavedReopenedAndTransformed()
    {
        Data();
        string id = Init("VEN");
        Assert.Equal("true", B("ApplyCustomerSupplier", id, "id_cli_or_fou", "C1").V());
        Assert.Equal("EUR", B("PIEDS", id).V("ID_DEV"));
        Assert.Equal("true", B("ApplyCliLiv", id, "id_cli_liv", "L1").V());
        Assert.Equal("true", B("ChangeCurrency", id, "id_dev", "USD").V());
        // USD carries 3 decimals, so the display format becomes 0.000.
        Assert.Equal(("Dollar", "3", "0.000"), (B("LibDev", id).V(), B("NDec", id).V(), B("DisplayFormat", id).V()));
        Assert.Equal("0", B("AppendLine", id).V());
        Assert.Equal("true", B("InsertItem", id, "idItem", "A1", "rowIndexLigne", 0).V());
        Assert.Equal("1", B("AppendLine2", id, "ifLastLineIsNotBlank", true).V());
        Assert.Equal("true", B("InsertItem2", id, "idItem", "B1", "rowIndexLigne", 1, "defaultQ", 4.0).V());
        Assert.Equal("2", B("AppendLine2", id, "ifLastLineIsNotBlank", true).V());
        Assert.Equal("2", B("AppendLine2", id, "ifLastLineIsNotBlank", true).V());
        Assert.Equal("true", B("InsertItem", id, "idItem", "A1", "rowIndexLigne", 2).V());
        Assert.Equal("true", B("Group", id).V());
        Assert.Equal(new[] { "2", "4" }, B("LIGNES", id).Col("Q"));
        Assert.Equal("true", B("UpdateLigne", id, "rowIndexLigne", 0, "columnName", "Q", "value", "3").V());
        Assert.Equal("true", B("UpdateLigne", id, "rowIndexLigne", 1, "columnName", "ID_LIEN", "value", B("LIGNES", id).V("DL_ID")).V());
        Assert.Equal("true", B("ChangeQLien", id, "rowIndexLigne", 0, "changePrix", true, "qNew", 6.0, "qPrevious", 3.0).V());
        Assert.Equal(new[] { "8", "9.6" }, new[] { B("LIGNES", id).Col("Q")[1], B("LIGNES", id).Col("TOTAL")[0] });
        Assert.Equal("true", B("UpdateAmounts", id).V());
        // 17.1 is A1's 3 × 2.5 plus B1's 8 × 1.2.
        Assert.Equal("17.1", B("PIEDS", id).V("TOTAL"));
        Assert.Equal("true", B("Sort", id, "criteria", "NOM DESC").V());
        Assert.Equal(new[] { "Banana", "Apple" }, B("LIGNES", id).Col("NOM"));
        Assert.Equal("true", B("UpdatePied", id, "columnName", "DATE", "value", "20261201").V());
        Assert.Equal("true", B("IsModified", id).V());
        Assert.Equal("true", B("Save", id).V());
        // The first save in journal VEN takes piece 1 and moves the sequence to 1.
        Assert.Equal(("1", "1", "false", "false"), (B("SavedNumber", id).V(), B("Piece", id).V(), B("IsNew", id).V(), B("IsModified", id).V()));
        Assert.Equal("1", B("SEQUENC", id).V("PIECE"));
        Assert.Equal("Billing VEN 1", B("Text", id).V());
        Assert.Equal(new[] { "Banana", "Apple" }, s.Call("Zselect", "reqSql", "SELECT NOM FROM LIGNES ORDER BY LIGNE").Col("NOM"));

        // With an empty id, the lookup goes by journal and piece.
        string again = s.Call("BillingEngineInitExisting", "typeVA", "V", "type", 1, "id", "", "journal", "VEN", "piece", 1).V();
        Assert.Equal(("true", "true", "true"), (B("MultiUserLocked", again).V(), B("ReadOnly", again).V(), B("CreatedForExistingBilling", again).V()));
        Assert.Equal(("Customer one", "Customer one", "Depot"), (B("CLI", again).V("NOM"), B("TIERS", again).V("NOM"), B("CLI_LIV", again).V("NOM")));
        Assert.Equal(2, B("LIGNES", again).Count("LIGNES"));
        Assert.Contains("locked", B("Save", again).Error());
        B("Close", again);
        Assert.Equal("Null object.", B("Text", again).Error());

        // Transforming gives the same handle a new, unsaved document in FAC, and FAC's sequence
        // also starts at 1, while the VEN piece stays stored.
        Assert.Equal("true", B("TransformUp", id, "newJournal", "FAC").V());
        Assert.Equal(("true", "FAC"), (B("IsNew", id).V(), B("Journal", id).V()));
        Assert.Equal("true", B("Save", id).V());
        Assert.Equal("1", B("SavedNumber", id).V());
        Assert.Equal(new[] { "FAC", "VEN" }, s.Call("Zselect", "reqSql", "SELECT JOURNAL FROM PIEDS ORDER BY JOURNAL").Col("JOURNAL"));
        B("Close", id);
    }

    [Fact]
    public void BillingErrorPaths()
    {
        Data();
        string id = Init("ERR");
        Assert.Equal("Null object.", B("Save", "nope").Error());
        Assert.Equal("Column «NOPE» does not exist in table PIEDS.", B("UpdatePied", id, "columnName", "NOPE", "value", "1").Error());
        // A new document has no lines yet, so index 0 is out of range until a line is appended.
        Assert.Equal("Bad index 0 for line to update.", B("UpdateLigne", id, "rowIndexLigne", 0, "columnName", "Q", "value", "1").Error());
        Assert.Equal("0", B("AppendLine", id).V());
        Assert.Contains("not in a correct format", B("UpdateLigne", id, "rowIndexLigne", 0, "columnName", "Q", "value", "many").Error());
        Assert.Equal("Item «NOPE» not found.", B("InsertItem", id, "idItem", "NOPE", "rowIndexLigne", 0).Error());
        Assert.Contains("Bad index 5", B("InsertItem", id, "idItem", "A1", "rowIndexLigne", 5).Error());
        Assert.Equal("CLI «NOPE» not found.", B("ApplyCustomerSupplier", id, "id_cli_or_fou", "NOPE").Error());
        // L1 is seeded for customer C1, but this document has no customer applied, and here L1 is
        // reported not found.
        Assert.Equal("CLI_LIV «L1» not found.", B("ApplyCliLiv", id, "id_cli_liv", "L1").Error());
        Assert.Equal("DEV «NOPE» not found.", B("ChangeCurrency", id, "id_dev", "NOPE").Error());
        Assert.NotNull(B("Sort", id, "criteria", "NOPE ASC").Error());
        var missing = s.Call("BillingEngineInitExisting", "typeVA", "V", "type", 1, "id", "nope", "journal", "", "piece", 0);
        Assert.Null(missing.V());
        Assert.Contains("No document", missing.Error());
        B("Close", id);
    }
}
