using System.Collections.Generic;
using ProtoBuf;

namespace game
{
    /// <summary>
    /// The messages that GameProtoSerializer writes and reads. Each keeps the fields it does not
    /// know in the extension object that Extensible holds for it. The readers add to the lists and
    /// never replace them, so each list is created with its object.
    /// </summary>
    public class GameRequest : Extensible
    {
        public string messageType;
        public List<Value> values = new List<Value>();
    }
    public class GameReply : Extensible
    {
        public string messageType;
        public List<Value> values = new List<Value>();
    }
    public class Value : Extensible
    {
        /// <summary>
        /// The member values are the wire numbers of GameProtoSerializer's table.
        /// </summary>
        public enum Datatype
        {
            Error = -1,
            Boolean = 0,
            Byto = 1,
            Int16 = 2,
            Int32 = 3,
            Int64 = 4,
            Single = 5,
            Double = 6,
            String = 7,
            Bytes = 8,
            Dictionary = 9
        }
        public Datatype datatype;
        public string strValue;
        public int int32Value;
        public uint uint32Value;
        public long int64Value;
        public ulong uint64Value;
        public double doubleValue;
        public float floatValue;
        public bool boolValue;
        public byte[] bytesValue;
        public ValueMap dictionary;
    }
    public class ValueMap : Extensible
    {
        public List<ValuePair> pairs = new List<ValuePair>();
    }
    public class ValuePair : Extensible
    {
        public string key;
        public Value value;
        public List<Value> values = new List<Value>();
    }
}
