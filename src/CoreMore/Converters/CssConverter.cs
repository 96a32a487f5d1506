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
            var openCss = value.ToString();

            var resultOpenCss = string.Empty;
            var beforeIsLetter = true;
            for (int i = 0; i < openCss.Length; i++)
            {
                if (char.IsUpper(openCss[i]) || (beforeIsLetter && char.IsDigit(openCss[i])))
                {
                    if (i == 0)
                        resultOpenCss += "";
                    else
                        resultOpenCss += "-";
                }

                resultOpenCss += openCss[i];
                beforeIsLetter = char.IsLetter(openCss[i]);
            }
            resultOpenCss = resultOpenCss.ToLower();

            writer.WriteRawValue("\"" + resultOpenCss + "\"");
        }

        public override bool CanConvert(Type objectType)
        {
            return true;
        }
    }
}
