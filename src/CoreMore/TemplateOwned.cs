/*
 * Owned entity that stores a Razor template together with its output kind, type, files JSON, PDF
 * settings JSON and custom usings. GetText puts the effective usings in front of the template,
 * places the data and parsed files in a DataModel, and renders it with RazorLight. GetBytesAsync
 * renders that text and posts it with the effective PDF settings to the client's BaseAddress. It
 * then decodes the base64file field of the JSON reply. Empty stored settings or usings fall back
 * to the defaults.
 */
using CoreMore.TemplateData;
using System.Threading.Tasks;
using System.Net.Http;
using RazorLight;
using System;
using Newtonsoft.Json;
using System.IO;
using Newtonsoft.Json.Linq;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text;
using System.Net.Http.Headers;
using System.Net;

namespace CoreMore
{
    [Owned]
    public class TemplateOwned
    {
        public string Template { get; set; }

        public OutputType Output { get; set; }

        public TemplateData.Type Type { get; set; }

        [Column(TypeName = "jsonb")]
        public string Files { get; set; }


        /// <summary>
        /// Not stored in the database. Json.NET accepts the single-quoted JSON, and quoted numbers
        /// such as '300' convert into the nullable numeric settings.
        /// </summary>
        [NotMapped]
        public string DefaultPDFConvertingSettings { get; set; } = @"{
                                                            'DPI': '300',
                                                            'ColorMode': 0,
                                                            'MarginTop': 20,
                                                            'MarginLeft': 20,
                                                            'PagesCount': true,
                                                            'MarginRight': 20,
                                                            'Orientation': 1,
                                                            'MarginBottom': 20,
                                                            'DocumentTitle': '',
                                                            'PaperSizeWidth': '210mm',
                                                            'PaperSizeHeight': '298mm',
                                                            'LoadSettingsZoomFactor': '1.34',
                                                            'WebSettingsDefaultEncoding': 'utf-8'
                                                             }";


        [Column(TypeName = "jsonb")]
        public string PDFConvertingSettings { get; set; }

        /// <summary>
        /// Reads the stored settings, or the defaults when they are null or empty. Writing replaces
        /// the stored column, so assigning an empty string makes later reads return the defaults
        /// again.
        /// </summary>
        [NotMapped]
        public string _PdfConvertSettings
        {
            get
            {
                if (string.IsNullOrEmpty(PDFConvertingSettings))
                    return DefaultPDFConvertingSettings;

                return PDFConvertingSettings;
            }
            set
            {

                this.PDFConvertingSettings = value;

            }
        }

        [NotMapped]
        public string DefaultUsings { get; set; } = @"@using RazorLight;
@using System;
@using Newtonsoft.Json.Linq;
@using Newtonsoft.Json;
@using System.Linq;
@using Newtonsoft.Json;
@using CoreMore;
@using CoreMore.TemplateData
@using System.Collections.Generic;
@model CoreMore.TemplateData.DataModel;
";

        [Column(TypeName = "jsonb")]
        public string UserUsings { get; set; }

        [NotMapped]
        public string Usings
        {
            get
            {
                if (string.IsNullOrEmpty(UserUsings))
                    return DefaultUsings;

                return UserUsings;
            }
            set
            {

                this.UserUsings = value;
            }
        }


        public string GetText(JObject data)
        {
            // A new project and engine are built on each call, so the memory cache lasts only for
            // this render.
            var project = new EntityFrameworkRazorLightProject();

            var engine = new RazorLightEngineBuilder().UseProject(project).UseMemoryCachingProvider().Build();

            // The usings text is joined directly to the template; the default text ends with a
            // newline to keep directives on their own lines.
            var template = Usings + Template;

            var model = new DataModel { Data = data };

            if (!string.IsNullOrEmpty(Files))
            {
                // Files must hold a JSON object at its root; a root array makes JObject.FromObject
                // throw.
                model.Files = JObject.FromObject(JsonConvert.DeserializeObject(this.Files));
            }

            // Result blocks the caller until rendering completes.
            var text = engine.CompileRenderStringAsync("template", template, model).Result;

            return text;
        }


        public async Task<byte[]> GetBytesAsync(HttpClient client, JObject data)
        {


            var str = GetText(data);

            // Settings come from the stored JSON or the defaults.
            var settings = JsonConvert.DeserializeObject<PDFConvertingSettings>(_PdfConvertSettings);

            var requestJson = JsonConvert.SerializeObject(new GeneratePdfRequest { Html = str, PDFConvertingSettings = settings });

            var content = new StringContent(requestJson, Encoding.UTF8, "application/json");
            // Result blocks until the POST completes, and the response body is then read as text.
            var message = await client.PostAsync(client.BaseAddress, content).Result.Content.ReadAsStringAsync();

            var answer = JsonConvert.DeserializeObject<JToken>(message);

            // The reply must be a JSON object with a base64file string; its decoded bytes are the
            // result.
            var bytes = Convert.FromBase64String(answer["base64file"].ToString());

            return bytes;

        }

        public HttpResponseMessage ReturnBytes(byte[] bytes)
        {
            // Wraps the bytes in a 200 response with the application/octet-stream type.
            var result = new HttpResponseMessage(HttpStatusCode.OK);

            result.Content = new ByteArrayContent(bytes);

            result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            return result;
        }

        /// <summary>
        /// Copies a stream into a byte array in 16 KB chunks until Read returns 0. For example, a
        /// 40 KB stream is read as 16, 16 and 8 KB. The input stream is not disposed.
        /// </summary>
        public static byte[] ReadFully(Stream input)
        {
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }

    }
}
