/*
 * Tests GameProtoSerializer by writing each message type, ValueMap, ValuePair and the Datatype
 * enum, comparing the output with hex worked out by hand, then reading that hex back and checking
 * the fields. One shared model serves every test. Helpers turn bytes into space-separated
 * uppercase hex and back again. Further cases cover unknown fields, defaults that are left out,
 * merging of repeated fields, and the exceptions for out-of-range datatypes and subclasses.
 */
using System;
using System.IO;
using game;
using ProtoBuf;
using Xunit;

/// <summary>
/// Each job goes through the model as a caller uses it, and the bytes written are checked against
/// bytes worked out by hand from the protobuf wire format.
/// </summary>
public class GameProtoSerializerTests
{
    private static readonly GameProtoSerializer model = new GameProtoSerializer();

    /// <summary>
    /// BitConverter joins the bytes with dashes, and replacing them gives the "0A 02" form that the
    /// expected strings use.
    /// </summary>
    private static string Write(object obj)
    {
        MemoryStream stream = new MemoryStream();
        model.Serialize(stream, obj);
        return BitConverter.ToString(stream.ToArray()).Replace("-", " ");
    }

    private static MemoryStream Bytes(string hex)
    {
        // An empty string is special-cased because Split would yield one empty token, which
        // Convert.ToByte cannot parse.
        return new MemoryStream(hex.Length == 0 ? new byte[0] : Array.ConvertAll(hex.Split(' '), h => Convert.ToByte(h, 16)));
    }

    /// <summary>
    /// With into left null the model creates a new T, while passing an object makes it read into
    /// that object, which the merge test relies on.
    /// </summary>
    private static T Read<T>(string hex, T into = null) where T : class
    {
        return (T)model.Deserialize(Bytes(hex), into, typeof(T));
    }

    /// <summary>
    /// Empty subclass of Value, used only to check that a message refuses a list element that is
    /// not exactly a Value.
    /// </summary>
    private class SubValue : Value
    {
    }

    [Fact]
    public void GameRequestWritesAndReadsMessageTypeAndValues()
    {
        GameRequest request = new GameRequest { messageType = "hi" };
        request.values.Add(new Value { datatype = Value.Datatype.String, strValue = "x" });
        // 0A is field 1 as length-delimited, 02 its length, then "hi". 12 05 is field 2 wrapping
        // the Value, whose 08 07 sets datatype String and 12 01 78 sets strValue.
        string hex = "0A 02 68 69 12 05 08 07 12 01 78";
        Assert.Equal(hex, Write(request));

        GameRequest read = Read<GameRequest>(hex);
        Assert.Equal("hi", read.messageType);
        Assert.Equal(Value.Datatype.String, Assert.Single(read.values).datatype);
        Assert.Equal("x", read.values[0].strValue);
    }

    [Fact]
    public void GameReplyKeepsTheValuesInOrder()
    {
        GameReply reply = new GameReply { messageType = "ok" };
        reply.values.Add(new Value { datatype = Value.Datatype.Int32, int32Value = 5 });
        reply.values.Add(new Value { datatype = Value.Datatype.Boolean, boolValue = true });
        // The Boolean value still writes its datatype as 08 00 even though 0 is the default, and
        // boolValue true becomes field 9 with tag 48.
        string hex = "0A 02 6F 6B 12 04 08 03 18 05 12 04 08 00 48 01";
        Assert.Equal(hex, Write(reply));

        GameReply read = Read<GameReply>(hex);
        Assert.Equal("ok", read.messageType);
        Assert.Equal(2, read.values.Count);
        Assert.Equal(5, read.values[0].int32Value);
        Assert.True(read.values[1].boolValue);
    }

    /// <summary>
    /// Error is -1, which the wire format sign-extends to 64 bits, giving a ten-byte varint: nine
    /// FF bytes and a closing 01.
    /// </summary>
    [Theory]
    [InlineData(Value.Datatype.Error, "08 FF FF FF FF FF FF FF FF FF 01")]
    [InlineData(Value.Datatype.Boolean, "08 00")]
    [InlineData(Value.Datatype.Byto, "08 01")]
    [InlineData(Value.Datatype.Int16, "08 02")]
    [InlineData(Value.Datatype.Int32, "08 03")]
    [InlineData(Value.Datatype.Int64, "08 04")]
    [InlineData(Value.Datatype.Single, "08 05")]
    [InlineData(Value.Datatype.Double, "08 06")]
    [InlineData(Value.Datatype.String, "08 07")]
    [InlineData(Value.Datatype.Bytes, "08 08")]
    [InlineData(Value.Datatype.Dictionary, "08 09")]
    public void EachDatatypeHasItsWireNumberInAValueAndOnItsOwn(Value.Datatype datatype, string hex)
    {
        Assert.Equal(hex, Write(new Value { datatype = datatype }));
        Assert.Equal(datatype, Read<Value>(hex).datatype);

        // The enum also goes through the model on its own, written with the same field 1 tag it
        // has inside a Value.
        Assert.Equal(hex, Write(datatype));
        Assert.Equal(datatype, model.Deserialize(Bytes(hex), null, typeof(Value.Datatype)));
    }

    [Fact]
    public void ValueWritesAndReadsEachField()
    {
        Value value = new Value
        {
            datatype = Value.Datatype.Dictionary,
            strValue = "a",
            int32Value = 1,
            uint32Value = 300,
            int64Value = 2,
            uint64Value = 3,
            doubleValue = 1.0,
            floatValue = 1.0f,
            boolValue = true,
            bytesValue = new byte[] { 1, 2 },
            dictionary = new ValueMap()
        };
        // uint32Value 300 needs a two-byte varint: its low seven bits, 0x2C, with the continue bit
        // set give AC, and 300 >> 7 = 2 gives 02. Tags 39 and 45 mark the fixed 64-bit double and
        // the fixed 32-bit float, and 5A 00 is the empty dictionary.
        string hex = "08 09 12 01 61 18 01 20 AC 02 28 02 30 03 39 00 00 00 00 00 00 F0 3F 45 00 00 80 3F 48 01 52 02 01 02 5A 00";
        Assert.Equal(hex, Write(value));

        Value read = Read<Value>(hex);
        Assert.Equal(Value.Datatype.Dictionary, read.datatype);
        Assert.Equal("a", read.strValue);
        Assert.Equal(1, read.int32Value);
        Assert.Equal(300u, read.uint32Value);
        Assert.Equal(2L, read.int64Value);
        Assert.Equal(3UL, read.uint64Value);
        Assert.Equal(1.0, read.doubleValue);
        Assert.Equal(1.0f, read.floatValue);
        Assert.True(read.boolValue);
        Assert.Equal(new byte[] { 1, 2 }, read.bytesValue);
        Assert.Empty(read.dictionary.pairs);
    }

    [Fact]
    public void DictionariesNestAndASecondDictionaryMerges()
    {
        ValuePair inner = new ValuePair { key = "n" };
        ValueMap innerMap = new ValueMap();
        innerMap.pairs.Add(inner);
        ValuePair outer = new ValuePair { key = "k", value = new Value { datatype = Value.Datatype.Int32, int32Value = 1 } };
        outer.values.Add(new Value { datatype = Value.Datatype.Dictionary, dictionary = innerMap });
        Value value = new Value { datatype = Value.Datatype.Dictionary, dictionary = new ValueMap() };
        value.dictionary.pairs.Add(outer);
        // 5A 16 holds the 22-byte map and 0A 14 its 20-byte pair, made of key k, the value under
        // tag 12, and the values entry 1A 09, a Dictionary whose map holds the pair keyed n.
        string hex = "08 09 5A 16 0A 14 0A 01 6B 12 04 08 03 18 01 1A 09 08 09 5A 05 0A 03 0A 01 6E";
        Assert.Equal(hex, Write(value));

        ValuePair read = Assert.Single(Read<Value>(hex).dictionary.pairs);
        Assert.Equal("k", read.key);
        Assert.Equal(1, read.value.int32Value);
        Assert.Equal("n", Assert.Single(Assert.Single(read.values).dictionary.pairs).key);

        // Two dictionary fields in one message merge into a single map, with the second field's
        // pairs appended after the first's.
        Value merged = Read<Value>("5A 05 0A 03 0A 01 61 5A 05 0A 03 0A 01 62");
        Assert.Equal(new[] { "a", "b" }, merged.dictionary.pairs.ConvertAll(p => p.key));

        Value filled = new Value { dictionary = new ValueMap() };
        filled.dictionary.pairs.Add(new ValuePair { key = "z" });
        // Reading into an existing Value returns that same object and appends to its pairs,
        // keeping the z that was already there.
        Assert.Same(filled, Read("5A 05 0A 03 0A 01 61", filled));
        Assert.Equal(new[] { "z", "a" }, filled.dictionary.pairs.ConvertAll(p => p.key));
    }

    [Fact]
    public void ValueMapAndValuePairGoThroughTheModelOnTheirOwn()
    {
        ValueMap map = new ValueMap();
        map.pairs.Add(new ValuePair { key = "a" });
        map.pairs.Add(new ValuePair { key = "b" });
        Assert.Equal("0A 03 0A 01 61 0A 03 0A 01 62", Write(map));
        Assert.Equal(new[] { "a", "b" }, Read<ValueMap>("0A 03 0A 01 61 0A 03 0A 01 62").pairs.ConvertAll(p => p.key));

        ValuePair pair = new ValuePair { key = "k", value = new Value { datatype = Value.Datatype.Byto } };
        pair.values.Add(new Value { datatype = Value.Datatype.Int16 });
        pair.values.Add(new Value { datatype = Value.Datatype.Int64 });
        // A ValuePair's value uses field 2 and each entry of values uses field 3, so the two list
        // entries repeat tag 1A.
        string hex = "0A 01 6B 12 02 08 01 1A 02 08 02 1A 02 08 04";
        Assert.Equal(hex, Write(pair));
        ValuePair read = Read<ValuePair>(hex);
        Assert.Equal("k", read.key);
        Assert.Equal(Value.Datatype.Byto, read.value.datatype);
        Assert.Equal(new[] { Value.Datatype.Int16, Value.Datatype.Int64 }, read.values.ConvertAll(v => v.datatype));
    }

    /// <summary>
    /// Each input ends with field 15 as varint 42 (78 2A) and field 12 holding one byte (62 01 7A),
    /// neither of which the types define. Writing them back after the known fields reproduces the
    /// input byte for byte.
    /// </summary>
    [Theory]
    [InlineData(typeof(GameRequest), "0A 01 61 78 2A 62 01 7A")]
    [InlineData(typeof(GameReply), "0A 01 61 78 2A 62 01 7A")]
    [InlineData(typeof(Value), "08 07 12 01 61 78 2A 62 01 7A")]
    [InlineData(typeof(ValueMap), "0A 03 0A 01 61 78 2A 62 01 7A")]
    [InlineData(typeof(ValuePair), "0A 01 61 78 2A 62 01 7A")]
    public void UnknownFieldsComeBackOutUnchanged(Type type, string hex)
    {
        Assert.Equal(hex, Write(model.Deserialize(Bytes(hex), null, type)));
    }

    [Fact]
    public void NullMessageTypeIsLeftOutAndAnEmptyMessageReadsAsAnObject()
    {
        // A null messageType writes nothing at all, while an empty string is still written as
        // field 1 with length 0.
        Assert.Equal("", Write(new GameRequest()));
        Assert.Equal("0A 00", Write(new GameRequest { messageType = "" }));
        Assert.Equal("", Read<GameRequest>("0A 00").messageType);

        // Zero bytes still yield a GameReply, with values from its initializer and messageType
        // left null.
        GameReply empty = Read<GameReply>("");
        Assert.NotNull(empty);
        Assert.Null(empty.messageType);
        Assert.Empty(empty.values);
    }

    [Fact]
    public void ValueDefaultsAreLeftOutButAnEmptyByteArrayIsWritten()
    {
        // A Value always writes its datatype, even at 0, but leaves out empty strings, zero
        // numbers, false and negative zero.
        Assert.Equal("08 00", Write(new Value()));
        Assert.Equal("08 00", Write(new Value { strValue = "", doubleValue = -0.0, floatValue = -0.0f }));
        Assert.Equal("08 00 52 00", Write(new Value { bytesValue = new byte[0] }));
        // NaN does not equal zero, so it is written, as the bytes of double.NaN in little-endian
        // order.
        Assert.Equal("08 00 39 00 00 00 00 00 00 F8 FF", Write(new Value { doubleValue = double.NaN }));
    }

    [Fact]
    public void RepeatedBytesFieldsAreJoined()
    {
        // Two bytesValue fields are joined into one array rather than the second replacing the
        // first.
        Assert.Equal(new byte[] { 1, 2, 3 }, Read<Value>("52 01 01 52 02 02 03").bytesValue);
    }

    [Fact]
    public void DatatypesOutsideTheTableThrow()
    {
        // Datatype 10 lies past Dictionary, the last entry, so reading or writing it throws
        // ProtoException, both inside a Value and on its own.
        Assert.Throws<ProtoException>(() => Read<Value>("08 0A"));
        Assert.Throws<ProtoException>(() => model.Deserialize(Bytes("08 0A"), null, typeof(Value.Datatype)));
        Assert.Throws<ProtoException>(() => Write(new Value { datatype = (Value.Datatype)10 }));
        Assert.Throws<ProtoException>(() => Write((Value.Datatype)10));
    }

    [Fact]
    public void ASubclassInsideAMessageIsRefused()
    {
        GameRequest request = new GameRequest();
        request.values.Add(new SubValue());
        // Writing a GameRequest whose list holds a SubValue throws InvalidOperationException
        // instead of writing it as a Value.
        Assert.Throws<InvalidOperationException>(() => Write(request));
    }
}
