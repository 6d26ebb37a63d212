using UnityEngine;
using UnityEngine.UIElements;

namespace VirtualGreenPlanner
{
    namespace UI
    {
        /// <summary>
        /// On each enable, finds the "tabbedMenu" element in this UIDocument, wraps it in a fresh
        /// TabbedMenuController and has it register its tab callbacks.
        /// </summary>
        public class TabbedMenu : MonoBehaviour
        {
            private TabbedMenuController controller;
            
            private void OnEnable()
            {
                VisualElement rootVisualElement = GetComponent<UIDocument>().rootVisualElement;
                VisualElement root = rootVisualElement.Q<VisualElement>("tabbedMenu");
                
                controller = new TabbedMenuController(root);
                controller.RegisterTabCallbacks();
            }
        }
    }
}
