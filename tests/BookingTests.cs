/*
 * Exercises accounting entries through the booking engine. Data seeds a supplier, a general
 * account, an analytic account in plan 1, fiscal settings and an ANS journal sequence whose flags
 * turn on simplified analytics. The main test books a balanced purchase with an analytic split,
 * derives the fiscal year and period from dates, and saves. It then reopens the piece with an
 * extra LIGNES_ISTAT row written directly in SQL; the second test checks each error message.
 */
using System.Xml.Linq;
using Xunit;

[Collection("service")]
public class BookingTests(Service s)
{
    XElement B(string name, string id, params object[] args) => s.Engine("BookingEngine", name, id, args);

    /// <summary>
    /// The period checks below expect OffsetFiscalYear 3 to start the fiscal year in April.
    /// </summary>
    void Data() => Assert.Null(s.Call("SqlExec", "reqSql", "INSERT OR REPLACE INTO FOU VALUES ('F1', 'Supplier one', 'EUR'); INSERT OR REPLACE INTO GEN VALUES ('600000', 'Purchases'); " +
        "INSERT OR REPLACE INTO ANA VALUES ('AN1', 1, 'Project'); INSERT OR REPLACE INTO PARAMS VALUES ('OffsetFiscalYear', '3'), ('PeridocityCpta', 'Monthly'), ('PictCpta', '#,##0.00'); " +
        "INSERT OR REPLACE INTO SEQUENC (ID, PIECE, IsAnaSimpl, Credit, AccountIdDefault) VALUES ('ANS', 0, 1, 1, '600000')").Error());

    [Fact]
    public void PurchaseEntryIsBookedSavedAndReopened()
    {
        Data();
        string id = s.Call("BookingEngineInitNew", "type", 2, "journal", "ACH").V();
        Assert.Equal("true", B("ApplyCustomerSupplier", id, "id_cli_or_fou", "F1").V());
        Assert.Equal(("Supplier one", "F1"), (B("FOU", id).V("NOM"), B("PIEDS_C", id).V("ID_TIERS")));
        // An ACH entry's third party is a supplier, so no customer table is loaded.
        Assert.Equal("No table CLI for this journal.", B("CLI", id).Error());
        Assert.Equal("0", B("AppendLine", id).V());
        Assert.Equal("true", B("InsertAccount", id, "sigModule", "FOU", "idAccount", "F1", "rowIndexLigne", 0).V());
        Assert.Equal("true", B("UpdateLigne", id, "rowIndexLigne", 0, "columnName", "MONTANT", "value", "-100").V());
        Assert.Equal("1", B("AppendLine", id).V());
        Assert.Equal("true", B("InsertAccount", id, "sigModule", "GEN", "idAccount", "600000", "rowIndexLigne", 1).V());
        Assert.Equal("true", B("UpdateLigne", id, "rowIndexLigne", 1, "columnName", "MONTANT", "value", "100").V());
        Assert.Equal("2", B("AppendLine", id).V());
        // The blank third line is removed again, which leaves the two booked lines.
        Assert.Equal("true", B("DeleteLigne", id, "rowIndexLigne", 2).V());
        Assert.Equal(new[] { "Supplier one", "Purchases" }, B("LIGNES_C", id).Col("NOM"));
        // The header's line is the first one, the supplier line.
        Assert.Equal(B("LIGNES_C", id).V("DL_ID"), B("DlIdHeader", id).V());
        Assert.Equal("0", B("AppendLineAna", id, "plan", 1, "dl_id", B("LIGNES_C", id).Col("DL_ID")[1]).V());
        Assert.Equal("true", B("InsertAnaFull", id, "id_ana", "AN1", "rowIndexLigne", 0, "plan", 1).V());
        Assert.Equal("true", B("UpdateLigneAna", id, "rowIndexLigne", 0, "columnName", "MONTANT", "value", 100.0).V());
        Assert.Equal("true", B("PeriodFromDate", id, "date", new DateTime(2026, 2, 10)).V());
        // With an April start, February 2026 is month 11 of the fiscal year that began in April
        // 2025.
        Assert.Equal(("2025", "11"), (B("NumEx", id).V(), B("PIEDS_C", id).V("PERIODE")));
        Assert.Equal("true", B("PeriodFromDate2", id, "date", new DateTime(2026, 5, 15), "forcedPeriod", "7").V());
        // May 2026 falls in fiscal 2026, and the forced period 7 replaces the computed 2.
        Assert.Equal(("2026", "7"), (B("NumEx", id).V(), B("PIEDS_C", id).V("PERIODE")));
        Assert.Null(s.Call("SqlExec", "reqSql", "UPDATE PARAMS SET VALEUR = 'Quarterly' WHERE ID = 'PeridocityCpta'").Error());
        Assert.Equal("true", B("PeriodFromDate3", id, "date", new DateTime(2026, 5, 15), "forcedPeriod", "", "doNoReturnLastPerIfNotFound", false).V());
        // With quarterly periods, May falls in April to June, the first quarter; an empty forced
        // period leaves the computed value.
        Assert.Equal("1", B("PIEDS_C", id).V("PERIODE"));
        Assert.Equal("true", B("UpdateAmounts", id).V());
        // TOTAL is 100, not the zero net of -100 and 100.
        Assert.Equal("100", B("PIEDS_C", id).V("TOTAL"));
        Assert.Equal("#,##0.00", B("DisplayFormat", id).V());
        Assert.Equal("true", B("Save", id).V());
        Assert.Equal(("1", "1", "Booking ACH 1"), (B("SavedNumber", id).V(), B("Piece", id).V(), B("Text", id).V()));
        B("Close", id);
        Assert.Null(s.Call("SqlExec", "reqSql", "INSERT INTO LIGNES_ISTAT (ID_PIEDS, LIGNE, ID_LIGNE, CODE, Q) SELECT ID, 1, NULL, '0808', 1 FROM PIEDS_C WHERE JOURNAL = 'ACH'").Error());

        // The last period change put the entry in fiscal 2026, the year this lookup uses.
        id = s.Call("BookingEngineInitExisting", "type", 2, "num_ex", 2026, "journal", "ACH", "piece", 1).V();
        Assert.Equal(("true", "2", "Supplier one"), (B("CreatedForExistingBooking", id).V(), B("Type", id).V(), B("FOU", id).V("NOM")));
        Assert.Equal(new[] { "-100", "100" }, B("LIGNES_C", id).Col("MONTANT"));
        Assert.Equal("AN1", B("LIGNES_C_ANA", id).V("ID_ANA"));
        Assert.Equal("0808", B("LIGNES_ISTAT", id).V("CODE"));
        Assert.Equal("true", B("UpdateLigneIstat", id, "rowIndexLigne", 0, "columnName", "Q", "value", 5.0).V());
        Assert.Equal("5", B("LIGNES_ISTAT", id).V("Q"));
        B("Close", id);
    }

    [Fact]
    public void BookingErrorPaths()
    {
        Data();
        string id = s.Call("BookingEngineInitNew", "type", 1, "journal", "ANS").V();
        Assert.Equal(("true", "true", "600000"), (B("IsAnaSimpl", id).V(), B("Credit", id).V(), B("AccountIdDefault", id).V()));
        // A journal flagged for simplified analytics has no LIGNES_C_ANA table, so full analytic
        // lines are refused and InsertAnaSimpl is used instead.
        Assert.Equal("No table LIGNES_C_ANA for this journal.", B("LIGNES_C_ANA", id).Error());
        Assert.Equal("No table LIGNES_C_ANA for this journal.", B("AppendLineAna", id, "plan", 1, "dl_id", "x").Error());
        Assert.Equal("Null object.", B("NumEx", "nope").Error());
        Assert.Equal("Column «NOPE» does not exist in table LIGNES_C.", B("UpdateLigne", id, "rowIndexLigne", 0, "columnName", "NOPE", "value", "1").Error());
        Assert.Equal("Bad index 0 for line to delete.", B("DeleteLigne", id, "rowIndexLigne", 0).Error());
        Assert.Equal("0", B("AppendLine", id).V());
        Assert.Equal("Account «NOPE» not found in GEN.", B("InsertAccount", id, "sigModule", "GEN", "idAccount", "NOPE", "rowIndexLigne", 0).Error());
        // AN1 belongs to plan 1 only.
        Assert.Equal("Analytic account «AN1» not found in plan 2.", B("InsertAnaSimpl", id, "id_ana", "AN1", "rowIndexLigne", 0, "plan", 2).Error());
        Assert.Equal("true", B("InsertAnaSimpl", id, "id_ana", "AN1", "rowIndexLigne", 0, "plan", 1).V());
        Assert.Equal("Customer or supplier «NOPE» not found.", B("ApplyCustomerSupplier", id, "id_cli_or_fou", "NOPE").Error());
        var missing = s.Call("BookingEngineInitExisting", "type", 1, "num_ex", 1990, "journal", "ANS", "piece", 9);
        Assert.Null(missing.V());
        Assert.Contains("No document", missing.Error());
        B("Close", id);
    }
}
