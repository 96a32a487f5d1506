/*
 * Template item that holds its text in memory. Exists tells whether any content was given, and
 * Read returns the text as a new UTF-8 stream.
 */
using RazorLight;
using RazorLight.Razor;
using System.IO;
using System.Text;

namespace CoreMore.TemplateData
{
    public class EntityFrameworkRazorProjectItem : RazorLightProjectItem
    {
        private readonly string _content;

        public EntityFrameworkRazorProjectItem(string key, string content)
        {
            Key = key;
            _content = content;
        }

        public override string Key { get; }

        public override bool Exists => _content != null;

        public override Stream Read()
        {
            // Each call creates a fresh stream. Callers should check Exists first, because null
            // content cannot be encoded.
            return new MemoryStream(Encoding.UTF8.GetBytes(_content));
        }

    }


}
