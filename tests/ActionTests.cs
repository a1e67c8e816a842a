/*
 * Drives action documents through the web service under xUnit. A forwards a named ActionEngine
 * call for one open engine handle, and Data seeds a customer and an action template with SQL at
 * the start of each test. One test follows an action built from a template through dating, marking
 * done, saving, a locked second opening and closing; the other checks the error text for bad
 * handles, columns, values and lookups.
 */
using System.Xml.Linq;
using Xunit;

/// <summary>
/// xUnit runs tests of one collection one after another, so the rows these tests write and the
/// locks they take do not race with the other engine test classes.
/// </summary>
[Collection("service")]
public class ActionTests(Service s)
{
    /// <summary>
    /// Arguments after the handle go as alternating parameter name and value, as in "columnName",
    /// "DATE", "value", "20261224".
    /// </summary>
    XElement A(string name, string id, params object[] args) => s.Engine("ActionEngine", name, id, args);

    /// <summary>
    /// INSERT OR REPLACE lets both tests, and repeated runs, seed the same keys without a
    /// duplicate-key error.
    /// </summary>
    void Data() => Assert.Null(s.Call("SqlExec", "reqSql", "INSERT OR REPLACE INTO CLI VALUES ('C9', 'Customer nine', NULL); " +
        "INSERT OR REPLACE INTO ACTTEMPL VALUES ('T1', 'Call', 'Call the customer')").Error());

    [Fact]
    public void ActionFromATemplateIsDatedDoneSavedAndReopened()
    {
        Data();
        string id = s.Call("ActionEngineInitNew", "module", "CLI", "id_sig", "C9", "id_actempl", "T1").V();
        Assert.Equal(("Call the customer", "true", "true"), (A("Text", id).V(), A("GenAuto", id).V(), A("IsNew", id).V()));
        Assert.Equal(("CLI", "C9", "Customer nine", "Call"), (A("Module", id).V(), A("IdSig", id).V(), A("SIG", id).V("NOM"), A("ACTTEMPL", id).V("NOM")));
        // The date goes in as yyyyMMdd text; below, the saved row reads back as
        // 2026-12-24T00:00:00.
        Assert.Equal("true", A("UpdateActions", id, "columnName", "DATE", "value", "20261224").V());
        Assert.Equal("true", s.Call("MarkAsDone", "uniqueId", id, "done", true).V());
        Assert.Equal(("true", "true"), (A("ACTIONS", id).V("FAIT"), A("IsModified", id).V()));
        Assert.Equal("true", A("Save", id).V());
        Assert.Equal(("false", "false"), (A("IsNew", id).V(), A("IsModified", id).V()));
        string action = A("Id", id).V();
        Assert.Equal("ACTIONS|" + action, A("DocLockIdent", id).V());
        Assert.Equal("2026-12-24T00:00:00", s.Call("Zselect", "reqSql", "SELECT DATE FROM ACTIONS WHERE FAIT = 1").V("DATE")[..19]);

        // Opening the saved action again while the first engine still holds it gives a read-only,
        // locked copy, and its Save and MarkAsDone are refused.
        string again = s.Call("ActionEngineInitExisting", "id", action, "module", "CLI", "id_sig", "C9").V();
        Assert.Equal(("true", "true", "Call the customer"), (A("MultiUserLocked", again).V(), A("ReadOnly", again).V(), A("Text", again).V()));
        Assert.Contains("locked", A("Save", again).Error());
        Assert.Contains("locked", s.Call("MarkAsDone", "uniqueId", again, "done", false).Error());
        A("Close", again);
        A("Close", id);
        // Once closed, a handle no longer resolves, so any call on it reports "Null object.".
        Assert.Equal("Null object.", A("Text", id).Error());
    }

    [Fact]
    public void ActionErrorPaths()
    {
        Data();
        string id = s.Call("ActionEngineInitNew", "module", "CLI", "id_sig", "C9", "id_actempl", "").V();
        Assert.Equal("false", A("GenAuto", id).V());
        Assert.Equal("Null object.", A("IsNew", "nope").Error());
        Assert.Equal("Column «NOPE» does not exist in table ACTIONS.", A("UpdateActions", id, "columnName", "NOPE", "value", "1").Error());
        Assert.Contains("Boolean", A("UpdateActions", id, "columnName", "FAIT", "value", "maybe").Error());
        // Only the yyyyMMdd form is accepted, so a day/month/year string fails.
        Assert.NotNull(A("UpdateActions", id, "columnName", "DATE", "value", "24/12/2026").Error());
        foreach (var (sig, template, error) in new[] { ("NOPE", "T1", "CLI «NOPE» not found."), ("C9", "NOPE", "ACTTEMPL «NOPE» not found.") })
        {
            var r = s.Call("ActionEngineInitNew", "module", "CLI", "id_sig", sig, "id_actempl", template);
            Assert.Equal((null, error), (r.V(), r.Error()));
        }
        Assert.Contains("No document", s.Call("ActionEngineInitExisting", "id", "nope", "module", "CLI", "id_sig", "C9").Error());
        A("Close", id);
    }
}
