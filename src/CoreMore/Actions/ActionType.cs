/*
 * Enumerations that classify an action, its activation class and the kind of result it returns;
 * each is numbered implicitly from zero.
 */
namespace CoreMore.Actions
{
    public enum ActionType
    {
        Execute,
        Window,
        New,
        Edit,
        Delete
    }

    public enum ActionClass
    {
        Activate,
        Deactivate,
        Normal
    }

    public enum ActionResultType
    {
        Empty,
        FileDownload,
        FileOpenWindow,
        Script,
        Message,
        OpenWindow,
        RedirectUrl,
        TextCopy
    }
}
