/*
 * Base attribute that resolves a display name from a resource class each time it is read. The
 * constructors store the resource type and key, and optionally an ObjectAccess type and a
 * ValueAccess value, which this class stores but never reads.
 */
using System;
using System.Reflection;
using System.Threading;

namespace CoreMore.Attributes
{
    public abstract class AbstractDisplayAttribute : Attribute
    {
        private readonly string _name = String.Empty;

        public Type ObjectAccess;
        public object ValueAccess;

        public AbstractDisplayAttribute()
        {
        }

        public AbstractDisplayAttribute(Type ResourceType, string Name)
        {
            this.ResourceType = ResourceType;
            _name = Name;
        }

        public AbstractDisplayAttribute(Type ResourceType, string Name, Type objectAccess, object valueAccess)
        {
            this.ResourceType = ResourceType;
            _name = Name;
            ObjectAccess = objectAccess;
            ValueAccess = valueAccess;
        }

        public string Name
        {
            get
            {
                // Finds the public static ResourceManager property by reflection and looks up the
                // key in the current thread's culture, so the result follows culture changes.
                // ResourceType must be set and must expose that property.
                var resourceManagerProperty = ResourceType.GetProperty("ResourceManager", BindingFlags.Static | BindingFlags.Public);
                return ((System.Resources.ResourceManager)resourceManagerProperty.GetValue(resourceManagerProperty.DeclaringType, null)).GetString(_name, Thread.CurrentThread.CurrentCulture);
            }

        }

        public Type ResourceType;
    }
}
