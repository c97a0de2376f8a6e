/*
 * DEObjectData is written out, read back through its byte form and its string form, and checked
 * field by field; a byte stream with its first byte overwritten must be refused. Sample builds one
 * value of each supported kind plus a nested object, and AssertSame is the single check both round
 * trips share.
 */
using System;
using Xunit;

// DEObjectData is the wire and save format of the whole game: the boot job's every request and answer.
public class ObjectDataTests
{
    static DEObjectData Sample()
    {
        var inner = new DEObjectData();
        inner.SetInt("level", 3);
        inner.SetString("name", "Bank");
        var data = new DEObjectData();
        data.SetString("playerName", "Don Vito");
        data.SetString("empty", "");
        data.SetInt("gold", -42);
        data.SetLong("worldId", 1234567890123L);
        data.SetFloat("zoom", 1.5f);
        data.SetBool("firstSession", true);
        // The stored value has Kind Utc while AssertSame compares against a DateTime with no Kind;
        // DateTime equality compares ticks only, so the check covers the instant and not whether
        // the Kind survives.
        data.SetDate("serverDateTime", new DateTime(2026, 12, 10, 18, 30, 5, DateTimeKind.Utc));
        data.SetData("structure", inner);
        return data;
    }

    static void AssertSame(DEObjectData back)
    {
        Assert.NotNull(back);
        Assert.Equal("Don Vito", back.GetString("playerName"));
        // With a null fallback, a key lost in the round trip would come back as null and fail this
        // check.
        Assert.Equal("", back.GetString("empty", null));
        Assert.Equal(-42, back.GetInt("gold"));
        Assert.Equal(1234567890123L, back.GetLong("worldId"));
        Assert.Equal(1.5f, back.GetFloat("zoom"));
        Assert.True(back.GetBool("firstSession"));
        Assert.Equal(new DateTime(2026, 12, 10, 18, 30, 5), back.GetDate("serverDateTime"));
        Assert.Equal(3, back.GetData("structure").GetInt("level"));
        Assert.Equal("Bank", back.GetData("structure").GetString("name"));
        Assert.False(back.ContainsKey("missing"));
    }

    [Fact]
    public void RoundTripsThroughBytes() => AssertSame(DEObjectData.FromBytes(Sample().ToBytes()));

    [Fact]
    public void RoundTripsThroughString() => AssertSame(DEObjectData.FromString(Sample().ToString()));

    [Fact]
    public void RefusesAnUnknownVersion()
    {
        byte[] bytes = Sample().ToBytes();
        // Per the test's name, the first byte holds the format version; FromBytes answers null
        // rather than throwing.
        bytes[0] = 7;
        Assert.Null(DEObjectData.FromBytes(bytes));
    }
}
