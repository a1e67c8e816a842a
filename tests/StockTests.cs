/*
 * Drives the two stock document engines through the service, and the theory gives each one the
 * role of the engine under test. Data seeds items, a store and a SEQUENC row for the type through
 * SqlExec. The theory fills a new document, edits lines and the footer, then saves it with a
 * forced number. It reopens the document by number and by id to check the multi-user lock, then
 * transforms it to type+1 and checks numbering in PIEDS_D. Each engine instance is addressed by
 * the id from InitNew or InitExisting, which is passed back as uniqueId.
 */
using System.Xml.Linq;
using Xunit;

[Collection("service")]
public class StockTests(Service s)
{
    /// <summary>
    /// INSERT OR REPLACE lets both theory cases reseed the same rows; the SEQUENC nature "N" + type
    /// is what the Nature check below expects.
    /// </summary>
    void Data(int type) => Assert.Null(s.Call("SqlExec", "reqSql", "INSERT OR REPLACE INTO STOCK VALUES ('A1', 'Apple', 2.5), ('B1', 'Banana', 1.2); " +
        $"INSERT OR REPLACE INTO MAGASINS VALUES ('M1', 'Main store'); INSERT OR REPLACE INTO SEQUENC (ID, PIECE, Nature) VALUES ('{type}', 0, 'N{type}')").Error());

    [Theory]
    [InlineData("InventoryEngine", "TransferEngine", 10)]
    [InlineData("TransferEngine", "InventoryEngine", 20)]
    public void StockDocumentIsFilledSavedReopenedAndTransformed(string engine, string other, int type)
    {
        XElement E(string name, string id, params object[] args) => s.Engine(engine, name, id, args);
        Data(type);
        string id = s.Call(engine + "InitNew", "type", type).V();
        Assert.Equal(("N" + type, "N" + type), (E("Nature", id).V(), E("PIEDS_D", id).V("NATURE")));
        // An id from one engine is unknown to the other engine, which answers "Null object.".
        Assert.Equal("Null object.", s.Engine(other, "Text", id).Error());
        Assert.Equal("0", E("AppendLine", id).V());
        Assert.Equal("true", E("InsertItem", id, "idItem", "A1", "rowIndexLigne", 0).V());
        Assert.Equal("1", E("AppendLine2", id, "ifLastLineIsNotBlank", true).V());
        Assert.Equal("true", E("InsertItem2", id, "idItem", "B1", "rowIndexLigne", 1, "defaultQ", 4.0).V());
        Assert.Equal("2", E("AppendLine", id).V());
        Assert.Equal("2", E("AppendLine2", id, "ifLastLineIsNotBlank", true).V());
        Assert.Equal("true", E("InsertItem", id, "idItem", "A1", "rowIndexLigne", 2).V());
        // Inventory's Group merges the two A1 lines, giving Q 2 and 4; Transfer deletes the second
        // A1 line instead, leaving 1 and 4.
        Assert.Equal("true", engine == "InventoryEngine" ? E("Group", id).V() : E("DeleteLigne", id, "rowIndexLigne", 2).V());
        Assert.Equal(engine == "InventoryEngine" ? new[] { "2", "4" } : new[] { "1", "4" }, E("LIGNES_D", id).Col("Q"));
        Assert.Equal("true", E("UpdateLigne", id, "rowIndexLigne", 0, "columnName", "Q", "value", "3").V());
        Assert.Equal("true", E("UpdatePied", id, "columnName", "DATE", "value", "2026-12-01").V());
        Assert.Equal("true", E("UpdatePied", id, "columnName", "ID_MAG", "value", "M1").V());
        Assert.Equal("true", E("UpdateAmounts", id).V());
        Assert.Equal(new[] { "12.3", "7.5", "4.8" }, E("DataSet", id).Col("TOTAL"));
        Assert.Equal("true", E("ForcedNumberSet", id, "forcedNumber", 42L).V());
        Assert.Equal("true", E("Save", id).V());
        Assert.Equal(("42", "42", "42"), (E("SavedNumber", id).V(), E("Piece", id).V(), E("SEQUENC", id).V("PIECE")));
        string doc = E("IdDoc", id).V();
        E("Close", id);

        // An empty id_doc with piece 42 opens the document by its number.
        id = s.Call(engine + "InitExisting", "type", type, "id_doc", "", "piece", 42).V();
        Assert.Equal((doc, "Main store"), (E("IdDoc", id).V(), E("MAGASINS", id).V("NOM")));
        Assert.Equal(2, E("LIGNES_D", id).Count("LIGNES_D"));
        // A second instance opened by id while the first is still open reports MultiUserLocked,
        // and its transform is refused.
        string locked = s.Call(engine + "InitExisting", "type", type, "id_doc", doc, "piece", 0).V();
        Assert.Equal("true", E("MultiUserLocked", locked).V());
        Assert.Contains("locked", E("TransformDown", locked, "newType", type + 1).Error());
        E("Close", locked);
        Assert.Equal("true", E("TransformUp", id, "newType", type + 1).V());
        // TransformUp produces an unsaved document of type+1 with piece 0, which takes number 1
        // when saved.
        Assert.Equal(("true", "0", (type + 1).ToString()), (E("IsNew", id).V(), E("Piece", id).V(), E("Type", id).V()));
        Assert.Equal("true", E("Save", id).V());
        Assert.Equal("1", E("SavedNumber", id).V());
        Assert.Equal(new[] { "42", "1" }, s.Call("Zselect", "reqSql", $"SELECT PIECE FROM PIEDS_D WHERE TYPE IN ({type}, {type + 1}) ORDER BY TYPE").Col("PIECE"));
        E("Close", id);
        // After Close, the id no longer resolves.
        Assert.Equal("Null object.", E("Text", id).Error());
    }

    [Fact]
    public void StockErrorPaths()
    {
        foreach (string engine in new[] { "InventoryEngine", "TransferEngine" })
        {
            XElement E(string name, string id, params object[] args) => s.Engine(engine, name, id, args);
            string id = s.Call(engine + "InitNew", "type", 30).V();
            Assert.Equal("Null object.", E("Save", "nope").Error());
            // The column name is checked before the line index, since the document has no lines
            // yet.
            Assert.Equal("Column «NOPE» does not exist in table LIGNES_D.", E("UpdateLigne", id, "rowIndexLigne", 0, "columnName", "NOPE", "value", "1").Error());
            Assert.Equal("Bad index 0 for line to update.", E("UpdateLigne", id, "rowIndexLigne", 0, "columnName", "Q", "value", "1").Error());
            Assert.Equal("0", E("AppendLine", id).V());
            Assert.Equal("Item «NOPE» not found.", E("InsertItem", id, "idItem", "NOPE", "rowIndexLigne", 0).Error());
            // A missing piece yields no Value and a LastError starting the "No document" message.
            var missing = s.Call(engine + "InitExisting", "type", 30, "id_doc", "", "piece", 999);
            Assert.Null(missing.V());
            Assert.Contains("No document", missing.Error());
            E("Close", id);
        }
    }
}
