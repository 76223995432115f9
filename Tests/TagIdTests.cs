/*
 * Covers parsing, formatting, equality, ordering and set difference of FullTagId and ShortTagId.
 * Full ids are compared through ToStringCore(true), which also prints the values that plain
 * ToString renders as empty. A failed full parse yields "Undefined:0:0:0".
 */
using System;
using System.Linq;
using QUANOVAN.Soldario.TmsClient.HiLevel;
using Xunit;

namespace TallaNix.Tests;

public class TagIdTests
{
    /// <summary>
    /// Spells the kind as its enum name (TS, TIT, TII) instead of the "#TC"-style prefix, and
    /// prints Null or empty ids as their raw parts.
    /// </summary>
    static string AsIs(FullTagId id) => id.ToStringCore(true);
    static FullTagId F(TagType t, int a, int b, int c) => new FullTagId(t, a, b, c);
    static ShortTagId S(int a, int b, int c) => new ShortTagId(a, b, c);

    /// <summary>
    /// Accepted forms show that the prefix is case-insensitive, the colon after it is optional,
    /// commas work as separators and outer spaces are trimmed. Rejected forms cover an unknown or
    /// missing prefix, too few parts, 70000 in a part and a negative part.
    /// </summary>
    [Theory]
    [InlineData("#TC1:2:3", "TS:1:2:3")]
    [InlineData("tt10,20,30", "TIT:10:20:30")]
    [InlineData(" #TI:4:5:6 ", "TII:4:5:6")]
    [InlineData(null, null)]
    [InlineData("#TX1:2:3", null)]
    [InlineData("X1:2:3", null)]
    [InlineData("#T:1:2", null)]
    [InlineData("TC:1:2", null)]
    [InlineData("#TC70000:1:1", null)]
    [InlineData("#TC1:-2:3", null)]
    [InlineData("#TC1:2", null)]
    [InlineData("::", null)]
    public void FullTagIdParsesPrefixedFormsAndRejectsTheRest(string text, string expected)
    {
        // Parse does not throw on bad text; it returns the same default id that TryParse reports.
        Assert.Equal(expected != null, FullTagId.TryParse(text, out var id));
        Assert.Equal(expected ?? "Undefined:0:0:0", AsIs(id));
        Assert.Equal(expected ?? "Undefined:0:0:0", AsIs(FullTagId.Parse(text)));
    }

    /// <summary>
    /// With skip true, leading text before the numbers is ignored, so "Ф 5:6:7" parses. Without it
    /// a '#' prefix is required. The given kind replaces the parsed one unless it is Undefined, in
    /// which case "#TI" still yields TII.
    /// </summary>
    [Theory]
    [InlineData(TagType.TIT, "#TC5:6:7", true, "TIT:5:6:7")]
    [InlineData(TagType.TII, "Ф 5:6:7", true, "TII:5:6:7")]
    [InlineData(TagType.TS, "#TT5:6:7", false, "TS:5:6:7")]
    [InlineData(TagType.TS, "#TT:5:6:7", false, "TS:5:6:7")]
    [InlineData(TagType.TS, "TT5:6:7", false, null)]
    [InlineData(TagType.TS, null, true, null)]
    [InlineData(TagType.Undefined, "#TI5:6:7", true, "TII:5:6:7")]
    public void FullTagIdCoercedParseForcesKindAndSkipsLeadingText(TagType kind, string text, bool skip, string expected)
    {
        Assert.Equal(expected != null, FullTagId.TryParse(kind, text, out var id, skip));
        // On failure the out value is not checked.
        if (expected != null) Assert.Equal(expected, AsIs(id));
    }

    [Fact]
    public void FullTagIdFormatsByKindRoundTripsAndPrintsNullOrEmptyAsNothing()
    {
        Assert.Equal("#TC:1:2:3", F(TagType.TS, 1, 2, 3).ToString());
        // Undefined has no letters in its prefix, only the colon. Null, a zero second or third
        // part, or a negative first part all print as "".
        Assert.Equal(":1:2:3", F(TagType.Undefined, 1, 2, 3).ToString());
        Assert.Equal("", FullTagId.Null.ToString());
        Assert.Equal("", F(TagType.TS, 1, 0, 3).ToString());
        Assert.Equal("", F(TagType.TS, 1, 2, 0).ToString());
        Assert.Equal("", F(TagType.TS, -2, 1, 1).ToString());
        Assert.Equal("TS:-1:-1:-1", AsIs(FullTagId.Null));
        // Parts 0 and 65535 round-trip for each of the three kinds.
        foreach (var kind in new[] { TagType.TS, TagType.TIT, TagType.TII })
            Assert.Equal(AsIs(F(kind, 0, 65535, 1)), AsIs(FullTagId.Parse(F(kind, 0, 65535, 1).ToString())));
    }

    [Fact]
    public void FullTagIdEqualityNullsMatchAnyKindEmptiesMatchOnlyInStaticEquals()
    {
        var ts = F(TagType.TS, 1, 2, 3);
        Assert.True(ts.Equals(F(TagType.TS, 1, 2, 3)));
        Assert.False(ts.Equals(F(TagType.TIT, 1, 2, 3)));
        Assert.False(ts.Equals(F(TagType.TS, 1, 2, 4)));
        // Null equals any id whose first part is negative, whatever its kind, while a real id is
        // not equal to Null and not equal to its own string form.
        Assert.True(FullTagId.Null.Equals(F(TagType.TII, -7, 5, 5)));
        Assert.False(ts.Equals(FullTagId.Null));
        Assert.False(ts.Equals("#TC:1:2:3"));
        FullTagId empty1 = F(TagType.TS, 1, 0, 5), empty2 = F(TagType.TIT, 2, 3, 0);
        // The static Equals treats two empty ids as equal even across kinds; the instance Equals
        // does not.
        Assert.True(FullTagId.Equals(empty1, empty2));
        Assert.False(empty1.Equals(empty2));
        Assert.False(FullTagId.Equals(empty1, ts));
        Assert.True(FullTagId.Equals(ts, F(TagType.TS, 1, 2, 3)));
    }

    [Fact]
    public void TagIdsOrderByKindThenParts()
    {
        var full = new[] { F(TagType.TIT, 1, 1, 1), F(TagType.TS, 2, 1, 1), F(TagType.TS, 1, 2, 1), F(TagType.TS, 1, 1, 2), F(TagType.TS, 1, 1, 1) };
        Array.Sort(full);
        // Sorting compares kind first (TS before TIT) and then the parts from left to right.
        Assert.Equal(new[] { "TS:1:1:1", "TS:1:1:2", "TS:1:2:1", "TS:2:1:1", "TIT:1:1:1" }, full.Select(AsIs));
        var shorts = new[] { S(2, 1, 1), S(1, 2, 1), S(1, 1, 2), S(1, 1, 1) };
        Array.Sort(shorts);
        Assert.Equal("1:1:1 1:1:2 1:2:1 2:1:1", string.Join(" ", shorts));
        // Full and short ids cannot be compared with each other in either direction.
        Assert.Throws<InvalidCastException>(() => full[0].CompareTo(shorts[0]));
        Assert.Throws<InvalidCastException>(() => shorts[0].CompareTo(full[0]));
    }

    [Fact]
    public void ShortTagIdParsesThreeNumbersFailureGivesNullOrThrows()
    {
        // Spaces or commas separate parts, but "1, 2, 3" mixes both and fails. A failed TryParse
        // or a too-short Parse gives -1:-1:-1, while an empty middle part or null input throws.
        Assert.True(ShortTagId.TryParse(" 4 5,6 ", out var id) && id.ToString() == "4:5:6");
        Assert.Equal("-1:2:3", ShortTagId.Parse("-1:2:3").ToString());
        Assert.False(ShortTagId.TryParse("1, 2, 3", out id));
        Assert.Equal("-1:-1:-1", id.ToString());
        Assert.Equal("-1:-1:-1", ShortTagId.Parse("1:2").ToString());
        Assert.Throws<FormatException>(() => ShortTagId.Parse("1::3"));
        Assert.Throws<NullReferenceException>(() => ShortTagId.Parse(null));
    }

    [Fact]
    public void ShortTagIdEqualityTreatsAnyNegativeFirstPartAsNull()
    {
        // Any negative first part makes an id equal to Null.
        Assert.True(ShortTagId.Null.Equals(S(-5, 1, 1)));
        Assert.False(S(1, 2, 3).Equals(ShortTagId.Null));
        Assert.True(S(1, 2, 3).Equals(S(1, 2, 3)));
        Assert.False(S(1, 2, 3).Equals(S(1, 2, 4)));
    }

    [Fact]
    public void ShortTagIdDiffReturnsSortedDistinctIdsMissingFromTheOtherSide()
    {
        var first = new[] { S(3, 1, 1), S(1, 1, 1), S(2, 2, 2), S(3, 1, 1), S(-1, -1, -1) };
        var second = new[] { S(2, 2, 2), S(9, 9, 9), S(4, 0, 0), S(9, 9, 9), S(-3, 0, 0) };
        // The results are distinct and sorted. -1:-1:-1 and -3:0:0 both count as Null and match
        // each other, so neither appears; against an empty second list, the null id is kept.
        ShortTagId.GetDiff(first, second, out var onlyFirst, out var onlySecond);
        Assert.Equal("1:1:1 3:1:1", string.Join(" ", onlyFirst));
        Assert.Equal("4:0:0 9:9:9", string.Join(" ", onlySecond));
        ShortTagId.GetDiff(first, new ShortTagId[0], out onlyFirst, out onlySecond);
        Assert.Equal("-1:-1:-1 1:1:1 2:2:2 3:1:1", string.Join(" ", onlyFirst));
        Assert.Empty(onlySecond);
    }
}
