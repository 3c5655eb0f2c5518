// Stand-in for the old Json.NET 1.x/2.x JavaScript* API, handing parsing to Newtonsoft.Json 13
using System.Collections.Generic;
using System.IO;

namespace Newtonsoft.Json
{
    /// <summary>
    /// A JSON object. Read through this class a missing key gives null; read through
    /// IDictionary it throws, as Dictionary does.
    /// </summary>
    public class JavaScriptObject : Dictionary<string, object>
    {
        public new object this[string key]
        {
            get
            {
                object value;
                TryGetValue(key, out value);
                return value;
            }
            set { base[key] = value; }
        }
    }

    public class JavaScriptArray : List<object>
    {
    }

    public static class JavaScriptConvert
    {
        /// <summary>
        /// Objects become JavaScriptObject, arrays JavaScriptArray; strings stay strings (dates
        /// too), integers come as long, other numbers as double, true/false as bool, null as null.
        /// Text that is not JSON gives null.
        /// </summary>
        public static object DeserializeObject(string value)
        {
            if (value == null)
                return null;
            try
            {
                using (var reader = new JsonTextReader(new StringReader(value)))
                {
                    reader.DateParseHandling = DateParseHandling.None;
                    reader.FloatParseHandling = FloatParseHandling.Double;
                    return reader.Read() ? ReadValue(reader) : null;
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static object ReadValue(JsonTextReader reader)
        {
            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                    var obj = new JavaScriptObject();
                    while (reader.Read() && reader.TokenType == JsonToken.PropertyName)
                    {
                        string name = (string)reader.Value;
                        reader.Read();
                        obj[name] = ReadValue(reader);
                    }
                    return obj;
                case JsonToken.StartArray:
                    var array = new JavaScriptArray();
                    while (reader.Read() && reader.TokenType != JsonToken.EndArray)
                        array.Add(ReadValue(reader));
                    return array;
                default:
                    return reader.Value;
            }
        }
    }
}
