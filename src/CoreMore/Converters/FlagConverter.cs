/*
 * JSON converter that writes a value as an array of kebab-case strings. It splits the ToString
 * text on ", ", which is how enum ToString joins combined flag values. Each part is converted with
 * the same hyphen and lowercase rules as CssConverter, and the quoted parts are joined into a raw
 * JSON array.
 */
using Newtonsoft.Json;
using System;
using System.Linq;

namespace CoreMore.Converters
{
    public class FlagConverter : JsonConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return null;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // An empty ToString yields no parts because of RemoveEmptyEntries, so the output is
            // [].
            var allClasses = value.ToString().Split(new string[] { ", " }, StringSplitOptions.RemoveEmptyEntries).Select(s =>
            {
                var cssName = string.Empty;
                var beforeIsLetter = true;
                for (int i = 0; i < s.Length; i++)
                {
                    if (char.IsUpper(s[i]) || (beforeIsLetter && char.IsDigit(s[i])))
                    {
                        if (i != 0)
                            cssName += "-";
                    }

                    cssName += s[i];
                    beforeIsLetter = char.IsLetter(s[i]);
                }

                cssName = cssName.ToLower();

                return $"\"{cssName}\"";
            });

            // Example: "Row, Col6" is written as ["row", "col-6"].
            writer.WriteRawValue("[" + string.Join(", ", allClasses) + "]");
        }

        public override bool CanConvert(Type objectType)
        {
            return true;
        }
    }
}
