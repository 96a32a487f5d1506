namespace CoreMore.TemplateData
{
    public enum OutputType
    {
        PDF,

    }

}
