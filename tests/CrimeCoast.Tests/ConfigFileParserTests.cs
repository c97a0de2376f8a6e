/*
 * Checks ConfigFileParser.ParseString on one config text. "$" starts a comment, whether on a whole
 * line or after a value, and %key% inserts an earlier key's value. %% yields a literal percent
 * sign, and GetInt returns the given default for a missing key.
 */
using Priralin;
using Xunit;

// Resources/Config/Config.txt is read by ConfigFileParser at boot: the server address comes from it.
public class ConfigFileParserTests
{
    [Fact]
    public void ReadsCommentsAndKeyReferences()
    {
        var config = ConfigFileParser.ParseString(
            "$ a whole-line comment\n" +
            "host 127.0.0.1 $ a trailing comment\n" +
            "port 7480\n" +
            "url http://%host%:%port%/game\n" +
            "discount 50%%\n");
        Assert.False(config.ContainsKey("$"));
        Assert.Equal("127.0.0.1", config.GetString("host"));
        Assert.Equal(7480, config.GetInt("port"));
        Assert.Equal("http://127.0.0.1:7480/game", config.GetString("url"));
        Assert.Equal("50%", config.GetString("discount"));
        Assert.Equal(9, config.GetInt("missing", 9));
    }
}
