/*
 * Builds a login GameRequest holding a string, an Int32 and a one-entry dictionary, then
 * serializes it with GameProtoSerializer into a MemoryStream and prints the bytes as hex. The
 * stream is rewound and read back into a new GameRequest. Its values are printed through Describe,
 * which recurses into dictionary pairs.
 */
using System;
using System.IO;
using game;

/// <summary>
/// Writes a GameRequest with a string, a number and a dictionary, prints the bytes, then reads
/// them back and prints what came back.
/// </summary>
public static class Program
{
    public static void Main()
    {
        GameRequest request = new GameRequest { messageType = "login" };
        request.values.Add(new Value { datatype = Value.Datatype.String, strValue = "player1" });
        request.values.Add(new Value { datatype = Value.Datatype.Int32, int32Value = 42 });
        // Value leaves dictionary null, so the map must be created here before pairs can be added
        // to it.
        Value options = new Value { datatype = Value.Datatype.Dictionary, dictionary = new ValueMap() };
        options.dictionary.pairs.Add(new ValuePair { key = "sound", value = new Value { datatype = Value.Datatype.Boolean, boolValue = true } });
        request.values.Add(options);

        GameProtoSerializer model = new GameProtoSerializer();
        MemoryStream stream = new MemoryStream();
        model.Serialize(stream, request);
        Console.WriteLine("Wrote " + stream.Length + " bytes: " + BitConverter.ToString(stream.ToArray()).Replace("-", " "));

        // Writing to a MemoryStream moves its position to the end, so it is set back to zero
        // before reading.
        stream.Position = 0;
        // Passing null asks the model to create a new GameRequest instead of reading into an
        // existing one.
        GameRequest read = (GameRequest)model.Deserialize(stream, null, typeof(GameRequest));
        Console.WriteLine("Read back messageType \"" + read.messageType + "\" with " + read.values.Count + " values:");
        foreach (Value value in read.values)
        {
            Console.WriteLine("  " + value.datatype + ": " + Describe(value));
        }
    }

    private static string Describe(Value value)
    {
        switch (value.datatype)
        {
            case Value.Datatype.String:
                return "\"" + value.strValue + "\"";
            case Value.Datatype.Int32:
                return value.int32Value.ToString();
            case Value.Datatype.Boolean:
                return value.boolValue.ToString();
            case Value.Datatype.Dictionary:
                return "{ " + string.Join(", ", value.dictionary.pairs.ConvertAll(p => p.key + " = " + Describe(p.value))) + " }";
            default:
                // Datatypes with no case here, such as Int64 or Bytes, print as an empty string.
                return "";
        }
    }
}
