using UnityEngine;
using UnityEngine.UIElements;

namespace VirtualGreenPlanner
{
    /// <summary>
    /// Shows a help panel whose CloseButton deactivates the GameObject; the handler is attached in
    /// OnEnable and removed in OnDisable, so toggling the object does not stack click
    /// subscriptions.
    /// </summary>
    public class HelpMenu : MonoBehaviour
    {
        private VisualElement _rootVisualElement;
        private Button _closeButton;
        
        private void OnEnable()
        {
            _rootVisualElement = GetComponent<UIDocument>().rootVisualElement;
            _closeButton = _rootVisualElement.Q<Button>("CloseButton");
            _closeButton.clicked += CloseButtonPressed;
        }

        private void OnDisable()
        {
            _closeButton.clicked -= CloseButtonPressed;
        }

        private void CloseButtonPressed()
        {
            gameObject.SetActive(false);
        }
    }
}
