using UnityEngine.UIElements;

namespace VirtualGreenPlanner.UI
{
    /// <summary>
    /// Switches the tabs (labels with class "vgp-tab") under a root. A tab's content is the element
    /// named like the tab with "Tab" replaced by "Content", found from the nearest ancestor of the
    /// tab that holds one, so panels that reuse names (Tab1, Content1) stay apart.
    /// </summary>
    public class TabbedMenuController
    {
        private const string tabClassName = "vgp-tab";
        private const string currentlySelectedTabClassName = "vgp-currentlySelectedTab";
        private const string unselectedContentClassName = "vgp-unselectedContent";

        private readonly VisualElement root;

        public TabbedMenuController(VisualElement root)
        {
            this.root = root;
        }

        public void RegisterTabCallbacks()
        {
            root.Query<Label>(className: tabClassName).ForEach(tab =>
            {
                tab.RegisterCallback<ClickEvent>(evt => TabOnClick(tab));
            });
        }

        /// <summary>
        /// Several controllers may see the same click. The first one switches the tabs; the others
        /// find the tab already selected and change nothing.
        /// </summary>
        private void TabOnClick(Label clickedTab)
        {
            if (clickedTab.ClassListContains(currentlySelectedTabClassName))
            {
                return;
            }
            foreach (VisualElement tab in clickedTab.parent.Children())
            {
                if (tab != clickedTab && tab.ClassListContains(tabClassName))
                {
                    tab.RemoveFromClassList(currentlySelectedTabClassName);
                    FindContent(tab)?.AddToClassList(unselectedContentClassName);
                }
            }
            clickedTab.AddToClassList(currentlySelectedTabClassName);
            FindContent(clickedTab)?.RemoveFromClassList(unselectedContentClassName);
        }

        private static VisualElement FindContent(VisualElement tab)
        {
            string contentName = tab.name.Replace("Tab", "Content");
            for (VisualElement ancestor = tab.parent; ancestor != null; ancestor = ancestor.parent)
            {
                VisualElement content = ancestor.Q<VisualElement>(contentName);
                if (content != null)
                {
                    return content;
                }
            }
            return null;
        }
    }
}
