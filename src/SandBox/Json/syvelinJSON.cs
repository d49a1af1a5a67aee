/*
 * Wraps System.Text.Json in a small node API used for settings and parameter configuration. Parse
 * yields a JSONNode or null. Indexing and string conversion do not throw on missing keys, so
 * callers can chain lookups and test the result for null.
 */
using System;
using System.Globalization;
using System.Text.Json;

namespace eve
{
    public enum JSONBinaryTag
    {
        Array = 1,
        Class = 2,
        Value = 3,
        IntValue = 4,
        DoubleValue = 5,
        BoolValue = 6,
        FloatValue = 7
    }

    public static class JSON
    {
        /// <summary>
        /// Only JsonException is caught, so malformed text gives null while other failures still
        /// propagate.
        /// </summary>
        public static JSONNode Parse(String aJSON)
        {
            try
            { return new JSONNode(JsonSerializer.Deserialize<JsonElement>(aJSON)); }
            catch (JsonException)
            { return null; }
        }
    }

    public class JSONNode
    {
        private JsonElement m_element;

        public JSONNode(JsonElement oElement)
        { m_element = oElement; }

        public JSONNode this[String aKey]
        {
            get
            {
                // A missing key or a non-object node wraps the default element, whose kind is
                // Undefined and which converts to a null string.
                JsonElement oValue = default(JsonElement);
                if (m_element.ValueKind == JsonValueKind.Object)
                    m_element.TryGetProperty(aKey, out oValue);
                return new JSONNode(oValue);
            }
        }

        public double AsDouble
        {
            get
            {
                double dValue = 0;
                // Numbers are read directly. Anything else goes through its string form in the
                // invariant culture, so "42" gives 42, while true, null or a missing key give 0.
                if (m_element.ValueKind == JsonValueKind.Number)
                    return m_element.GetDouble();
                double.TryParse((String)this, NumberStyles.Float, CultureInfo.InvariantCulture, out dValue);
                return dValue;
            }
        }

        public static implicit operator String(JSONNode oNode)
        {
            if (oNode == null)
                return null;
            // Numbers and booleans come back as their raw JSON text, e.g. 18000 as "18000".
            // Objects, arrays, JSON null and undefined give null.
            switch (oNode.m_element.ValueKind)
            {
                case JsonValueKind.String:
                    return oNode.m_element.GetString();
                case JsonValueKind.Number:
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return oNode.m_element.GetRawText();
            }
            return null;
        }
    }


}
