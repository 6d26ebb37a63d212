using UnityEngine.UIElements;

namespace VirtualGreenPlanner.UI
{
    /// <summary>
    /// Shared tooltip of a view. It starts hidden; Show writes the target's tooltip text into its
    /// label and shows it, Close hides it again.
    /// </summary>
    public class Tooltip : VisualElement
    {
        private Label _label = new Label();

        public Tooltip()
        {
            pickingMode = PickingMode.Ignore;
            _label.pickingMode = PickingMode.Ignore;
            Add(_label);
            style.display = DisplayStyle.None;
        }

        public void Show(VisualElement target)
        {
            _label.text = target.tooltip;
            style.display = DisplayStyle.Flex;
        }

        public void Close()
        {
            style.display = DisplayStyle.None;
        }

        [UnityEngine.Scripting.Preserve]
        public new class UxmlFactory : UxmlFactory<Tooltip> {}
    }
}
