// Stand-in for the HTML-to-PDF service, a renderer that is not rebuilt: it accepts the GeneratePdfRequest that
// TemplateOwned.GetBytesAsync posts and answers {"base64file": ...} with the base64 of the received Html's UTF-8 bytes.
using System.Text;
using System.Text.Json;

namespace PdfService
{
    public class Program
    {
        public static void Main(string[] args)
        {
            var app = WebApplication.Create(args);
            app.MapPost("/", (JsonElement request) => new { base64file = Convert.ToBase64String(Encoding.UTF8.GetBytes(request.GetProperty("Html").GetString())) });
            app.Run();
        }
    }
}
