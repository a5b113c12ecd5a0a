// Stand-in for Anti-Cheat Toolkit's obscured types (CodeStage.AntiCheat.ObscuredTypes): plain values, no obfuscation; JSON reads and writes the plain value.
using System;
using Newtonsoft.Json;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable]
    [JsonConverter(typeof(ObscuredJsonConverter))]
    public struct ObscuredInt : IEquatable<ObscuredInt>
    {
        /// <summary>
        /// Holds the plain number. The toolkit's ObscuredInt keeps an encrypted value with its key
        /// instead and, with its cheating detector running, reports a value changed in memory.
        /// Neither happens for any of these four types here.
        /// </summary>
        private int m_value;

        private ObscuredInt(int value)
        {
            m_value = value;
        }

        public static implicit operator ObscuredInt(int value)
        {
            return new ObscuredInt(value);
        }

        public static implicit operator int(ObscuredInt value)
        {
            return value.m_value;
        }

        public static ObscuredInt operator ++(ObscuredInt input)
        {
            return new ObscuredInt(input.m_value + 1);
        }

        public static ObscuredInt operator --(ObscuredInt input)
        {
            return new ObscuredInt(input.m_value - 1);
        }

        public bool Equals(ObscuredInt other)
        {
            return m_value == other.m_value;
        }

        public override bool Equals(object obj)
        {
            return obj is ObscuredInt && Equals((ObscuredInt)obj);
        }

        public override int GetHashCode()
        {
            return m_value.GetHashCode();
        }

        public override string ToString()
        {
            return m_value.ToString();
        }
    }

    [Serializable]
    [JsonConverter(typeof(ObscuredJsonConverter))]
    public struct ObscuredLong : IEquatable<ObscuredLong>
    {
        private long m_value;

        private ObscuredLong(long value)
        {
            m_value = value;
        }

        public static implicit operator ObscuredLong(long value)
        {
            return new ObscuredLong(value);
        }

        public static implicit operator long(ObscuredLong value)
        {
            return value.m_value;
        }

        public static ObscuredLong operator ++(ObscuredLong input)
        {
            return new ObscuredLong(input.m_value + 1);
        }

        public static ObscuredLong operator --(ObscuredLong input)
        {
            return new ObscuredLong(input.m_value - 1);
        }

        public bool Equals(ObscuredLong other)
        {
            return m_value == other.m_value;
        }

        public override bool Equals(object obj)
        {
            return obj is ObscuredLong && Equals((ObscuredLong)obj);
        }

        public override int GetHashCode()
        {
            return m_value.GetHashCode();
        }

        public override string ToString()
        {
            return m_value.ToString();
        }
    }

    [Serializable]
    [JsonConverter(typeof(ObscuredJsonConverter))]
    public struct ObscuredBool : IEquatable<ObscuredBool>
    {
        private bool m_value;

        private ObscuredBool(bool value)
        {
            m_value = value;
        }

        public static implicit operator ObscuredBool(bool value)
        {
            return new ObscuredBool(value);
        }

        public static implicit operator bool(ObscuredBool value)
        {
            return value.m_value;
        }

        public bool Equals(ObscuredBool other)
        {
            return m_value == other.m_value;
        }

        public override bool Equals(object obj)
        {
            return obj is ObscuredBool && Equals((ObscuredBool)obj);
        }

        public override int GetHashCode()
        {
            return m_value.GetHashCode();
        }

        public override string ToString()
        {
            return m_value.ToString();
        }
    }

    [Serializable]
    [JsonConverter(typeof(ObscuredJsonConverter))]
    public sealed class ObscuredString : IEquatable<ObscuredString>
    {
        private readonly string m_value;

        private ObscuredString(string value)
        {
            m_value = value;
        }

        /// <summary>
        /// The toolkit XORs the text with the key here; the stand-in keeps the text as it is
        /// (null stays null).
        /// </summary>
        public static string EncryptDecrypt(string value, string key)
        {
            return value;
        }

        public static implicit operator ObscuredString(string value)
        {
            return value == null ? null : new ObscuredString(value);
        }

        public static implicit operator string(ObscuredString value)
        {
            return (object)value == null ? null : value.m_value;
        }

        public static bool operator ==(ObscuredString a, ObscuredString b)
        {
            if ((object)a == null || (object)b == null)
            {
                return (object)a == (object)b;
            }
            return a.m_value == b.m_value;
        }

        public static bool operator !=(ObscuredString a, ObscuredString b)
        {
            return !(a == b);
        }

        public bool Equals(ObscuredString other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ObscuredString);
        }

        public override int GetHashCode()
        {
            return m_value.GetHashCode();
        }

        public override string ToString()
        {
            return m_value;
        }
    }

    /// <summary>
    /// Writes and reads the obscured types as their plain JSON value.
    /// </summary>
    internal class ObscuredJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            Type type = Nullable.GetUnderlyingType(objectType) ?? objectType;
            return type == typeof(ObscuredInt) || type == typeof(ObscuredLong) || type == typeof(ObscuredBool) || type == typeof(ObscuredString);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
            }
            else if (value is ObscuredInt)
            {
                writer.WriteValue((int)(ObscuredInt)value);
            }
            else if (value is ObscuredLong)
            {
                writer.WriteValue((long)(ObscuredLong)value);
            }
            else if (value is ObscuredBool)
            {
                writer.WriteValue((bool)(ObscuredBool)value);
            }
            else
            {
                writer.WriteValue((string)(ObscuredString)value);
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            Type type = Nullable.GetUnderlyingType(objectType) ?? objectType;
            if (reader.TokenType == JsonToken.Null)
            {
                return type == objectType && type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type == typeof(ObscuredInt))
            {
                return (ObscuredInt)serializer.Deserialize<int>(reader);
            }
            if (type == typeof(ObscuredLong))
            {
                return (ObscuredLong)serializer.Deserialize<long>(reader);
            }
            if (type == typeof(ObscuredBool))
            {
                return (ObscuredBool)serializer.Deserialize<bool>(reader);
            }
            return (ObscuredString)serializer.Deserialize<string>(reader);
        }
    }
}
