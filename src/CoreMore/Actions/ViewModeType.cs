/*
 * Display modes for an action: icon, icon with text, or text.
 */
namespace CoreMore.Actions
{
    public enum ViewModeType
    {
        Icon,
        IconWithText,
        Text
    }
}
