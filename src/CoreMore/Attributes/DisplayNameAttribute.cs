/*
 * Concrete display-name attribute that is repeatable but not inherited. Both constructors forward
 * their arguments unchanged to AbstractDisplayAttribute, which resolves Name from resources.
 */
using System;

namespace CoreMore.Attributes
{
    [AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = true)]
    public class DisplayNameAttribute : AbstractDisplayAttribute
    {
        public DisplayNameAttribute(Type ResourceType, string Name) : base(ResourceType, Name)
        {
        }

        public DisplayNameAttribute(Type ResourceType, string Name, Type objectAccess, object valueAccess) : base(ResourceType, Name, objectAccess, valueAccess)
        {
        }
    }
}
