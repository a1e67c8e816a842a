/*
 * Runs the service under test as a child process and calls it in SOAP 1.1 over HTTP. The
 * constructor clears run/data, picks two loopback ports, launches start.sh from the directory
 * found by walking up from the test binaries, and polls the WSDL until it answers. Send builds and
 * posts the envelope, with an optional SecureKey header and X-Forwarded-For client, and returns
 * the single child of the expected response element. Call and Engine add the daily key and the
 * uniqueId argument on top of Send. Key hashes the configured secret with the server's date, so
 * each Call first asks the server for its date.
 */
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Xunit;

// Starts the service with start.sh on free loopback ports and calls it as its users do: SOAP 1.1 over HTTP.
public sealed class Service : IDisposable
{
    static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/", Tns = "http://erp.example/";
    public static readonly string Root = FindRoot(AppContext.BaseDirectory);
    readonly Process process;
    public readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(120) };
    public readonly string Url;

    public Service()
    {
        // A recursive delete of run/data before start.sh runs gives every fixture an empty data
        // store.
        if (Directory.Exists(Path.Combine(Root, "run", "data"))) Directory.Delete(Path.Combine(Root, "run", "data"), true);
        int port = FreePort(), fcgi = FreePort();
        Url = $"http://127.0.0.1:{port}/FenmeRix.asmx";
        process = Process.Start(new ProcessStartInfo("bash", $"start.sh {port} {fcgi}") { WorkingDirectory = Root });
        // Polls every 500 ms; connection failures arrive as AggregateException from .Result and
        // are swallowed only while under 120 seconds, after which the exception escapes and the
        // fixture fails to build.
        for (var watch = Stopwatch.StartNew(); ; Thread.Sleep(500))
        {
            try { if (Http.GetAsync(Url + "?WSDL").Result.IsSuccessStatusCode) break; }
            catch (AggregateException) when (watch.Elapsed < TimeSpan.FromSeconds(120)) { }
        }
    }

    /// <summary>
    /// Recurses into parent directories until one contains start.sh, starting from the test binary
    /// folder.
    /// </summary>
    static string FindRoot(string dir) => File.Exists(Path.Combine(dir, "start.sh")) ? dir : FindRoot(Path.GetDirectoryName(dir));

    static int FreePort()
    {
        // Binding port 0 lets the OS pick an unused port; the listener is stopped so start.sh can
        // bind that port itself.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    /// <summary>
    /// Joins the value of the config add element whose key is the secure key setting with "_" and
    /// the date, then SHA-1 hashes its UTF-8 bytes into 40 uppercase hex characters.
    /// </summary>
    public static string Key(string date) => Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(
        XDocument.Load(Path.Combine(Root, "src", "Web.config")).Descendants("add").First(a => (string)a.Attribute("key") == "Mercator_App_Secure_Key").Attribute("value").Value + "_" + date)));

    /// <summary>
    /// ServerCurrentDate is sent without a key, and its Value string becomes the date input to Key.
    /// </summary>
    public string TodayKey() => Key(Send("ServerCurrentDate", null, null).Value);

    // Calls a web method with its arguments as name/value pairs; returns its Result element (null for void).
    public XElement Call(string method, params object[] args) => Send(method, TodayKey(), null, args);

    // Calls method prefix + name with the engine's uniqueId first.
    public XElement Engine(string prefix, string name, string id, params object[] args) => Call(prefix + name, new object[] { "uniqueId", id }.Concat(args).ToArray());

    /// <summary>
    /// args alternate name and value: doubles get xsi:type xsd:double, DateTime uses the sortable
    /// "s" format, bools become lowercase, and other values use the invariant culture, so 4.0 is
    /// sent as "4".
    /// </summary>
    public XElement Send(string method, string key, string client, params object[] args)
    {
        var body = new XElement(Tns + method);
        for (int i = 0; i < args.Length; i += 2)
            body.Add(new XElement(Tns + (string)args[i], args[i + 1] is double ? new XAttribute(XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance") + "type", "xsd:double") : null,
                args[i + 1] switch { DateTime d => d.ToString("s"), bool b => b ? "true" : "false", var v => Convert.ToString(v, CultureInfo.InvariantCulture) }));
        // With a null key, the null header is ignored by XElement and the envelope has no Header.
        var header = key == null ? null : new XElement(Soap + "Header", new XElement(Tns + "SecurityInfo", new XElement(Tns + "SecureKey", key)));
        var envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "xsd", "http://www.w3.org/2001/XMLSchema"), header, new XElement(Soap + "Body", body));
        var request = new HttpRequestMessage(HttpMethod.Post, Url) { Content = new StringContent(envelope.ToString(), Encoding.UTF8, "text/xml") };
        request.Headers.Add("SOAPAction", $"\"{Tns}{method}\"");
        if (client != null) request.Headers.Add("X-Forwarded-For", client);
        // Single throws unless there is exactly one Body with exactly one child; a SOAP fault
        // fails the assert below, which prints the response.
        var response = XDocument.Parse(Http.SendAsync(request).Result.Content.ReadAsStringAsync().Result).Descendants(Soap + "Body").Single().Elements().Single();
        Assert.True(response.Name.LocalName == method + "Response", response.ToString());
        // SingleOrDefault returns null for a void method that has no Result element.
        return response.Elements().SingleOrDefault();
    }

    public void Dispose()
    {
        // Kill(true) ends the whole process tree, including processes started by start.sh.
        process.Kill(true);
        process.WaitForExit();
    }
}

/// <summary>
/// xUnit builds one Service for every class in the "service" collection and disposes it after they
/// finish.
/// </summary>
[CollectionDefinition("service")]
public class ServiceCollection : ICollectionFixture<Service> { }

public static class Mws
{
    // The Value of a ...Mws answer, or a cell of a DataTable or DataSet answer.
    public static string V(this XElement r, string column = "Value") => r.Descendants().FirstOrDefault(e => e.Name.LocalName == column && !e.HasElements)?.Value;
    /// <summary>
    /// Only a direct LastError child in the service namespace is read.
    /// </summary>
    public static string Error(this XElement r) => r.Element(XName.Get("LastError", "http://erp.example/"))?.Value;
    /// <summary>
    /// Col and Count match only names without a namespace, so they see DataTable rows and cells but
    /// not the service's own elements.
    /// </summary>
    public static string[] Col(this XElement r, string column) => r.Descendants().Where(e => e.Name.LocalName == column && e.Name.NamespaceName == "").Select(e => e.Value).ToArray();
    public static int Count(this XElement r, string row) => r.Descendants().Count(e => e.Name.LocalName == row && e.Name.NamespaceName == "");
}
