using UnityEngine.UIElements;

namespace VirtualGreenPlanner
{
    namespace UI
    {
        /// <summary>
        /// Builds a quit confirmation popup entirely in code: the constructor loads a style sheet
        /// from Resources, nests a window holding a message row and a Yes/No button row, and wires
        /// each button to raise its own event. Code that places the popup subscribes to confirmed
        /// or canceled and decides what happens, since the popup itself neither closes nor quits.
        /// The UxmlFactory also lets it be declared in UXML.
        /// </summary>
        public class QuitPopupWindow : VisualElement
        {
            /// <summary>
            /// Resource path resolved under a Resources folder by Resources.Load, given without
            /// file extension.
            /// </summary>
            private const string styleResource = "StyleSheets/VirtualGreenPlanner_Dark";
            /// <summary>
            /// USS class names; they must match selectors in the loaded style sheet for the layout
            /// to apply.
            /// </summary>
            private const string ussPopup = "vgp-popup-window";
            private const string ussPopupContainer = "vgp-popup-container";
            private const string ussHorContainer = "vgp-horizontal-container";
            private const string ussPopupMsg = "vgp-popup-msg";
            private const string ussPopupButton = "vgp-popup-button";
            private const string ussCancel = "vgp-button-cancel";
            private const string ussConfirm = "vgp-button-confirm";

            public event System.Action confirmed;
            public event System.Action canceled;
            
            public QuitPopupWindow()
            {
                styleSheets.Add(UnityEngine.Resources.Load<StyleSheet>(styleResource));
                // The outer element carries the container class, and the styled window sits inside
                // it as its only hierarchy child.
                AddToClassList(ussPopupContainer);
                
                VisualElement popupWindow = new VisualElement();
                popupWindow.AddToClassList(ussPopup);
                hierarchy.Add(popupWindow);

                VisualElement msgContainer = new VisualElement();
                msgContainer.AddToClassList(ussHorContainer);
                popupWindow.Add(msgContainer);
                
                Label messageToConfirm = new Label
                {
                    text = "Do you want to quit?"
                };
                messageToConfirm.AddToClassList(ussPopupMsg);
                msgContainer.Add(messageToConfirm);
                
                VisualElement buttonContainer = new VisualElement();
                buttonContainer.AddToClassList(ussHorContainer);
                popupWindow.Add(buttonContainer);

                Button confirmButton = new Button
                {
                    text = "Yes"
                };
                confirmButton.AddToClassList(ussPopupButton);
                confirmButton.AddToClassList(ussConfirm);
                buttonContainer.Add(confirmButton);

                Button cancelButton = new Button
                {
                    text = "No"
                };
                cancelButton.AddToClassList(ussPopupButton);
                cancelButton.AddToClassList(ussCancel);
                buttonContainer.Add(cancelButton);

                confirmButton.clicked += OnConfirm;
                cancelButton.clicked += OnCancel;
            }
            
            private void OnConfirm()
            {
                // The null-conditional call makes a click with no subscribers a no-op.
                confirmed?.Invoke();
            }

            private void OnCancel()
            {
                canceled?.Invoke();
            }
            
            /// <summary>
            /// Preserve keeps the factory from being stripped in builds, so UXML can still create
            /// QuitPopupWindow there.
            /// </summary>
            [UnityEngine.Scripting.Preserve]
            public new class UxmlFactory : UxmlFactory<QuitPopupWindow> {}
        }
    }
}
