/*
 * Supplies RazorLight with template items. TemplateEntity is the key and content shape. The
 * project resolves only the key "Template", reading Template.cshtml relative to the current
 * working directory. Any other key gives an item with null content, whose Exists is false, and no
 * imports are ever returned.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RazorLight;
using RazorLight.Razor;
using Microsoft.EntityFrameworkCore;

namespace CoreMore.TemplateData
{
    public class TemplateEntity
    {
        [System.ComponentModel.DataAnnotations.Key]
        public string Id { get; set; }

        [System.ComponentModel.DataAnnotations.Required]
        public string Content { set; get; }

    }

    public class EntityFrameworkRazorLightProject : RazorLightProject
    {
   
        public EntityFrameworkRazorLightProject()
        {
        }

        public override async Task<RazorLightProjectItem> GetItemAsync(string templateKey)
        {
            TemplateEntity template = null;

            if (templateKey != null && templateKey == "Template")
                template = new TemplateEntity { Id = "Template", Content = System.IO.File.ReadAllText("Template.cshtml") };

         


            // Content stays null when no template was loaded, which makes the item report that it
            // does not exist.
            return new EntityFrameworkRazorProjectItem(templateKey, template?.Content);
        }

        public override Task<IEnumerable<RazorLightProjectItem>> GetImportsAsync(string templateKey)
        {
            return Task.FromResult(Enumerable.Empty<RazorLightProjectItem>());
        }
    }
}
