/*
 * Checks the service host. Start must create the database and write logs, a date call must answer
 * over SOAP and JSON, and the key check must refuse bad keys and lock out a client. The settings
 * calls must read the seeded tables, with defaults for unset values, and raw SQL must run through
 * Zselect and SqlExec with its errors reported. Sql runs one SqlExec batch and returns its error
 * text, which is null on success.
 */
using System.Text;
using Xunit;

[Collection("service")]
public class CoreTests(Service s)
{
    string Sql(string sql) => s.Call("SqlExec", "reqSql", sql).Error();

    [Fact]
    public void StartOpensTheDatabaseAndLogs()
    {
        Assert.True(File.Exists(Path.Combine(Service.Root, "run", "data", "fenmerix.db")));
        string logs = Path.Combine(Service.Root, "run", "logs");
        // Log reads every log file under the logs folder up to 20 times, 250 ms apart, about five
        // seconds, until the line shows up, and returns the last text read even if the line never
        // appears.
        string Log(string line)
        {
            string log = null;
            for (int i = 0; i < 20 && log?.Contains(line) != true; i++, Thread.Sleep(250))
                log = string.Concat(Directory.GetFiles(logs, "*.txt", SearchOption.AllDirectories).Select(File.ReadAllText));
            return log;
        }
        Assert.Contains("Application_Start OK", Log("Application_Start OK"));
        // A write that fails while the log folder is gone loses only its own line.
        string dir = Directory.GetDirectories(logs).Single();
        Directory.Delete(dir, true);
        s.Call("GlobalsDatabaseName");
        // The pause gives the failed write time to happen before the folder comes back.
        Thread.Sleep(1000);
        Directory.CreateDirectory(dir);
        s.Call("GlobalsMainDir");
        Assert.Contains("Method GlobalsMainDir called.", Log("Method GlobalsMainDir called."));
    }

    [Fact]
    public void ServerCurrentDateOverSoapAndJson()
    {
        string today = DateTime.Today.ToString("yyyyMMdd");
        Assert.Equal(today, s.Call("ServerCurrentDate").Value);
        var json = s.Http.PostAsync(s.Url + "/ServerCurrentDate", new StringContent("{}", Encoding.UTF8, "application/json")).Result;
        // The JSON answer is wrapped in a d member, as in {"d":"yyyyMMdd"} with today's date.
        Assert.Equal($"{{\"d\":\"{today}\"}}", json.Content.ReadAsStringAsync().Result);
    }

    [Fact]
    public void SecureKeyRefusesWrongOrMissingKeysAndLocksOutAfterTenFailures()
    {
        string good = s.TodayKey();
        // The key is accepted in lower case too, so the comparison ignores case.
        Assert.Equal("fenmerix", s.Send("GlobalsDatabaseName", good.ToLowerInvariant(), "key-client").Value);
        // A key built for another day is refused.
        Assert.Equal("Security error.", s.Send("GlobalsDatabaseName", Service.Key("19990101"), "key-client").Value);
        Assert.Equal("Security error.", s.Send("GlobalsDatabaseName", null, "key-client").Value);
        // Thirteen bad calls from one client pass the ten-failure limit, so that client's correct
        // key is refused afterwards; a refusal may come back as an error or as the value, hence
        // the fallback.
        foreach (string secured in new[] { "GlobalsRepData", "GlobalsCurrentUser", "GlobalsSqlServer", "GlobalsComplSqlPwdDb", "GlobalsMainDir", "GlobalsMercatorNomUtil",
            "GlobalsMercatorMercatorNomSite", "GlobalsMercatorMercatorOptions", "GlobalsParams", "GlobalsParamIdentif", "GlobalsParamPos", "Zselect", "SqlExec" })
        {
            var r = s.Send(secured, "bad", "refused-client");
            Assert.Equal("Security error.", r.Error() ?? r.Value);
        }
        Assert.Equal("Security error.", s.Send("GlobalsDatabaseName", good, "refused-client").Value);
        // Another client's success leaves the lockout in force.
        Assert.Equal("fenmerix", s.Send("GlobalsDatabaseName", good, "key-client").Value);
        Assert.Equal("Security error.", s.Send("GlobalsDatabaseName", good, "refused-client").Value);
    }

    [Fact]
    public void GlobalsReadTheSettingsTables()
    {
        // USERS is emptied first, so the current user is missing until it is inserted below;
        // MercatorAppl is stored as NULL.
        Assert.Null(Sql("DELETE FROM USERS; INSERT OR REPLACE INTO PARAMS VALUES ('DateMDY', '1'), ('DepotDef', 'M1'), ('PictQ', '#0.00'), ('DEC_EURO', '2'), " +
            "('TAUX_EUR', '40.3399'), ('PeridocityCpta', 'Quarterly'), ('MercatorAppl', NULL); INSERT OR REPLACE INTO MAGASINS VALUES ('M1', 'Main store'); " +
            "INSERT OR REPLACE INTO PARAM_IDENTIF VALUES ('NOM', 'Company'); INSERT OR REPLACE INTO PARAM_POS VALUES ('CAISSE', '7')"));
        Assert.Equal("true", s.Call("GlobalsDateMDY").Value);
        Assert.Equal("M1", s.Call("GlobalsDepotDef").Value);
        Assert.Equal("Main store", s.Call("GlobalsDepotDefNom").Value);
        Assert.Equal("#0.00", s.Call("GlobalsPictQ").Value);
        Assert.Equal("2", s.Call("GlobalsDEC_EURO").Value);
        Assert.Equal("40.3399", s.Call("GlobalsTAUX_EUR").Value);
        // Settings that are not seeded, or are NULL, come back as their type's default: 0 here,
        // and Monthly and Standard below.
        Assert.Equal("0", s.Call("GlobalsN_DEC_Q").Value);
        Assert.Equal("Quarterly", s.Call("GlobalsPeridocityCpta").Value);
        Assert.Equal("Monthly", s.Call("GlobalsPeridocityImm").Value);
        Assert.Equal("Standard", s.Call("GlobalsMercatorAppl").Value);
        Assert.Equal("1", s.Call("GlobalsMercatorVersion").Value);
        Assert.Equal("3", s.Call("GlobalsSqlServerMajorVersion").Value);
        Assert.NotEqual("0", s.Call("GlobalsCurrentSpId").Value);
        Assert.True(Guid.TryParse(s.Call("GlobalsCurrentSessionId").Value, out _));
        Assert.Equal("fenmerix.db", s.Call("GlobalsSqlServer").Value);
        Assert.Equal("WEBSERVICE", s.Call("GlobalsMercatorNomUtil").Value);
        // MainDir comes back as configured, a relative path.
        Assert.Equal(@"..\run\data\", s.Call("GlobalsMainDir").Value);
        Assert.Contains("fenmerix.db", s.Call("GlobalsRepData").Value);
        Assert.Equal("40.3399", s.Call("GlobalsParams", "key", "TAUX_EUR").V());
        Assert.Equal("Parameter «NOPE» not found.", s.Call("GlobalsParams", "key", "NOPE").Error());
        Assert.Equal("Company", s.Call("GlobalsParamIdentif", "key", "NOM").V());
        Assert.Equal("Identification value «NOPE» not found.", s.Call("GlobalsParamIdentif", "key", "NOPE").Error());
        Assert.Equal("7", s.Call("GlobalsParamPos", "key", "CAISSE").V());
        Assert.Equal("POS identification value «NOPE» not found.", s.Call("GlobalsParamPos", "key", "NOPE").Error());
        Assert.Equal("Not initialized.", s.Call("GlobalsCurrentUser").Error());
        Assert.Null(Sql("INSERT INTO USERS VALUES ('WEBSERVICE', 'Web service')"));
        Assert.Equal("Web service", s.Call("GlobalsCurrentUser").V("NOM"));
        s.Call("GlobalsLangueSet", "langue", "Nl");
        Assert.Equal("Nl", s.Call("GlobalsLangueGet").Value);
    }

    [Fact]
    public void ZselectAndSqlExecRunSqlOnTheDatabase()
    {
        Assert.Null(Sql("CREATE TABLE IF NOT EXISTS T_TEST (ID INTEGER, NOM TEXT); DELETE FROM T_TEST; INSERT INTO T_TEST VALUES (1, 'one'), (2, 'two')"));
        var r = s.Call("Zselect", "reqSql", "SELECT NOM FROM T_TEST WHERE ID = 2");
        Assert.Equal("two", r.V("NOM"));
        Assert.Null(r.Error());
        // The error texts come straight from SQLite.
        Assert.Contains("syntax error", Sql("INSERT INTO T_TEST VALUE (3)"));
        Assert.Contains("no such table", s.Call("Zselect", "reqSql", "SELECT * FROM NOPE").Error());
        // A failed statement leaves none of its batch behind.
        Assert.NotNull(Sql("INSERT INTO T_TEST VALUES (3, 'three'); INSERT INTO NOPE VALUES (1)"));
        Assert.Equal(2, s.Call("Zselect", "reqSql", "SELECT * FROM T_TEST").Count("Table"));
    }
}
