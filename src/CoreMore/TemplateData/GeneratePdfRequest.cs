/*
 * Body sent to the PDF conversion service, holding the rendered HTML and its conversion settings.
 * Every setting is nullable, so any key missing from the settings JSON stays null after
 * deserialization.
 */
namespace CoreMore.TemplateData
{
    public class GeneratePdfRequest
    {

        public string Html { set; get; }

        public PDFConvertingSettings PDFConvertingSettings { set; get; }
    }

    public class PDFConvertingSettings
    {

        public int? ColorMode { set; get; }

        public int? Orientation { get; set; }

        /// <summary>
        /// Paper sizes are strings that include units, such as 210mm.
        /// </summary>
        public string PaperSizeWidth { set; get; }

        public string PaperSizeHeight { set; get; }

        public double? MarginTop { set; get; }

        public double? MarginBottom { set; get; }

        public double? MarginLeft { set; get; }

        public double? MarginRight { set; get; }

        public string DocumentTitle { set; get; }
        public int? DPI { get; set; }

        public bool? PagesCount { get; set; }

        public string WebSettingsDefaultEncoding { get; set; }

        public double? LoadSettingsZoomFactor { get; set; }


  

    }

}
