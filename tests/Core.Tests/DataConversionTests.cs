/*
 * Exercises the field data conversions one at a time and chained as a field link runs them. Each
 * test builds a conversion, sets its string Parameters, and checks what Convert returns for a
 * given old value and current value. Bad input shows up as a null or zero result rather than an
 * exception. The one exception is the equals conversion, which throws to stop a chain. The last
 * test checks that cloning drops the conversion's identity and link but keeps its parameters.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Core.Models.DataConversion;
using Xunit;

namespace Core.Tests;

public class DataConversionTests
{
    // A field link applies its conversions in order, each one on the result of the previous.
    private static object? Chain(object? oldValue, object? value, params FieldDataConversion[] conversions)
    {
        foreach (var conversion in conversions)
            value = conversion.Convert(oldValue, value);
        return value;
    }

    [Fact]
    public void ConversionsChainFromTextToHexAndBack()
    {
        // Trace: upper-casing gives "BADGE 42". Converting to hex and reversing the bytes twice
        // leaves the same hex, and converting back gives "BADGE 42" again. Padding left to 10 with
        // '*' gives "**BADGE 42". Taking 5 characters from index 2 gives "BADGE", and the Base64
        // encode and decode pair round-trips it.
        var value = Chain(null, "Badge 42",
            new ToUpperDataConversion(),
            new StringToHexStringDataConversion(),
            new InverseHexStringDataConversion(),
            new InverseHexStringDataConversion(),
            new HexStringToStringDataConversion(),
            new PadLeftDataConversion { Parameters = ["10", "*"] },
            new SubStringDataConversion { Parameters = ["2", "5"] },
            new Base64EncodeDataConversion(),
            new Base64DecodeDataConversion());

        Assert.Equal("BADGE", value);
    }

    [Fact]
    public void NumberConversionsRoundTripThroughHex()
    {
        // "1234" read as hex is 4660, and text that is not hex, such as "0G", yields 0 instead of
        // throwing.
        Assert.Equal(4660L, new HexStringToNumberDataConversion().Convert(null, "1234"));
        Assert.Equal(0L, new HexStringToNumberDataConversion().Convert(null, "0G"));
        Assert.Equal("1234", new NumberToHexStringDataConversion().Convert(null, 4660L));
        // The text operand is parsed and the parameter added, giving a long: 4660 + 10 = 4670.
        Assert.Equal(4670L, new DecimalAdditionDataConversion { Parameters = ["10"] }.Convert(null, "4660"));
        // The first parameter is the output format, so the parsed date comes out as day, month and
        // year with no separators.
        Assert.Equal("05032024", new DateTimeFormatDataConversion { Parameters = ["ddMMyyyy", ""] }.Convert(null, "2024-03-05"));
    }

    [Fact]
    public void BinaryConversionsReadAndWriteHex()
    {
        // With the "true" parameter the input is read as hex bytes (01 02 03) and those bytes are
        // Base64 encoded. Decoding with "true" writes the bytes back out as hex.
        Assert.Equal("AQID", new Base64EncodeDataConversion { Parameters = ["true"] }.Convert(null, "010203"));
        Assert.Equal("010203", new Base64DecodeDataConversion { Parameters = ["true"] }.Convert(null, "AQID"));
        // Reversal works on whole bytes, not on characters. Invalid hex gives null here, unlike
        // the number conversion's 0.
        Assert.Equal("0201", new InverseHexStringDataConversion().Convert(null, "0102"));
        Assert.Null(new InverseHexStringDataConversion().Convert(null, "0G"));
        Assert.Null(new HexStringToStringDataConversion().Convert(null, "0G"));
    }

    [Fact]
    public void EqualsConversionStopsTheChainOnItsCondition()
    {
        // The first parameter is the value to compare with, and the second picks when to throw.
        // With "true" a match throws, and a null value counts as matching the empty string. With
        // "false" any mismatch throws.
        var failIfEmpty = new EqualsDataConversion { Parameters = ["", "true"] };
        Assert.Equal("x", failIfEmpty.Convert(null, "x"));
        Assert.Throws<Exception>(() => failIfEmpty.Convert(null, null));

        var failIfNotOk = new EqualsDataConversion { Parameters = ["OK", "false"] };
        Assert.Equal("OK", failIfNotOk.Convert(null, "OK"));
        // The comparison is case-sensitive, so "ok" does not match "OK". Assert.Throws needs the
        // exact Exception type, not a subclass.
        Assert.Throws<Exception>(() => failIfNotOk.Convert(null, "ok"));
    }

    [Fact]
    public void StringConversionsKeepTheirBounds()
    {
        // Concat appends the current value to the old value.
        Assert.Equal("ab", new ConcatDataConversion().Convert("a", "b"));
        // Truncation keeps the first 3 characters, and a shorter value comes back whole.
        Assert.Equal("ABC", new TruncateRightDataConversion { Parameters = ["3"] }.Convert(null, "ABCDEF"));
        Assert.Equal("AB", new TruncateRightDataConversion { Parameters = ["3"] }.Convert(null, "AB"));
        // The length is clipped to what remains after the start index: 10 from index 2 of a
        // six-character string gives four characters. A start at the end of the text gives null.
        Assert.Equal("CDEF", new SubStringDataConversion { Parameters = ["2", "10"] }.Convert(null, "ABCDEF"));
        Assert.Null(new SubStringDataConversion { Parameters = ["6", ""] }.Convert(null, "ABCDEF"));
        // Padding never shortens: a six-character value padded to 3 comes back as it is.
        Assert.Equal("ABCDEF", new PadRightDataConversion { Parameters = ["3", "0"] }.Convert(null, "ABCDEF"));
        // Without parameters the date conversion passes the value through unchanged.
        Assert.Equal("unchanged", new DateTimeFormatDataConversion().Convert(null, "unchanged"));
    }

    [Fact]
    public void CloneIsDetachedFromItsLink()
    {
        var conversion = new PadLeftDataConversion { Id = Guid.NewGuid(), FieldLinkId = Guid.NewGuid(), FieldLink = new CredentialDataFieldLink() };
        // Id, FieldLinkId and FieldLink are reset so the clone can be attached to another link.
        // Parameters keep equal values.
        var clone = (FieldDataConversion)conversion.Clone();
        Assert.Equal(Guid.Empty, clone.Id);
        Assert.Equal(Guid.Empty, clone.FieldLinkId);
        Assert.Null(clone.FieldLink);
        Assert.Equal(conversion.Parameters, clone.Parameters);
    }
}
