/*
 * JSON converter that writes a value's ToString text as a quoted kebab-case string, and it is
 * bound to the Class enum. It adds a hyphen before each uppercase letter except the first, and
 * before a digit that directly follows a letter, then lowercases the whole string.
 */
using Newtonsoft.Json;
using System;

namespace CoreMore.Converters
{
    public class CssConverter : JsonConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return null;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var className = value.ToString();

            var cssName = string.Empty;
            var beforeIsLetter = true;
            for (int i = 0; i < className.Length; i++)
            {
                // Example: ColSm12 becomes Col-Sm-12, with no hyphen before the 2 because it
                // follows a digit, and then col-sm-12.
                if (char.IsUpper(className[i]) || (beforeIsLetter && char.IsDigit(className[i])))
                {
                    if (i != 0)
                        cssName += "-";
                }

                cssName += className[i];
                beforeIsLetter = char.IsLetter(className[i]);
            }
            cssName = cssName.ToLower();

            // The value is written raw, so no escaping is applied.
            writer.WriteRawValue("\"" + cssName + "\"");
        }

        public override bool CanConvert(Type objectType)
        {
            return true;
        }
    }
}
