using Newtonsoft.Json.Linq;
using System.IO;
using System.Net.Http;
using System.Text;
using Xunit;
using static ProgramFixture;

/// <summary>
/// IP ranges, pool sets, warning switches and firmware files, through the started program.
/// </summary>
[Collection("program")]
public class ConfigJobsTests
{
    /// <summary>
    /// Tests in the "program" collection share one started program and run one at a time, so each
    /// test writes the state it later reads back.
    /// </summary>
    private readonly ProgramFixture program;

    public ConfigJobsTests(ProgramFixture program)
    {
        this.program = program;
    }

    [Fact]
    public void IpRangesRoundTripThroughTheConfXml()
    {
        string ranges = "[{\"Block\":\"127.0.0\",\"Start\":\"2\",\"End\":\"3\",\"Selected\":true},{\"Block\":\"127.0.1\",\"Start\":\"1\",\"End\":\"9\",\"Selected\":false}]";
        Assert.Equal("\"success\"", Post("api/IP", "{\"data\":" + ranges + "}"));
        // Both sides are parsed, so spacing in the answer does not matter.
        Assert.Equal(JToken.Parse(ranges), JToken.Parse(Get("api/IP")));
    }

    [Fact]
    public void PoolSetsRoundTripThroughTheConfXml()
    {
        string pools = "[" + Pool("btc", "btc") + "," + Pool("ltc", "ltc") + "]";
        Assert.Equal("\"success\"", Post("api/Pool", "{\"data\":" + pools + "}"));
        Assert.Equal(JToken.Parse(pools), JToken.Parse(Get("api/Pool")));
    }

    public static string Pool(string coin, string name)
    {
        return "{\"Coin\":\"" + coin + "\",\"Pool1\":\"" + name + "1.example:3333\",\"Pool2\":\"" + name + "2.example:3333\",\"Pool3\":\"" + name + "3.example:3333\","
            + "\"Worker1\":\"" + name + "w1.\",\"Worker2\":\"" + name + "w2.\",\"Worker3\":\"" + name + "w3.\",\"Pwd1\":\"1\",\"Pwd2\":\"2\",\"Pwd3\":\"3\"}";
    }

    [Fact]
    public void WarningSwitchesRoundTripThroughTheirJsonFile()
    {
        string switches = "[{\"Name\":\"offline\",\"Status\":false},{\"Name\":\"temperature\",\"Status\":true}]";
        Assert.Equal("\"success\"", Post("api/WarningStatus", "{\"data\":" + switches + "}"));
        Assert.Equal(JToken.Parse(switches), JToken.Parse(Get("api/WarningStatus")));
        // A body without a data field answers "fail".
        Assert.Equal("\"fail\"", Post("api/WarningStatus", "{}"));
    }

    [Fact]
    public void FirmwareFilesAreUploadedListedAndRemoved()
    {
        // Removing the list file makes the listing start with no saved list; it must still answer
        // with a "list" key.
        File.Delete(Path.Combine(program.Dir, "firmware", "firmlist.json"));
        Assert.NotNull(JObject.Parse(Get("api/Firmware"))["list"]);
        Assert.Equal("\"success\"", Upload("Label38_Ant-bch-v3.0.22.upgrade", "Label43_Dcr-v3.0.3.upgrade"));
        var list = JObject.Parse(Get("api/Firmware"))["list"];
        // The type is the filename after its first underscore: "Label38_Ant-bch-v3.0.22.upgrade"
        // gives "Ant-bch-v3.0.22.upgrade".
        Assert.Contains(list, f => (string)f["filename"] == "Label38_Ant-bch-v3.0.22.upgrade" && (string)f["type"] == "Ant-bch-v3.0.22.upgrade");
        Assert.Contains(list, f => (string)f["filename"] == "Label43_Dcr-v3.0.3.upgrade" && (string)f["type"] == "Dcr-v3.0.3.upgrade");

        Assert.Equal("\"success\"", Http.DeleteAsync("api/Firmware?name=Label43_Dcr-v3.0.3.upgrade").Result.Content.ReadAsStringAsync().Result);
        // Deleting a name that was never uploaded answers "fail" rather than "success".
        Assert.Equal("\"fail\"", Http.DeleteAsync("api/Firmware?name=unknown.upgrade").Result.Content.ReadAsStringAsync().Result);
        list = JObject.Parse(Get("api/Firmware"))["list"];
        Assert.DoesNotContain(list, f => (string)f["filename"] == "Label43_Dcr-v3.0.3.upgrade");
        Assert.Contains(list, f => (string)f["filename"] == "Label38_Ant-bch-v3.0.22.upgrade");
    }

    public static string Upload(params string[] names)
    {
        var form = new MultipartFormDataContent();
        foreach (string name in names)
            form.Add(new ByteArrayContent(Encoding.ASCII.GetBytes("firmware " + name)), "file", name);
        return Http.PostAsync("api/Firmware", form).Result.Content.ReadAsStringAsync().Result;
    }
}

/// <summary>
/// The pages that MainForm opens, served by Startup's static files.
/// </summary>
[Collection("program")]
public class PagesTests
{
    [Theory]
    [InlineData("index.html", "monitor.js")]
    [InlineData("indexDevApp.html", "monitor.js")]
    [InlineData("minerTestApp.html", "api/Eeprom")]
    public void ThePageIsServed(string page, string script)
    {
        HttpResponseMessage response = Http.GetAsync("www/" + page).Result;
        // The content type follows the file's extension.
        Assert.Equal("text/html", response.Content.Headers.ContentType.MediaType);
        Assert.Contains(script, response.Content.ReadAsStringAsync().Result);
        // A page with no file behind it is not taken by the static files and ends as 404.
        Assert.Equal(System.Net.HttpStatusCode.NotFound, Http.GetAsync("www/missing.html").Result.StatusCode);
    }
}
