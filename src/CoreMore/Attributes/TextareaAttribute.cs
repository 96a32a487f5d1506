/*
 * Marker attribute with no members or usage restrictions.
 */
using System;

namespace CoreMore.Attributes
{
    public class TextareaAttribute : Attribute
    {
    }
}
