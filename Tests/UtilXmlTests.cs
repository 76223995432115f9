/*
 * Checks XmlFns: typed parsing and conversion with defaults, culture-dependent number parsers,
 * attribute reading and writing, values gated by an active attribute, and element lookup and
 * creation under a parent. Root loads a string and returns its document element; Mode and
 * InCulture come from UtilConvertTests through the static import.
 */
using System;
using System.Xml;
using QUANOVAN.Soldario.Util.Xml;
using Xunit;
using static TallaNix.Tests.UtilConvertTests;

namespace TallaNix.Tests;

public class UtilXmlTests
{
    static XmlElement Root(string xml)
    {
        var doc = new XmlDocument();
        doc.LoadXml(xml);
        return doc.DocumentElement;
    }

    [Fact]
    public void TryParseConvertsByTypeAndRefusesTextThatDoesNotConvert()
    {
        // Empty text does not parse as an int.
        Assert.False(XmlFns.TryParse("", out int _));
        Assert.True(XmlFns.TryParse("1", out Mode m) && m == Mode.On);
        // 42 is not a defined Mode, so TryParse fails.
        Assert.False(XmlFns.TryParse("42", out m));
        Assert.True(XmlFns.TryParse("True", out bool b) && b);
        Assert.False(XmlFns.TryParse("abc", out int _));
        // 5000000000 fits a long but overflows an int, and -1 does not fit a uint.
        Assert.True(XmlFns.TryParse("5000000000", out long l) && l == 5000000000L);
        Assert.False(XmlFns.TryParse("5000000000", out int _));
        Assert.False(XmlFns.TryParse("-1", out uint _));
        Assert.False(XmlFns.TryParse("abc", out double _));
        Assert.False(XmlFns.TryParse("abc", out decimal _));
        Assert.True(XmlFns.TryParse("2020-05-06", out DateTime dt) && dt == new DateTime(2020, 5, 6));
        Assert.False(XmlFns.TryParse("not-a-guid", out Guid _));
        // Parse returns the given default when the text does not convert.
        Assert.Equal(7, XmlFns.Parse("abc", 7));
        Assert.Equal(2.5, XmlFns.Parse("abc", 2.5));
        Assert.Equal(new DateTime(2001, 1, 1), XmlFns.Parse("31.31.2020x", new DateTime(2001, 1, 1)));
    }

    [Fact]
    public void ChangeTypeUsesDefaultOnlyForNullOrRejectedText()
    {
        // Parse falls back to On for the same undefined 42.
        Assert.Equal(Mode.On, XmlFns.Parse("42", Mode.On));
        // null and empty text give the default; numeric text and a long convert; an object with no
        // conversion throws instead of falling back.
        Assert.Equal(9, XmlFns.ChangeType<int>(null, 9));
        Assert.Equal(9, XmlFns.ChangeType("", 9));
        Assert.Equal(12, XmlFns.ChangeType("12", 0));
        Assert.Equal(12, XmlFns.ChangeType(12L, 0));
        Assert.Throws<InvalidCastException>(() => XmlFns.ChangeType(new object(), typeof(int), 0));
        Assert.True(XmlFns.TryChangeType(7, out string s) && s == "7");
    }

    [Fact]
    public void NumberParsersInvariantOnlyVersusCurrentCultureRetry()
    {
        InCulture("ru-RU", () =>
        {
            // TryParse for double accepts the ru-RU comma, but ParseDouble does not and throws.
            Assert.True(XmlFns.TryParse("1,5", out double x) && x == 1.5);
            Assert.Throws<FormatException>(() => XmlFns.ParseDouble("1,5"));
            Assert.Equal(1.5, XmlFns.ToDouble("1,5", 0));
            // ParseNullableSingle rejects the comma with null while the Ex form accepts it, and
            // ParseDecimalEx reads the current culture's own decimal text.
            Assert.Null(XmlFns.ParseNullableSingle("1,5"));
            Assert.Equal(1.5f, XmlFns.ParseNullableSingleEx("1,5"));
            Assert.Equal(1.5m, XmlFns.ParseDecimalEx(1.5m.ToString()));
        });
        Assert.Equal(2, XmlFns.ToDouble("abc", 2));
        Assert.Equal(0m, XmlFns.ParseDecimalEx(""));
        // Empty text gives 0 from ParseDecimalEx and from ParseNullableSingle, not null.
        Assert.Equal(0f, XmlFns.ParseNullableSingle(""));
        // '1.0' is not an int, so the default 3 is returned.
        Assert.Equal(3, XmlFns.ToInt("1.0", 3));
        // '-1' counts as true.
        Assert.True(XmlFns.DigitToBool("-1", false));
        Assert.True(XmlFns.DigitToBool("true", true));
        var when = new DateTime(2021, 12, 31, 23, 59, 58, 750);
        // FormatDateTillSecond drops the 750 ms, so parsing it back gives 23:59:58.000.
        Assert.Equal(when.AddMilliseconds(-750), XmlFns.ParseDateTime(XmlFns.FormatDateTillSecond(when)));
    }

    [Fact]
    public void AttributesReadWithDefaultsAndWriteOverwritesButAddKeeps()
    {
        var r = Root("<r a=\"1\" e=\"\" />");
        var doc = r.OwnerDocument;
        // The last flag decides whether an empty attribute counts as missing: with true, 'e' gives
        // the default; with false, its empty string.
        Assert.Equal("d", XmlFns.ReadAttribute(r, "none", "d", false));
        Assert.Equal("d", XmlFns.ReadAttribute(r, "e", "d", true));
        Assert.Equal("", XmlFns.ReadAttribute(r, "e", "d", false));
        // TryReadAttribute follows the same flag and reports the empty attribute as absent when it
        // is true.
        Assert.False(XmlFns.TryReadAttribute(r, "e", out string s, true));
        Assert.True(XmlFns.TryReadAttribute(r, "e", out s, false) && s == "");
        // A null node gives null.
        Assert.Null(XmlFns.ReadAttribute(null, "a"));
        Assert.Equal(1, XmlFns.ReadAttribute<int>(r, "a"));
        // Typed reads give the default both for an empty and for a missing attribute.
        Assert.Equal(5, XmlFns.ReadAttribute(r, "e", 5));
        Assert.Equal(5, XmlFns.ReadAttribute(r, "none", 5));
        // AddAttributeToNode leaves the existing a=1 alone, WriteAttribute overwrites e and adds
        // n, a null node is ignored, and SetAttributeIfAny does not set an empty value.
        XmlFns.AddAttributeToNode(doc, r, "a", "2");
        XmlFns.WriteAttribute(doc, r, "e", "w");
        XmlFns.WriteAttribute(doc, r, "n", 3);
        XmlFns.WriteAttribute(doc, null, "a", "ignored");
        XmlFns.SetAttributeIfAny(r, "a", "");
        Assert.Equal("<r a=\"1\" e=\"w\" n=\"3\" />", r.OuterXml);
    }

    [Fact]
    public void ActiveFlagGatesValuesAndFoundElementWithoutValueFailsOnlyTypedRead()
    {
        var root = Root("<r><z active=\"2\" value=\"x\">7</z><w active=\"0\" value=\"y\">8</w><p value=\"3\" /><bare /></r>");
        var doc = root.OwnerDocument;
        XmlNode z = root.FirstChild, w = z.NextSibling;
        // active='2' counts as on and active='0' as off; an element that is off yields null or
        // false.
        Assert.Equal("x", XmlFns.GetActiveAttributeValue(z, "value"));
        Assert.Null(XmlFns.GetActiveAttributeValue(w, "value"));
        Assert.True(XmlFns.TryGetActiveElementValue(z, out int i) && i == 7);
        Assert.False(XmlFns.TryGetActiveElementValue(w, out i));
        // p has a value but no active attribute, so the read succeeds with the flag false.
        Assert.True(XmlFns.ReadValueAndFlag(doc, root, "p", out XmlNode node, out int p, out bool on) && p == 3 && !on);
        // bare has no value: the string read succeeds with null, the int read fails, and
        // ReadElement returns the default 4.
        Assert.True(XmlFns.ReadValue(doc, root, "bare", out node, out string bare) && bare == null);
        Assert.False(XmlFns.ReadValue(doc, root, "bare", out node, out int _));
        Assert.Equal(4, XmlFns.ReadElement(root.LastChild, 4));
    }

    [Fact]
    public void ElementsAreFoundAndCreatedAmongTheParentsOwnChildren()
    {
        var root = Root("<r><A><Port>80</Port><field name=\"c\" /></A><B /></r>");
        var doc = root.OwnerDocument;
        XmlNode a = root.FirstChild, b = a.NextSibling;
        // Port exists only under A, and the search under B does not look into its sibling.
        Assert.False(XmlFns.ReadValueAndFlag(doc, b, "Port", out XmlNode _, out string _, out bool _));
        XmlFns.WriteElement(doc, b, "Port", 9090);
        XmlFns.CreateOrGetFieldNodeByName(doc, "c", b);
        // Both the new Port and the field node are created under B, and A is left as it was.
        Assert.Equal("<A><Port>80</Port><field name=\"c\" /></A><B><Port>9090</Port><field name=\"c\" /></B>", root.InnerXml);
    }
}
