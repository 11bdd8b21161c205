/*
 * Serializes and deserializes a small family of game message types to and from the protobuf wire
 * format through protobuf-net's reader and writer. The TypeModel base resolves a type to an
 * integer key with GetKeyImpl, which is the type's index in knownTypes. Serialize and Deserialize
 * then switch on that key and call the matching Write or Read overload. Nested messages call each
 * other recursively: requests and replies hold lists of Value, a Value may hold a ValueMap, a
 * ValueMap holds ValuePair entries, and each ValuePair holds one Value and a list of Values.
 * Fields not covered by these overloads are kept as extension data on read and written back on
 * write.
 */
using game;
using System;
using System.Collections.Generic;
using ProtoBuf;
using ProtoBuf.Meta;

/// <summary>
/// A TypeModel with fixed, hand-coded read and write routines and no runtime reflection over the
/// message types; every member except the constructor is static or an override that only
/// dispatches.
/// </summary>
public sealed class GameProtoSerializer : TypeModel
{
    /// <summary>
    /// There is no instance state to prepare, because every routine reads and writes only through
    /// its arguments.
    /// </summary>
    public GameProtoSerializer()
    {

    }
    /// <summary>
    /// The position of each type in this array is its key, so the order must match the case numbers
    /// in Serialize and Deserialize. For example, Value is at index 2 and is handled by case 2 in
    /// both switches.
    /// </summary>
    private static readonly Type[] knownTypes = new Type[] {
		typeof(GameReply),
		typeof(GameRequest),
		typeof(Value),
		typeof(Value.Datatype),
		typeof(ValueMap),
		typeof(ValuePair)
	};
    private static void Write(GameReply obj, ProtoWriter dest)
    {
        // Only the exact type is accepted, because the fields written below cover this type alone;
        // a derived instance throws instead of losing its extra data.
        if (obj.GetType() != typeof(GameReply)) TypeModel.ThrowUnexpectedSubtype(typeof(GameReply), obj.GetType());
        string fieldValue = obj.messageType;
        // A null messageType writes no field 1, so on read the property keeps whatever the
        // GameReply constructor gives it.
        if (fieldValue != null)
        {
            ProtoWriter.WriteFieldHeader(1, WireType.String, dest);
            ProtoWriter.WriteString(fieldValue, dest);
        }

        // Each list element is written as its own field 2 entry, unpacked, so a list of three
        // Values produces three length-delimited field 2 records in order.
        List<Value> fieldValues0 = obj.values;
        if (fieldValues0 != null)
        {
            foreach (Value fieldValue0 in fieldValues0)
            {
                // serialize submessage
                ProtoWriter.WriteFieldHeader(2, WireType.String, dest);
                // StartSubItem and EndSubItem bracket the nested Value so that it is framed as one
                // length-delimited field, and each token must be closed before the next sibling is
                // started.
                SubItemToken token = ProtoWriter.StartSubItem(fieldValue0, dest);
                Write(fieldValue0, dest);
                ProtoWriter.EndSubItem(token, dest);
            }
        }
        // Any unknown fields that Read captured on this object are emitted again here, so they
        // survive a read-then-write round trip.
        ProtoWriter.AppendExtensionData(obj, dest);
    }
    /// <summary>
    /// Passing a non-null obj merges the incoming fields into that instance; passing null makes the
    /// method create one on the first field it meets.
    /// </summary>
    private static GameReply Read(GameReply obj, ProtoReader source)
    {
        int num;
        // ReadFieldHeader returns 0 at the end of the current message or sub-item, which ends the
        // loop; inside a sub-item that boundary is set by the enclosing StartSubItem.
        while ((num = source.ReadFieldHeader()) > 0)
        {

            switch (num)
            {
                case 1:
                    {
                        // The object is created only once it is needed and is registered with
                        // NoteObject, so the reader can track it if references are in use.
                        if (obj == null) ProtoReader.NoteObject(obj = new GameReply(), source);
                        string fieldValue = source.ReadString();
                        // A null result leaves any existing messageType unchanged rather than
                        // clearing it.
                        if (fieldValue != null) obj.messageType = fieldValue;
                        break;
                    }
                case 2:
                    {
                        if (obj == null) ProtoReader.NoteObject(obj = new GameReply(), source);
                        List<Value> fieldValues0 = obj.values;
                        if (fieldValues0 == null) fieldValues0 = new List<Value>();
                        // The field number is saved so the do-while below can consume a run of
                        // consecutive field 2 entries in a single pass before returning to the
                        // outer switch.
                        int readFieldNumber0 = source.FieldNumber;
                        do
                        {
                            // deserialize submessage
                            SubItemToken token0 = ProtoReader.StartSubItem(source); 
                        // A null target makes each element a new Value, so list entries are never
                        // merged into one another.
                        Value fieldValue0 = Read((Value)null, source); 
                        ProtoReader.EndSubItem(token0, source);
                            fieldValues0.Add(fieldValue0);
                        }
                        while (source.TryReadFieldHeader(readFieldNumber0));
                        break;
                    }
                // Unrecognized field numbers are stored as extension data on the object instead of
                // being skipped, so Write can reproduce them.
                default:
                    {
                        if (obj == null) ProtoReader.NoteObject(obj = new GameReply(), source);
                        source.AppendExtensionData(obj);
                        break;
                    }
            }
        }
        // A message with no fields at all still returns a new, empty GameReply rather than null.
        if (obj == null) ProtoReader.NoteObject(obj = new GameReply(), source);
        return obj;
    }
    /// <summary>
    /// Uses the same wire layout as the GameReply writer: messageType as field 1 and each Value as
    /// a repeated, length-delimited field 2.
    /// </summary>
    private static void Write(GameRequest obj, ProtoWriter dest)
    {
        if (obj.GetType() != typeof(GameRequest)) TypeModel.ThrowUnexpectedSubtype(typeof(GameRequest), obj.GetType());
        string fieldValue = obj.messageType;
        if (fieldValue != null)
        {
            ProtoWriter.WriteFieldHeader(1, WireType.String, dest);
            ProtoWriter.WriteString(fieldValue, dest);
        }

        List<Value> fieldValues0 = obj.values;
        if (fieldValues0 != null)
        {
            foreach (Value fieldValue0 in fieldValues0)
            {
                // serialize submessage
                ProtoWriter.WriteFieldHeader(2, WireType.String, dest);
                SubItemToken token = ProtoWriter.StartSubItem(fieldValue0, dest);
                Write(fieldValue0, dest);
                ProtoWriter.EndSubItem(token, dest);
            }
        }
        ProtoWriter.AppendExtensionData(obj, dest);
    }
    /// <summary>
    /// Mirrors the GameReply reader: it creates the object lazily, merges when obj is supplied, and
    /// keeps unknown fields as extension data.
    /// </summary>
    private static GameRequest Read(GameRequest obj, ProtoReader source)
    {
        int num;
        while ((num = source.ReadFieldHeader()) > 0)
        {

            switch (num)
            {
                case 1:
                    {
                        if (obj == null) ProtoReader.NoteObject(obj = new GameRequest(), source);
                        string fieldValue = source.ReadString();
                        if (fieldValue != null) obj.messageType = fieldValue;
                        break;
                    }
                case 2:
                    {
                        if (obj == null) ProtoReader.NoteObject(obj = new GameRequest(), source);
                        List<Value> fieldValues0 = obj.values;
                        if (fieldValues0 == null) fieldValues0 = new List<Value>();
                        int readFieldNumber0 = source.FieldNumber;
                        do
                        {
                            // deserialize submessage
                            SubItemToken token0 = ProtoReader.StartSubItem(source); 
                        Value fieldValue0 = Read((Value)null, source); 
                        ProtoReader.EndSubItem(token0, source);
                            fieldValues0.Add(fieldValue0);
                        }
                        while (source.TryReadFieldHeader(readFieldNumber0));
                        break;
                    }
                default:
                    {
                        if (obj == null) ProtoReader.NoteObject(obj = new GameRequest(), source);
                        source.AppendExtensionData(obj);
                        break;
                    }
            }
        }
        if (obj == null) ProtoReader.NoteObject(obj = new GameRequest(), source);
        return obj;
    }
    /// <summary>
    /// Writes datatype first and then each payload field only when it differs from its default, so
    /// a Value usually carries just the one field its datatype needs.
    /// </summary>
    private static void Write(Value obj, ProtoWriter dest)
    {
        if (obj.GetType() != typeof(Value)) TypeModel.ThrowUnexpectedSubtype(typeof(Value), obj.GetType());
        Value.Datatype fieldValue = obj.datatype;
        // Unlike every other field here, datatype is written on every call, even for the enum
        // member mapped to wire value 0, so a reader always sees field 1.
        ProtoWriter.WriteFieldHeader(1, WireType.Variant, dest);
        // Maps each enum member to a fixed wire number that the readers below reverse; for
        // example, Int32 is sent as 3 and Error as -1. As a negative int32 varint, -1 is
        // sign-extended and takes ten bytes on the wire.
        switch (fieldValue)
        {
            case Value.Datatype.Error:
                ProtoWriter.WriteInt32(-1, dest);
                break;
            case Value.Datatype.Boolean:
                ProtoWriter.WriteInt32(0, dest);
                break;
            case Value.Datatype.Byto:
                ProtoWriter.WriteInt32(1, dest);
                break;
            case Value.Datatype.Int16:
                ProtoWriter.WriteInt32(2, dest);
                break;
            case Value.Datatype.Int32:
                ProtoWriter.WriteInt32(3, dest);
                break;
            case Value.Datatype.Int64:
                ProtoWriter.WriteInt32(4, dest);
                break;
            case Value.Datatype.Single:
                ProtoWriter.WriteInt32(5, dest);
                break;
            case Value.Datatype.Double:
                ProtoWriter.WriteInt32(6, dest);
                break;
            case Value.Datatype.String:
                ProtoWriter.WriteInt32(7, dest);
                break;
            case Value.Datatype.Bytes:
                ProtoWriter.WriteInt32(8, dest);
                break;
            case Value.Datatype.Dictionary:
                ProtoWriter.WriteInt32(9, dest);
                break;
            default:
                // Any enum value outside the eleven listed members throws rather than being
                // written with a number the reader would not accept.
                ProtoWriter.ThrowEnumException(dest, fieldValue);
                break;
        }
        string fieldValue1 = obj.strValue;
        // Both null and empty strings are skipped, so an empty strValue arrives as whatever the
        // Value constructor sets.
        if (fieldValue1 != null && fieldValue1 != "")
        {
            ProtoWriter.WriteFieldHeader(2, WireType.String, dest);
            ProtoWriter.WriteString(fieldValue1, dest);
        }
        int fieldValue2 = obj.int32Value;
        // Zero numeric values are omitted to save space, and the readers leave the property at its
        // constructor value when the field is absent.
        if (fieldValue2 != 0)
        {
            ProtoWriter.WriteFieldHeader(3, WireType.Variant, dest);
            ProtoWriter.WriteInt32(fieldValue2, dest);
        }
        uint fieldValue3 = obj.uint32Value;
        if (fieldValue3 != 0)
        {
            ProtoWriter.WriteFieldHeader(4, WireType.Variant, dest);
            ProtoWriter.WriteUInt32(fieldValue3, dest);
        }
        long fieldValue4 = obj.int64Value;
        if (fieldValue4 != 0)
        {
            ProtoWriter.WriteFieldHeader(5, WireType.Variant, dest);
            ProtoWriter.WriteInt64(fieldValue4, dest);
        }
        ulong fieldValue5 = obj.uint64Value;
        if (fieldValue5 != 0)
        {
            ProtoWriter.WriteFieldHeader(6, WireType.Variant, dest);
            ProtoWriter.WriteUInt64(fieldValue5, dest);
        }
        double fieldValue6 = obj.doubleValue;
        // The check compares by value, so -0.0 equals 0 and is not written, while NaN is not equal
        // to 0 and is written.
        if (fieldValue6 != 0)
        {
            // Doubles use the fixed 8-byte wire type and floats the fixed 4-byte one, matching
            // ReadDouble and ReadSingle on the reading side.
            ProtoWriter.WriteFieldHeader(7, WireType.Fixed64, dest);
            ProtoWriter.WriteDouble(fieldValue6, dest);
        }
        float fieldValue7 = obj.floatValue;
        if (fieldValue7 != 0)
        {
            ProtoWriter.WriteFieldHeader(8, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(fieldValue7, dest);
        }
        bool fieldValue8 = obj.boolValue;
        // Only true is written; false is left out like the other default values.
        if (fieldValue8)
        {
            ProtoWriter.WriteFieldHeader(9, WireType.Variant, dest);
            ProtoWriter.WriteBoolean(fieldValue8, dest);
        }
        byte[] fieldValue9 = obj.bytesValue;
        // Only null is skipped, so an empty byte array is still written as a zero-length field 10.
        if (fieldValue9 != null)
        {
            ProtoWriter.WriteFieldHeader(10, WireType.String, dest);
            ProtoWriter.WriteBytes(fieldValue9, dest);
        }
        ValueMap fieldValue10 = obj.dictionary;
        // The dictionary is nested as one length-delimited field 11 that contains the ValueMap's
        // own fields.
        if (fieldValue10 != null)
        {
            // serialize submessage
            ProtoWriter.WriteFieldHeader(11, WireType.String, dest);
            SubItemToken token = ProtoWriter.StartSubItem(fieldValue10, dest);
            Write(fieldValue10, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        ProtoWriter.AppendExtensionData(obj, dest);
    }
    /// <summary>
    /// Merges into obj when it is supplied; when obj is null, a new Value is created on the first
    /// field.
    /// </summary>
    private static Value Read(Value obj, ProtoReader source)
    {
        // Holds the decoded enum until it is stored; if the wire number is unknown,
        // ThrowEnumException throws before obj.datatype is assigned.
        Value.Datatype value_dataType = default(Value.Datatype);
        int num;
        while ((num = source.ReadFieldHeader()) > 0)
        {

            switch (num)
            {
                case 1:
                    {
                        if (obj == null) ProtoReader.NoteObject(obj = new Value(), source);
                        int fieldValueEnum = source.ReadInt32();
                        // Reverses the writer's mapping: wire 3 becomes Int32 and wire -1 becomes
                        // Error, and any number outside -1 through 9 throws.
                        switch (fieldValueEnum)
                        {
                            case -1:
                                value_dataType = Value.Datatype.Error;
                                break;
                            case 0:
                                value_dataType = Value.Datatype.Boolean;
                                break;
                            case 1:
                                value_dataType = Value.Datatype.Byto;
                                break;
                            case 2:
                                value_dataType = Value.Datatype.Int16;
                                break;
                            case 3:
                                value_dataType = Value.Datatype.Int32;
                                break;
                            case 4:
                                value_dataType = Value.Datatype.Int64;
                                break;
                            case 5:
                                value_dataType = Value.Datatype.Single;
                                break;
                            case 6:
                                value_dataType = Value.Datatype.Double;
                                break;
                            case 7:
                                value_dataType = Value.Datatype.String;
                                break;
                            case 8:
                                value_dataType = Value.Datatype.Bytes;
                                break;
                            case 9:
                                value_dataType = Value.Datatype.Dictionary;
                                break;
                            default:
                                source.ThrowEnumException(typeof(Value.Datatype), fieldValueEnum);
                                break;
                        }
                        obj.datatype = value_dataType;
                        break;
                    }
                case 2:
                    {
                        if (obj == null) ProtoReader.NoteObject(obj = new Value(), source);
                        string fieldValue = source.ReadString();
                        if (fieldValue != null) obj.strValue = fieldValue;
                        break;
                    }
                case 3:
                    {
                        if (obj == null) ProtoReader.NoteObject(obj = new Value(), source);
                        // Scalar fields overwrite on each occurrence, so if field 3 appears twice
                        // the last value wins.
                        obj.int32Value = source.ReadInt32();
                        break;
                    }
                case 4:
                    {
                        if (obj == null) ProtoReader.NoteObject(obj = new Value(), source);
                        obj.uint32Value = source.ReadUInt32();
                        break;
                    }
                case 5:
                    {
                        if (obj == null) ProtoReader.NoteObject(obj = new Value(), source);
                        obj.int64Value = source.ReadInt64();
                        break;
                    }
                case 6:
                    {
                        if (obj == null) ProtoReader.NoteObject(obj = new Value(), source);
                        obj.uint64Value = source.ReadUInt64();
                        break;
                    }
                case 7:
                    {
                        if (obj == null) ProtoReader.NoteObject(obj = new Value(), source);
                        obj.doubleValue = source.ReadDouble();
                        break;
                    }
                case 8:
                    {
                        if (obj == null) ProtoReader.NoteObject(obj = new Value(), source);
                        obj.floatValue = source.ReadSingle();
                        break;
                    }
                case 9:
                    {
                        if (obj == null) ProtoReader.NoteObject(obj = new Value(), source);
                        obj.boolValue = source.ReadBoolean();
                        break;
                    }
                case 10:
                    {
                        if (obj == null) ProtoReader.NoteObject(obj = new Value(), source);
                        // AppendBytes concatenates onto the current bytesValue, so two field 10
                        // entries of 3 and 2 bytes produce a 5-byte array instead of the second
                        // replacing the first.
                        byte[] fieldValueBytes = ProtoReader.AppendBytes(obj.bytesValue, source);
                        if (fieldValueBytes != null) obj.bytesValue = fieldValueBytes;
                        break;
                    }
                case 11:
                    {
                        if (obj == null) ProtoReader.NoteObject(obj = new Value(), source);
                    SubItemToken token0 = ProtoReader.StartSubItem(source); 
                    // The existing dictionary is passed in, so repeated field 11 entries merge
                    // into one ValueMap, following protobuf's rule for merging embedded messages.
                    ValueMap fieldValue = Read(obj.dictionary, source); 
                    ProtoReader.EndSubItem(token0, source);
                        if (fieldValue != null) obj.dictionary = fieldValue;
                        break;
                    }
                default:
                    {
                        if (obj == null) ProtoReader.NoteObject(obj = new Value(), source);
                        source.AppendExtensionData(obj);
                        break;
                    }
            }
        }
        // An empty sub-message still produces a Value rather than null, which keeps list entries
        // in the callers non-null.
        if (obj == null) ProtoReader.NoteObject(obj = new Value(), source);
        return obj;
    }
    /// <summary>
    /// Used when a Datatype is serialized on its own through key 3; it writes the value as field 1
    /// with the same number mapping as the datatype field of Value.
    /// </summary>
    private static void Write(Value.Datatype obj, ProtoWriter dest)
    {
        ProtoWriter.WriteFieldHeader(1, WireType.Variant, dest);
        switch (obj)
        {
            case Value.Datatype.Error:
                ProtoWriter.WriteInt32(-1, dest);
                break;
            case Value.Datatype.Boolean:
                ProtoWriter.WriteInt32(0, dest);
                break;
            case Value.Datatype.Byto:
                ProtoWriter.WriteInt32(1, dest);
                break;
            case Value.Datatype.Int16:
                ProtoWriter.WriteInt32(2, dest);
                break;
            case Value.Datatype.Int32:
                ProtoWriter.WriteInt32(3, dest);
                break;
            case Value.Datatype.Int64:
                ProtoWriter.WriteInt32(4, dest);
                break;
            case Value.Datatype.Single:
                ProtoWriter.WriteInt32(5, dest);
                break;
            case Value.Datatype.Double:
                ProtoWriter.WriteInt32(6, dest);
                break;
            case Value.Datatype.String:
                ProtoWriter.WriteInt32(7, dest);
                break;
            case Value.Datatype.Bytes:
                ProtoWriter.WriteInt32(8, dest);
                break;
            case Value.Datatype.Dictionary:
                ProtoWriter.WriteInt32(9, dest);
                break;
            default:
                ProtoWriter.ThrowEnumException(dest, obj);
                break;
        }
    }

    /// <summary>
    /// The value argument is ignored; the method decodes one int32 at the reader's current
    /// position, so the field header must already have been consumed.
    /// </summary>
    private static Value.Datatype Read(Value.Datatype value, ProtoReader source)
    {
        Value.Datatype result = default(Value.Datatype);
        int rawValue = source.ReadInt32();
        // Accepts only the wire numbers -1 through 9, which are the same eleven that the writers
        // produce.
        switch (rawValue)
        {
            case -1:
                result = Value.Datatype.Error;
                break;
            case 0:
                result = Value.Datatype.Boolean;
                break;
            case 1:
                result = Value.Datatype.Byto;
                break;
            case 2:
                result = Value.Datatype.Int16;
                break;
            case 3:
                result = Value.Datatype.Int32;
                break;
            case 4:
                result = Value.Datatype.Int64;
                break;
            case 5:
                result = Value.Datatype.Single;
                break;
            case 6:
                result = Value.Datatype.Double;
                break;
            case 7:
                result = Value.Datatype.String;
                break;
            case 8:
                result = Value.Datatype.Bytes;
                break;
            case 9:
                result = Value.Datatype.Dictionary;
                break;
            default:
                source.ThrowEnumException(typeof(Value.Datatype), rawValue);
                break;
        }
        return result;
    }
    /// <summary>
    /// Writes each pair as a separate, length-delimited field 1 entry, in list order.
    /// </summary>
    private static void Write(ValueMap obj, ProtoWriter dest)
    {
        if (obj.GetType() != typeof(ValueMap)) TypeModel.ThrowUnexpectedSubtype(typeof(ValueMap), obj.GetType());
        List<ValuePair> fieldValues0 = obj.pairs;
        if (fieldValues0 != null)
        {
            foreach (ValuePair fieldValue0 in fieldValues0)
            {
                // serialize submessage
                ProtoWriter.WriteFieldHeader(1, WireType.String, dest);
                SubItemToken token = ProtoWriter.StartSubItem(fieldValue0, dest);
                Write(fieldValue0, dest);
                ProtoWriter.EndSubItem(token, dest);
            }
        }
        ProtoWriter.AppendExtensionData(obj, dest);
    }
    /// <summary>
    /// Field 1 entries are read as a run of ValuePair sub-messages, each created fresh; other
    /// fields become extension data.
    /// </summary>
    private static ValueMap Read(ValueMap obj, ProtoReader source)
    {
        int num;
        while ((num = source.ReadFieldHeader()) > 0)
        {

            switch (num)
            {
                case 1:
                    {
                        if (obj == null) ProtoReader.NoteObject(obj = new ValueMap(), source);
                        List<ValuePair> fieldValues0 = obj.pairs;
                        if (fieldValues0 == null) fieldValues0 = new List<ValuePair>();
                        // Saving the field number lets TryReadFieldHeader keep consuming
                        // consecutive field 1 entries without going back through the outer switch.
                        int readFieldNumber0 = source.FieldNumber;
                        do
                        {
                            // deserialize submessage
                            SubItemToken token0 = ProtoReader.StartSubItem(source); 
                        ValuePair fieldValue0 = Read((ValuePair)null, source); 
                        ProtoReader.EndSubItem(token0, source);
                            fieldValues0.Add(fieldValue0);
                        }
                        while (source.TryReadFieldHeader(readFieldNumber0));
                        break;
                    }
                default:
                    {
                        if (obj == null) ProtoReader.NoteObject(obj = new ValueMap(), source);
                        source.AppendExtensionData(obj);
                        break;
                    }
            }
        }
        if (obj == null) ProtoReader.NoteObject(obj = new ValueMap(), source);
        return obj;
    }
    /// <summary>
    /// Writes key as field 1, the single value as field 2 and each entry of values as a repeated
    /// field 3, skipping null key, value and list.
    /// </summary>
    private static void Write(ValuePair obj, ProtoWriter dest)
    {
        if (obj.GetType() != typeof(ValuePair)) TypeModel.ThrowUnexpectedSubtype(typeof(ValuePair), obj.GetType());
        string fieldValue = obj.key;
        if (fieldValue != null)
        {
            ProtoWriter.WriteFieldHeader(1, WireType.String, dest);
            ProtoWriter.WriteString(fieldValue, dest);
        }
        Value fieldValue0 = obj.value;
        if (fieldValue0 != null)
        {
            // serialize submessage
            ProtoWriter.WriteFieldHeader(2, WireType.String, dest);
            SubItemToken token = ProtoWriter.StartSubItem(fieldValue0, dest);
            Write(fieldValue0, dest);
            ProtoWriter.EndSubItem(token, dest);
        }

        List<Value> fieldValues1 = obj.values;
        if (fieldValues1 != null)
        {
            foreach (Value fieldValue1 in fieldValues1)
            {
                // serialize submessage
                ProtoWriter.WriteFieldHeader(3, WireType.String, dest);
                SubItemToken token = ProtoWriter.StartSubItem(fieldValue1, dest);
                Write(fieldValue1, dest);
                ProtoWriter.EndSubItem(token, dest);
            }
        }
        ProtoWriter.AppendExtensionData(obj, dest);
    }
    /// <summary>
    /// Field 2 merges into any existing value, while field 3 always builds fresh Values.
    /// </summary>
    private static ValuePair Read(ValuePair obj, ProtoReader source)
    {
        int num;
        while ((num = source.ReadFieldHeader()) > 0)
        {

            switch (num)
            {
                case 1:
                    {
                        if (obj == null) ProtoReader.NoteObject(obj = new ValuePair(), source);
                        string fieldValue = source.ReadString();
                        if (fieldValue != null) obj.key = fieldValue;
                        break;
                    }
                case 2:
                    {
                        if (obj == null) ProtoReader.NoteObject(obj = new ValuePair(), source);
                    SubItemToken token0 = ProtoReader.StartSubItem(source); 
                    // Passing obj.value means a second field 2 entry merges into the Value already
                    // read instead of replacing it.
                    Value fieldValue = Read(obj.value, source); 
                    ProtoReader.EndSubItem(token0, source);
                        if (fieldValue != null) obj.value = fieldValue;
                        break;
                    }
                case 3:
                    {
                        if (obj == null) ProtoReader.NoteObject(obj = new ValuePair(), source);
                        List<Value> fieldValues0 = obj.values;
                        if (fieldValues0 == null) fieldValues0 = new List<Value>();
                        int readFieldNumber0 = source.FieldNumber;
                        do
                        {
                            // deserialize submessage
                            SubItemToken token0 = ProtoReader.StartSubItem(source); 
                        // Each element gets its own new Value because the target passed in is
                        // null.
                        Value fieldValue0 = Read((Value)null, source); 
                        ProtoReader.EndSubItem(token0, source);
                            fieldValues0.Add(fieldValue0);
                        }
                        while (source.TryReadFieldHeader(readFieldNumber0));
                        break;
                    }
                default:
                    {
                        if (obj == null) ProtoReader.NoteObject(obj = new ValuePair(), source);
                        source.AppendExtensionData(obj);
                        break;
                    }
            }
        }
        if (obj == null) ProtoReader.NoteObject(obj = new ValuePair(), source);
        return obj;
    }

    /// <summary>
    /// Array.IndexOf returns -1 for any type not in knownTypes, and -1 matches no case in Serialize
    /// or Deserialize.
    /// </summary>
    protected override int GetKeyImpl(System.Type type)
    {
        return Array.IndexOf(knownTypes, type);
    }

    /// <summary>
    /// Dispatches on the key from GetKeyImpl and casts value to the matching type; a key outside 0
    /// to 5 matches no case and writes nothing.
    /// </summary>
    protected override void Serialize(int key, object value, ProtoWriter writer)
    {
        switch (key)
        {
            case 0:
                Write((GameReply)value, writer);
                break;
            case 1:
                Write((GameRequest)value, writer);
                break;
            case 2:
                Write((Value)value, writer);
                break;
            case 3:
                Write((Value.Datatype)value, writer);
                break;
            case 4:
                Write((ValueMap)value, writer);
                break;
            case 5:
                Write((ValuePair)value, writer);
                break;
        }
    }

    /// <summary>
    /// Returns the object that was read or merged; a key outside 0 to 5 returns null.
    /// </summary>
    protected override object Deserialize(int key, object value, ProtoReader source)
    {
        switch (key)
        {
            case 0:
                return Read((GameReply)value, source);
            case 1:
                return Read((GameRequest)value, source);
            case 2:
                return Read((Value)value, source);
            case 3:
                // A null object cannot be unboxed to the enum, so this case goes through a helper
                // that handles null before casting.
                return ReadDatatype(value, source);
            case 4:
                return Read((ValueMap)value, source);
            case 5:
                return Read((ValuePair)value, source);
            default:
                return null;
        }
    }

    /// <summary>
    /// Unboxes value only when it is present; either way the call reaches Read, which ignores the
    /// incoming enum and decodes a fresh one.
    /// </summary>
    internal static object ReadDatatype(object value, ProtoReader source)
    {
        if (value != null) return Read((Value.Datatype)value, source);
        return Read(default(Value.Datatype), source);
    }
}
