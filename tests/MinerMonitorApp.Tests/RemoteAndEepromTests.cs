/*
 * Tests the running program's HTTP API as part of the shared program collection. Remote posts an
 * address, user and password to api/RemoteSetting. The test expects a reply starting with a pools
 * object only for a known miner and the matching password. The EEPROM test writes a field set to
 * each of two miners, reads it back, and checks the stored fields, the status, a miner's position,
 * and the failed status for an unknown miner.
 */
using Newtonsoft.Json.Linq;
using Xunit;
using static ProgramFixture;

/// <summary>
/// Remote setting through the login stand-in, and the miners' EEPROM (Miner Testing).
/// </summary>
[Collection("program")]
public class RemoteAndEepromTests
{
    private static string Remote(string addr, string user, string pwd)
    {
        // Values are spliced in unescaped, so they must hold no quote or backslash. The answer is
        // a JSON string token, and the cast yields its text.
        return (string)JToken.Parse(Post("api/RemoteSetting", "{\"data\":{\"addr\":\"" + addr + "\",\"user\":\"" + user + "\",\"pwd\":\"" + pwd + "\"}}"));
    }

    [Fact]
    public void RemoteSettingAnswersTheMinersReplyForTheRightPairOnly()
    {
        Assert.StartsWith("{\"pools\":", Remote("127.0.0.2", "admin", "secret"));
        Assert.StartsWith("{\"pools\":", Remote("127.0.0.3", "admin", "secret"));
        Assert.Equal("", Remote("127.0.0.2", "admin", "wrong"));
        Assert.Equal("", Remote("", "admin", "secret"));
        // An address that carries a port gets the same empty answer as an empty address.
        Assert.Equal("", Remote("127.0.0.2:80", "admin", "secret"));
    }

    [Fact]
    public void EepromFieldsRoundTripOnEachMiner()
    {
        foreach (string ip in new[] { "127.0.0.2", "127.0.0.3" })
        {
            // miner_type is set to the miner's own address, so each miner's read-back differs from
            // the other's.
            string fields = "{\"aging_test_time\":\"24\",\"miner_type\":\"" + ip + "\",\"test_mode\":\"1\",\"pmbus\":\"0\",\"chip_info\":\"BM\",\"pcb_info\":\"v2\","
                + "\"chip_num\":\"63\",\"board_status\":\"ok\",\"bin_type\":\"3\",\"spi_bus\":\"1\",\"maintain\":\"no\"}";
            Assert.Equal("\"SUCCESS\"", Post("api/Eeprom?ip=" + ip, fields));
            JObject eeprom = JObject.Parse(Get("api/Eeprom?ip=" + ip));
            Assert.Equal("Success", (string)eeprom["Status"]);
            Assert.Equal(JObject.Parse(fields), eeprom["dev0"]);
        }
        Assert.Equal("Rack 3", (string)JObject.Parse(Get("api/Eeprom?ip=127.0.0.3"))["Position"]);
        Assert.Equal("Failed", (string)JObject.Parse(Get("api/Eeprom?ip=127.0.0.9"))["Status"]);
    }
}
