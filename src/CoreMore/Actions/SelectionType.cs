/*
 * Selection modes an action can declare: Single, Multi or Independent.
 */
using System;

namespace CoreMore.Actions
{
    public enum SelectionType
    {
        Single,
        Multi,
        Independent
    }
}
