/*
 * Message reporting that a named side-panel section was expanded or collapsed; Type is the key
 * that message handlers switch on.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers
{
    public class SidePanelExpandChange : Message
    {
        public const string Type = "SidePanelExpandChange";

        public SidePanelExpandChange(string section, bool isExpanded) : base(Type)
        {
            Section = section;
            IsExpanded = isExpanded;
        }

        public bool IsExpanded { get; }
        public string Section { get; }
    }
}
