using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace VirtualGreenPlanner
{
    namespace UI
    {
        /// <summary>
        /// Runs the enlarged map's own UIDocument: OnEnable binds the minimize and reset-location
        /// buttons and hands both to the tooltip setup inherited from UIController. Minimizing is
        /// forwarded to the serialized UIControllerUI, while resetting raises the static
        /// resetLocation event for listeners other code has attached. OnDisable undoes the bindings
        /// so a later OnEnable starts from an empty list.
        /// </summary>
        public class LargeMap : UIController
        {
            private VisualElement _rootVisualElement;
            private Button _minimizeMapButton;
            private Button _resetLocationButton;

            /// <summary>
            /// Elements that receive tooltip manipulators; filled in OnEnable and emptied in
            /// OnDisable.
            /// </summary>
            public List<VisualElement> _tooltipList = new List<VisualElement>();

            // this class is child of preview area
            [SerializeField] private UIDocument _uiDocument;
            [SerializeField] private UIControllerUI _uiControllerUI;
            private VisualElement _uiRootVisualElement;

            public delegate void ResetLocation();
            
            /// <summary>
            /// Static, so it is shared by every LargeMap instance and subscribers need no reference
            /// to one.
            /// </summary>
            public static event ResetLocation resetLocation;
            
            public Tooltip _tooltip;

            private void OnEnable()
            {
                _rootVisualElement = GetComponent<UIDocument>().rootVisualElement;
                _uiRootVisualElement = _uiDocument.rootVisualElement;
                _minimizeMapButton = _rootVisualElement.Q<Button>("MinimizeMapButton");
                _minimizeMapButton.clicked += MinimizeMap;
                _resetLocationButton = _rootVisualElement.Q<Button>("ResetLocationButton");
                _resetLocationButton.clicked += ResetLocationMap;
                // Looks up the custom Tooltip element named "uiTooltip" in this panel's tree.
                _tooltip = _rootVisualElement.Q<Tooltip>("uiTooltip");
                _tooltipList.Add(_minimizeMapButton);
                _tooltipList.Add(_resetLocationButton);
                
                AddTooltipManipulators(_tooltip, _tooltipList);
            }

            private void OnDisable()
            {
                // Removes the handlers and list entries added in OnEnable, so they are not doubled on
                // re-enable.
                _minimizeMapButton.clicked -= MinimizeMap;
                _resetLocationButton.clicked -= ResetLocationMap;
                _tooltipList.Clear();
            }

            private void MinimizeMap()
            {
                _uiControllerUI.MinimizeMap();
            }

            private void ResetLocationMap()
            {
                resetLocation.Invoke();
            }
        }
    }
}
