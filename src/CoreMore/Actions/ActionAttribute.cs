/*
 * Attribute carrying an action's metadata through settable properties. With no AttributeUsage it
 * keeps the defaults: any target, at most one per target, and inherited by subclasses. Paths stays
 * null unless set.
 */
using System;

namespace CoreMore.Actions
{
    public class ActionAttribute : Attribute
    {
        public ActionAttribute()
        {
        }

        public string Title { get; set; }
        public string Code { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public ActionClass Class { get; set; }
        public ActionType Type { get; set; }
        public SelectionType SelectionType { get; set; }
        public string Icon { get; set; }
        public string Group { get; set; }
        public bool FastMode { get; set; }
        public string[] Paths { get; set; }
        public ViewModeType ViewMode { get; set; }
    }
}
