/*
 * Model passed to Razor templates, holding the JSON data and an optional files object.
 */
using Newtonsoft.Json.Linq;

namespace CoreMore.TemplateData
{
    public class DataModel
    {

        public JObject Data { set; get; }

        public JObject Files { set; get; }

    }
}
