/*
 * Checks EnumTranslator naming, name lookup and ordering, plus the tables and lists built by
 * EnumFns, using three small enums; Alias gives two names to the value 1.
 */
using System;
using System.Data;
using System.Linq;
using QUANOVAN.Soldario.Util;
using Xunit;

namespace TallaNix.Tests;

public class UtilEnumTests
{
    public enum Color { Red = 1, Green = 2, Blue = 3 }
    public enum Size { Small = 1, Large = 2 }
    public enum Alias { One = 1, Uno = 1 }

    [Fact]
    public void EnumTranslatorNamesArePerTypeFirstWinsWithDeclaredNameFallback()
    {
        var t = new EnumTranslator();
        t.Register(Color.Red, "Красный");
        // A second name for the same value is ignored, and the first one stays.
        t.Register(Color.Red, "Алый");
        t.Register(Size.Small, "Малый");
        Assert.Equal("Красный", t.GetName(Color.Red));
        Assert.Equal("Малый", t.GetName(Size.Small));
        // A value with no registered name falls back to its declared name, and a value that is not
        // declared gives null.
        Assert.Equal("Green", t.GetName(Color.Green));
        Assert.Null(t.GetName((Color)42));
    }

    [Fact]
    public void EnumTranslatorNameToValueIsCaseInsensitiveForRegisteredNamesOnly()
    {
        var t = new EnumTranslator();
        t.Register(Color.Blue, "Синий");
        // Registered names match in any case, declared names only in their exact case, and a name
        // registered for Color is unknown to Size.
        Assert.Equal(Color.Blue, t.NameToValue(typeof(Color), "СИНИЙ"));
        Assert.Equal(Color.Green, t.NameToValue(typeof(Color), "Green"));
        Assert.Throws<ArgumentException>(() => t.NameToValue(typeof(Color), "green"));
        Assert.Throws<ArgumentException>(() => t.NameToValue(typeof(Size), "Синий"));
    }

    [Fact]
    public void EnumTranslatorOrderFirstRegistrationWinsAndDrivesCreateList()
    {
        var t = new EnumTranslator();
        // With no order registered, values come in declaration order.
        Assert.Equal(new[] { Color.Red, Color.Green, Color.Blue }, t.GetOrderedValues<Color>());
        t.RegisterOrder<Color>(() => new Enum[] { Color.Blue, Color.Red });
        // The second order for Color is ignored, so Blue, Red stays and Green is left out.
        t.RegisterOrder(typeof(Color), () => new Enum[] { Color.Green });
        t.Register(Color.Blue, "Синий");
        Assert.Equal(new[] { Color.Blue, Color.Red }, t.GetOrderedValues<Color>());
        // CreateList follows that order and uses the registered name, or else the declared one.
        Assert.Equal(new[] { "Blue=Синий", "Red=Red" },
            t.CreateList<Color>().Select(p => p.Key + "=" + p.Value));
    }

    [Fact]
    public void CreateEnumTableFiltersByMinUsesGetterWithFallbackAndNullRow()
    {
        EnumTitleGetter getter = v => Equals(v, Color.Green) ? "Зелёный" : null;
        // A min of 2 drops Red (1), and the getter's null for Blue falls back to its declared
        // name.
        var table = EnumFns.CreateEnumTable<Color>(getter, 2);
        Assert.Equal(new[] { "2=Зелёный", "3=Blue" },
            table.Rows.Cast<DataRow>().Select(r => r["Id"] + "=" + r["Name"]));
        Assert.Single(table.PrimaryKey);

        // The null row comes first with Id set to DBNull, and the table then has no primary key.
        var withNull = EnumFns.CreateEnumTable<Color>(null, true);
        Assert.Equal(DBNull.Value, withNull.Rows[0]["Id"]);
        Assert.Empty(withNull.PrimaryKey);

        // One and Uno share the value 1, which breaks the unique key on Id.
        Assert.Throws<ConstraintException>(() => EnumFns.CreateEnumTable<Alias>());
    }

    [Fact]
    public void EnumListsConvertKeysFilterByMinAndAddNullEntry()
    {
        // Keys are converted to int, and the listed values keep the order they were given in.
        Assert.Equal(new[] { "3=Blue", "1=Red" },
            EnumFns.CreateList<Color, int>(null, Color.Blue, Color.Red).Select(p => p.Key + "=" + p.Value));
        Assert.Equal(new[] { Color.Green, Color.Blue },
            EnumFns.CreateListForAll<Color>(null, Color.Green).Select(p => p.Key).ToArray());
        // The true flag puts an entry with key -1 and an empty name before all values.
        Assert.Equal(new[] { "-1=", "1=R", "2=G", "3=B" },
            EnumFns.CreateListForAll<Color>(true, v => v.ToString().Substring(0, 1))
                .Select(p => p.Key + "=" + p.Value));
    }
}
