using System.Resources;

namespace GlobalizationMore.Properties
{
    /// <summary>
    /// Строковые ресурсы для DisplayName
    /// </summary>
    public class Resources
    {
        public static ResourceManager ResourceManager { get; } = new ResourceManager(typeof(Resources));
    }
}
