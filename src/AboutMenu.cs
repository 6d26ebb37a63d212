using UnityEngine;
using UnityEngine.UIElements;

namespace VirtualGreenPlanner
{
    /// <summary>
    /// Drives an About panel from its UIDocument: OnEnable looks up the scroll view and close
    /// button, fills the scroll view from a template and speeds up wheel scrolling. Closing
    /// deactivates the GameObject, which runs OnDisable and drops the button handler.
    /// </summary>
    public class AboutMenu : MonoBehaviour
    {
        private VisualElement _rootVisualElement;
        private ScrollView _aboutScrollView;
        [SerializeField] private VisualTreeAsset _scrollViewItemAsset;
        private Button _closeButton;
        
        private void OnEnable()
        {
            _rootVisualElement = GetComponent<UIDocument>().rootVisualElement;
            _aboutScrollView = _rootVisualElement.Q<ScrollView>("AboutScrollView");
            _closeButton = _rootVisualElement.Q<Button>("CloseButton");
            
            _closeButton.clicked += CloseButtonPressed;

            // Instantiates the serialized template and appends the copy as the scroll view's
            // content.
            TemplateContainer scrollerItem = _scrollViewItemAsset.Instantiate();
            _aboutScrollView.Add(scrollerItem);
            
            // register a callback that manages the scrolling speed
            _aboutScrollView.RegisterCallback<WheelEvent>((evt) =>
            {
                // Scrolls 500 units per unit of wheel delta and pins the horizontal offset to 0; a
                // delta.y of 1 moves the view 500 down.
                _aboutScrollView.scrollOffset = new Vector2(0f, 
                    _aboutScrollView.scrollOffset.y + 500f * evt.delta.y);
                evt.StopPropagation();
            });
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
