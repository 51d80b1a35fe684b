using Newtonsoft.Json.Linq;
using System.Threading;
using Xunit;
using static ProgramFixture;

/// <summary>
/// Status, pool configuration, reboot, reset and upgrade against the miner stand-in.
/// </summary>
[Collection("program")]
public class MinerJobsTests
{
    private static JObject Status(string ip)
    {
        return JObject.Parse(Get("api/Miner?ip=" + ip));
    }

    private static JObject MinerConf(string ip)
    {
        return JObject.Parse(MinerCgi(ip, "get_miner_conf.cgi"));
    }

    /// <summary>
    /// Builds the miner object the job endpoints take: its IP and its status, "Success" unless
    /// given; a "Failed" miner must be left as it is.
    /// </summary>
    private static string Miner(string ip, string status = "Success")
    {
        return "{\"IP\":\"" + ip + "\",\"Status\":\"" + status + "\"}";
    }

    [Fact]
    public void StatusGathersTheMinersFigures()
    {
        JObject miner = Status("127.0.0.3");
        Assert.Equal("Success", (string)miner["Status"]);
        Assert.Equal("StuH8", (string)miner["Type"]);
        Assert.Equal("AA:BB:CC:DD:00:03", (string)miner["Mac"]);
        Assert.Equal("Rack 3", (string)miner["Position"]);
        Assert.Equal("20190305", (string)miner["Version"]);
        Assert.Equal("APW-1800", (string)miner["Power"]);
        Assert.Equal("14.40TH/s", (string)miner["HashrateAvgUnit"]);
        Assert.Equal("3", (string)miner["TempNum"]);
        Assert.EndsWith("H/s", (string)miner["Hashrate5S_C_Unit"]);
        // Elapsed is seconds with optional minutes in front, such as "45s" or "2m5s".
        Assert.Matches("^([0-9]+m)?[0-9]+s$", (string)miner["Elapsed"]);
        Assert.Equal("2", (string)miner["FanNum"]);
        Assert.StartsWith("stratum+tcp://pool1", (string)miner["Pool1"]);
        Assert.Equal("", (string)Status("127.0.0.2")["Position"]);
    }

    [Fact]
    public void StatusOfAnAddressWithoutAMinerIsLost()
    {
        Assert.Equal("Lost", (string)Status("127.0.0.9")["Status"]);
    }

    [Fact]
    public void ConfigureWritesThePoolSetWithEachWorkerSuffix()
    {
        Post("api/Pool", "{\"data\":[" + ConfigJobsTests.Pool("btc", "btc") + "," + ConfigJobsTests.Pool("ltc", "ltc") + "]}");
        // The third pool's worker is read before the job, so that p3suff keep can be checked
        // against it.
        string keptWorker = (string)MinerConf("127.0.0.2")["pools"][2]["user"];
        Post("api/ConfigMiner", "{\"data\":" + Miner("127.0.0.2") + ",\"coin\":\"ltc\",\"p1suff\":\"none\",\"p2suff\":\"ip\",\"p3suff\":\"keep\"}");

        JObject miner = Status("127.0.0.2");
        Assert.Equal("ltc1.example:3333", (string)miner["Pool1"]);
        Assert.Equal("ltcw1.", (string)miner["Worker1"]);
        Assert.Equal("ltcw2.0.2", (string)miner["Worker2"]);
        Assert.Equal(keptWorker, (string)miner["Worker3"]);
        Assert.False((bool)MinerConf("127.0.0.2")["enable-hc"]);
    }

    [Fact]
    public void ConfigureGivesAnH8TheCoin()
    {
        Post("api/Pool", "{\"data\":[" + ConfigJobsTests.Pool("ltc", "ltc") + "]}");
        Post("api/ConfigMiner", "{\"data\":" + Miner("127.0.0.3") + ",\"coin\":\"ltc\",\"p1suff\":\"none\",\"p2suff\":\"none\",\"p3suff\":\"none\"}");
        Assert.Equal("ltc", (string)MinerConf("127.0.0.3")["coin"]);
        // On the H8 the coin itself is written to the conf, and the third pool takes the ltc set's
        // third URL.
        Assert.Equal("ltc3.example:3333", (string)MinerConf("127.0.0.3")["pools"][2]["url"]);
    }

    [Fact]
    public void ConfigureChangesNothingForAnUnknownCoinOrAFailedMiner()
    {
        Post("api/Pool", "{\"data\":[" + ConfigJobsTests.Pool("btc", "btc") + "]}");
        string before = MinerConf("127.0.0.3").ToString();
        // An unknown coin answers an empty Status; then a miner marked Failed is skipped, so the
        // whole conf text must be unchanged.
        Assert.Equal("", (string)JObject.Parse(Post("api/ConfigMiner", "{\"data\":" + Miner("127.0.0.3") + ",\"coin\":\"xyz\",\"p1suff\":\"none\",\"p2suff\":\"none\",\"p3suff\":\"none\"}"))["Status"]);
        Post("api/ConfigMiner", "{\"data\":" + Miner("127.0.0.3", "Failed") + ",\"coin\":\"btc\",\"p1suff\":\"none\",\"p2suff\":\"none\",\"p3suff\":\"none\"}");
        Assert.Equal(before, MinerConf("127.0.0.3").ToString());
    }

    [Fact]
    public void RebootRestartsTheMiner()
    {
        // Two seconds of uptime make Elapsed_Second at least 2, so a value under 2 afterwards
        // shows the miner restarted.
        Thread.Sleep(2000);
        Assert.True((int)Status("127.0.0.2")["Elapsed_Second"] >= 2);
        // The answer is a JSON string, hence the quotes around SUCCESS.
        Assert.Equal("\"SUCCESS\"", Post("api/RebootMiner", "{\"data\":" + Miner("127.0.0.2") + "}"));
        Assert.True((int)Status("127.0.0.2")["Elapsed_Second"] < 2);
    }

    [Fact]
    public void ResetRestoresTheMinersConf()
    {
        Post("api/Pool", "{\"data\":[" + ConfigJobsTests.Pool("btc", "btc") + "]}");
        Post("api/ConfigMiner", "{\"data\":" + Miner("127.0.0.3") + ",\"coin\":\"btc\",\"p1suff\":\"none\",\"p2suff\":\"none\",\"p3suff\":\"none\"}");
        Assert.Equal("\"SUCCESS\"", Post("api/ResetMiner", "{\"data\":" + Miner("127.0.0.3") + "}"));
        Assert.StartsWith("stratum+tcp://pool1", (string)Status("127.0.0.3")["Pool1"]);
    }

    [Fact]
    public void UpgradeSendsTheFirmwareThenRebootsOrResets()
    {
        ConfigJobsTests.Upload("Label38_U1000-v1.upgrade");
        Post("api/Pool", "{\"data\":[" + ConfigJobsTests.Pool("btc", "btc") + "]}");
        Post("api/ConfigMiner", "{\"data\":" + Miner("127.0.0.2") + ",\"coin\":\"btc\",\"p1suff\":\"none\",\"p2suff\":\"none\",\"p3suff\":\"none\"}");
        Thread.Sleep(2000);

        // With keepsetting true the upgrade ends in a reboot: uptime restarts and the btc pools
        // stay.
        string keep = Post("api/UpgradeMiner", "{\"data\":" + Miner("127.0.0.2") + ",\"filename\":\"Label38_U1000-v1.upgrade\",\"keepsetting\":true,\"type\":\"\"}");
        Assert.Equal("SUCCESS", (string)JObject.Parse(keep)["Status"]);
        JObject miner = Status("127.0.0.2");
        Assert.True((int)miner["Elapsed_Second"] < 2);
        Assert.Equal("btc1.example:3333", (string)miner["Pool1"]);

        // With keepsetting false and type power the miner is reset instead, so the default pools
        // return.
        string power = Post("api/UpgradeMiner", "{\"data\":" + Miner("127.0.0.2") + ",\"filename\":\"Label38_U1000-v1.upgrade\",\"keepsetting\":false,\"type\":\"power\"}");
        Assert.Equal("SUCCESS", (string)JObject.Parse(power)["Status"]);
        Assert.StartsWith("stratum+tcp://pool1", (string)Status("127.0.0.2")["Pool1"]);

        // An empty filename answers an empty Status.
        string none = Post("api/UpgradeMiner", "{\"data\":" + Miner("127.0.0.2") + ",\"filename\":\"\",\"keepsetting\":false,\"type\":\"\"}");
        Assert.Equal("", (string)JObject.Parse(none)["Status"]);
    }
}
