/*
 * Repeatable attribute that pairs a default string value with a culture code; both constructors
 * set Culture to "ru" when only the value is given.
 */
using System;

namespace CoreMore.Attributes
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class DefaultPropertyAttribute : Attribute
    {
        public string Value { get; set; }
        public string Culture { get; set; }

        public DefaultPropertyAttribute(string value)
        {
            this.Value = value;
            this.Culture = "ru";
        }
        public DefaultPropertyAttribute(string value, string culture = "ru")
        {
            this.Value = value;
            this.Culture = culture;
        }
    }
}
