/*
 * Checks the conversion helpers: DbValueConvert with its defaults and culture handling,
 * UnixDateTime, hex text in CommonUtils, and the numbered output of ConsoleFns. InCulture switches
 * the thread culture for one body and restores it even if the body throws; UtilXmlTests imports it
 * and Mode statically.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using QUANOVAN.Soldario.Util;
using Xunit;

namespace TallaNix.Tests;

public class UtilConvertTests
{
    public enum Mode { Off = 0, On = 1 }

    internal static void InCulture(string name, System.Action body)
    {
        var saved = Thread.CurrentThread.CurrentCulture;
        Thread.CurrentThread.CurrentCulture = new CultureInfo(name);
        try { body(); } finally { Thread.CurrentThread.CurrentCulture = saved; }
    }

    [Fact]
    public void DbValueConvertNumbersFallBackToDefaultAndDoubleRetriesInvariant()
    {
        Assert.Equal(7, DbValueConvert.ToInt(DBNull.Value, 7));
        Assert.Equal(7, DbValueConvert.ToInt("x", 7));
        InCulture("ru-RU", () =>
        {
            // Under ru-RU the comma is the decimal separator, yet '1.5' parses too, so both
            // separators give 1.5.
            Assert.Equal(1.5, DbValueConvert.ToDouble("1,5"));
            Assert.Equal(1.5, DbValueConvert.ToDouble("1.5"));
        });
        // Without a default, unparsable text throws; with a default it returns that default, and
        // the nullable form returns null.
        Assert.Throws<FormatException>(() => DbValueConvert.ToDouble("abc"));
        Assert.Equal(-1, DbValueConvert.ToDouble("abc", -1));
        Assert.Null(DbValueConvert.ToNullableDouble("abc"));
    }

    /// <summary>
    /// ' True ' and '1' read as true, and 'yes' reads as false even with default true; blank text
    /// and null give the default, and the number 5 converts to true.
    /// </summary>
    [Theory]
    [InlineData(" True ", false, true)]
    [InlineData("1", false, true)]
    [InlineData("yes", true, false)]
    [InlineData("  ", true, true)]
    [InlineData(null, true, true)]
    [InlineData(5, false, true)]
    public void DbValueConvertToBoolReadsFirstCharacterOfTextOrConvertsNumbers(object value, bool def, bool expected)
    {
        Assert.Equal(expected, DbValueConvert.ToBool(value, def));
    }

    [Fact]
    public void DbValueConvertTextEnumAndDateGiveDefaultOrNullOnFailure()
    {
        Assert.True(DbValueConvert.ToBool(DateTime.Now, true));
        Assert.Equal("d", DbValueConvert.ToString(DBNull.Value, "d"));
        Assert.Equal(Mode.On, DbValueConvert.ToEnum<Mode>(1));
        // 'on' differs in case from the member On and gives Off, the zero value, rather than
        // throwing.
        Assert.Equal(Mode.Off, DbValueConvert.ToEnum<Mode>("on"));
        // The non-generic form returns the default object as passed, even a string.
        Assert.Equal("dflt", DbValueConvert.ToEnum(typeof(Mode), "bad", "dflt"));
        // 99 is not a declared member yet still converts, while 'bad' gives null.
        Assert.Equal((Mode)99, DbValueConvert.ToNullableEnum<Mode>("99"));
        Assert.Null(DbValueConvert.ToNullableEnum<Mode>("bad"));
        Assert.Null(DbValueConvert.ToNullableDateTime("not a date"));
    }

    [Fact]
    public void UnixDateTimeCountsWholeSecondsFrom1970()
    {
        var when = new DateTime(2001, 9, 9, 1, 46, 40);
        // 2001-09-09 01:46:40 is one billion seconds after 1970-01-01; in the next line the 999 ms
        // are dropped, not rounded.
        Assert.Equal(1000000000u, UnixDateTime.ToUnixDateTime(when).TotalSeconds);
        Assert.Equal(1u, UnixDateTime.ToUnixDateTime(new DateTime(1970, 1, 1, 0, 0, 1, 999)).TotalSeconds);
        Assert.Equal(when, UnixDateTime.ToDateTime(new UnixDateTime(1000000000)));
    }

    [Fact]
    public void CommonUtilsHexFormatsAndParsesPairs()
    {
        var bytes = new byte[] { 0x0A, 0xFF, 0x00 };
        Assert.Equal("0AFF00", CommonUtils.ToBase16String(bytes));
        Assert.Equal("0A FF 00", CommonUtils.ToBase16String(bytes, true));
        Assert.Null(CommonUtils.ToBase16String(new byte[0]));
        Assert.Equal(bytes, CommonUtils.Base16StringToBytes("0aff00"));
        // An odd length drops the last character, so 'ABC' gives the single byte AB, and a lone
        // character gives null.
        Assert.Equal(new byte[] { 0xAB }, CommonUtils.Base16StringToBytes("ABC"));
        Assert.Null(CommonUtils.Base16StringToBytes("A"));
        Assert.Throws<FormatException>(() => CommonUtils.Base16StringToBytes("0A-F"));
        // Separators are refused when parsing, so the spaced form written above does not read
        // back.
        Assert.Throws<FormatException>(() => CommonUtils.Base16StringToBytes("0a ff"));
        Assert.Equal(0xFE, CommonUtils.Base16StringToByte("fe"));
        Assert.Equal(0, CommonUtils.Base16StringToByte(""));
    }

    [Fact]
    public void ConsoleFnsNumbersLinesAndFoldsRepeatsOfUnforcedMessages()
    {
        var saved = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            // The two calls passing false that repeat rep-a become one line ending in '|| 2'.
            ConsoleFns.WriteLine("rep-a");
            ConsoleFns.WriteLine("rep-a", false);
            ConsoleFns.WriteLine("rep-a", false);
            ConsoleFns.WriteLine("rep-b");
            ConsoleFns.WriteLine("rep-b");
            // Invariant culture fixes the time as two-digit fields joined by colons.
            InCulture("", () => ConsoleFns.WriteLineWithTime("rep-c"));
        }
        finally { Console.SetOut(saved); }
        var lines = output.ToString().Replace("\r", "").TrimEnd('\n').Split('\n');
        Assert.Equal(5, lines.Length);
        // The counter's starting value is not fixed here, so the first number is read back and the
        // other numbers are checked against it.
        var first = int.Parse(lines[0].Substring(0, 5));
        Assert.Equal($"{first:00000} : rep-a", lines[0]);
        Assert.Matches(@"^\d{5} : rep-a \|\| 2$", lines[1]);
        // The folded line takes no number: rep-b comes out as first + 1, and both of its calls
        // print.
        Assert.Equal($"{first + 1:00000} : rep-b", lines[2]);
        Assert.Equal($"{first + 2:00000} : rep-b", lines[3]);
        Assert.Matches($@"^{first + 3:00000} : \d\d:\d\d:\d\d rep-c$", lines[4]);
    }
}
