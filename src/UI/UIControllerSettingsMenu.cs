/*
 * Runs a settings panel that pauses the application while shown, fills its controls from
 * PlayerPrefs, and on OK writes them back and broadcasts the new input and sound values. Enabling
 * the GameObject drives the setup: OnEnable raises pauseApplication(true), finds the controls by
 * name, fills the quality dropdown, loads stored values and hooks up the buttons, while OnDisable
 * unpauses and unhooks them. Quality changes take effect at once through the dropdown callback, so
 * the index captured while loading is what Cancel and Escape restore. Reset only refills the
 * controls from applicationSettings. Every exit goes through HideSettingsMenu, which deactivates
 * the object and so runs OnDisable.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace VirtualGreenPlanner.UI
{
    public class UIControllerSettingsMenu : UIController
    {
        // Root visual element
        private VisualElement _rootVisualElement;

        // Visual elements templates
        private VisualTreeAsset _visualQualityItemAsset;

        private bool _isInitialized = false;

        // UI elements
        private Toggle _tutorialModeToggle;
        private Slider _mousePanSpeedSlider, _keyboardPanSpeedSlider, _mouseRotateSpeedSlider, _keyboardRotateSpeedSlider, _mouseZoomSpeedSlider, _keyboardZoomSpeedSlider, _soundVolumeSlider;
        private Toggle _invertMouseRotateToggle;
        private DropdownField _visualQualityDropdown;

        /// <summary>
        /// Quality level index at the moment the menu was opened, used by CancelSettingsMenu to
        /// undo a quality change that the dropdown has already applied.
        /// </summary>
        private int _visualQualityDropdownValue;
        private Button _visualQualityHighButton, _visualQualityMediumButton, _visualQualityLowButton;

        // Buttons
        private Button _settingsOkButton, _settingsResetButton, _settingsCancelButton;

        // Windows
        private VisualElement _settingsWindow;

        // Application settings
        public ApplicationSettings applicationSettings;
        public Tooltip _tooltip;

        /// <summary>
        /// Controls collected during OnEnable and passed to AddTooltipManipulators; OnDisable
        /// empties it so each opening starts from an empty list.
        /// </summary>
        public List<VisualElement> _tooltipList = new List<VisualElement>();

        /// <summary>
        /// Carries seven values to subscribers; the keyboard pan speed is only written to
        /// PlayerPrefs and is not part of this call.
        /// </summary>
        public delegate void ApplySettings(float mousePanSpeedSlider, float mouseRotateSpeedSlider, bool invertMouseRotateToggle, float keyboardRotateSpeedSlider, float mouseZoomSpeedSlider, float keyboardZoomSpeedSlider, float soundVolumeSlider);
        /// <summary>
        /// Static, so subscribers listen to every instance of the menu; it is null when nobody has
        /// subscribed, which is why it is checked before it is raised.
        /// </summary>
        public static event ApplySettings applySettings;

        public delegate void PauseApplication(bool paused);
        public static event PauseApplication pauseApplication;

        void Start()
        {
            _isInitialized = true;
        }

        void Update()
        {
            // Update only runs while the object is active, so Escape cancels the menu only while
            // it is open.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                CancelSettingsMenu();
            }
        }

        void OnEnable()
        {
            
            // Each enable pauses the application and the matching disable unpauses it, keeping the
            // two calls paired.
            if (pauseApplication != null)
            {
                pauseApplication(true);
            }

            // Needs a UIDocument on the same GameObject; every later query searches this root.
            _rootVisualElement = GetComponent<UIDocument>().rootVisualElement;

            _tooltip = _rootVisualElement.Q<Tooltip>("tooltip");

            _tutorialModeToggle = _rootVisualElement.Q<Toggle>("TutorialModeToggle");
            // With the label set to ignore picking, pointer hits on the label text pass through to
            // the element beneath it.
            _tutorialModeToggle.Q<Label>().pickingMode = PickingMode.Ignore;
            _tooltipList.Add(_tutorialModeToggle);

            _mousePanSpeedSlider = _rootVisualElement.Q<Slider>("MousePanSpeedSlider");
            _mousePanSpeedSlider.Q<Label>().pickingMode = PickingMode.Ignore;
            _tooltipList.Add(_mousePanSpeedSlider);

            _keyboardPanSpeedSlider = _rootVisualElement.Q<Slider>("KeyboardPanSpeedSlider");
            _keyboardPanSpeedSlider.Q<Label>().pickingMode = PickingMode.Ignore;
            _tooltipList.Add(_keyboardPanSpeedSlider);

            _mouseRotateSpeedSlider = _rootVisualElement.Q<Slider>("MouseRotateSpeedSlider");
            _mouseRotateSpeedSlider.Q<Label>().pickingMode = PickingMode.Ignore;
            _tooltipList.Add(_mouseRotateSpeedSlider);

            _invertMouseRotateToggle = _rootVisualElement.Q<Toggle>("InvertMouseRotateToggle");
            _invertMouseRotateToggle.Q<Label>().pickingMode = PickingMode.Ignore;
            _tooltipList.Add(_invertMouseRotateToggle);

            _keyboardRotateSpeedSlider = _rootVisualElement.Q<Slider>("KeyboardRotateSpeedSlider");
            _keyboardRotateSpeedSlider.Q<Label>().pickingMode = PickingMode.Ignore;
            _tooltipList.Add(_keyboardRotateSpeedSlider);

            _mouseZoomSpeedSlider = _rootVisualElement.Q<Slider>("MouseZoomSpeedSlider");
            _mouseZoomSpeedSlider.Q<Label>().pickingMode = PickingMode.Ignore;
            _tooltipList.Add(_mouseZoomSpeedSlider);

            _keyboardZoomSpeedSlider = _rootVisualElement.Q<Slider>("KeyboardZoomSpeedSlider");
            _keyboardZoomSpeedSlider.Q<Label>().pickingMode = PickingMode.Ignore;
            _tooltipList.Add(_keyboardZoomSpeedSlider);

            // Visual quality dropdown
            _visualQualityDropdown = _rootVisualElement.Q<DropdownField>("VisualQualityDropdown");
            // Must run before LoadPlayerPrefs, which sets the dropdown index and so needs the
            // choices to exist.
            SetupVisualQualityDropdown();

            _soundVolumeSlider = _rootVisualElement.Q<Slider>("SoundVolumeSlider");
            _soundVolumeSlider.Q<Label>().pickingMode = PickingMode.Ignore;

            LoadPlayerPrefs();

            _settingsOkButton = _rootVisualElement.Q<Button>("SettingsOkButton");
            _tooltipList.Add(_settingsOkButton);
            _settingsResetButton = _rootVisualElement.Q<Button>("SettingsResetButton");
            _tooltipList.Add(_settingsResetButton);
            _settingsCancelButton = _rootVisualElement.Q<Button>("SettingsCancelButton");
            _tooltipList.Add(_settingsCancelButton);


            // These subscriptions are removed in OnDisable, so opening the menu again does not
            // attach a second handler to each button.
            _settingsOkButton.clicked += OkSettingsMenu;
            _settingsResetButton.clicked += ResetSettingsMenu;
            _settingsCancelButton.clicked += CancelSettingsMenu;

            _settingsWindow = _rootVisualElement.Q<VisualElement>("SettingsWindow");

            AddTooltipManipulators(_tooltip, _tooltipList);
        }

        void OnDisable()
        {
            if (pauseApplication != null)
            {
                pauseApplication(false);
            }

            _settingsOkButton.clicked -= OkSettingsMenu;
            _settingsResetButton.clicked -= ResetSettingsMenu;
            _settingsCancelButton.clicked -= CancelSettingsMenu;
            // The next opening builds new controls and lists them again.
            _tooltipList.Clear();
        }

        void SetupVisualQualityDropdown()
        {
            _visualQualityDropdown.choices.Clear();
            // The choices mirror Unity's quality levels in order, so a dropdown index is also a
            // quality level index.
            for (int i = 0; i < QualitySettings.names.Length; i++)
            {
                _visualQualityDropdown.choices.Add(QualitySettings.names[i]);
            }
            _visualQualityDropdown.value = QualitySettings.names[QualitySettings.GetQualityLevel()];
            _visualQualityDropdownValue = _visualQualityDropdown.index;

            // Applies the selected level as soon as the user picks it; for example, going from
            // index 1 to 2 switches to level 2 before OK or Cancel is pressed.
            _visualQualityDropdown.RegisterValueChangedCallback((evt) => {
                QualitySettings.SetQualityLevel(_visualQualityDropdown.index);
            });
        }

        void LoadPlayerPrefs()
        {
            // A missing int key reads as 0, so on first run both toggles start off and each
            // missing float key gives a slider value of 0.
            _tutorialModeToggle.value = (PlayerPrefs.GetInt("TutorialMode") != 0);
            _mousePanSpeedSlider.value = PlayerPrefs.GetFloat("MousePanSpeed");
            _keyboardPanSpeedSlider.value = PlayerPrefs.GetFloat("KeyboardPanSpeed");
            _mouseRotateSpeedSlider.value = PlayerPrefs.GetFloat("MouseRotateSpeed");
            _invertMouseRotateToggle.value = (PlayerPrefs.GetInt("InvertMouseRotate") != 0);
            _keyboardRotateSpeedSlider.value = PlayerPrefs.GetFloat("KeyboardRotateSpeed");
            _mouseZoomSpeedSlider.value = PlayerPrefs.GetFloat("MouseZoomSpeed");
            _keyboardZoomSpeedSlider.value = PlayerPrefs.GetFloat("KeyboardZoomSpeed");
            // Setting the index applies the saved level, which Cancel then restores.
            _visualQualityDropdown.index = PlayerPrefs.GetInt("VisualQuality", _visualQualityDropdown.index);
            _visualQualityDropdownValue = _visualQualityDropdown.index;
            _soundVolumeSlider.value = PlayerPrefs.GetFloat("SoundVolume");
        }

        void OkSettingsMenu()
        {
            // Booleans are stored as 1 or 0, matching the != 0 test in LoadPlayerPrefs.
            PlayerPrefs.SetInt("TutorialMode", _tutorialModeToggle.value ? 1 : 0);
            PlayerPrefs.SetFloat("MousePanSpeed", _mousePanSpeedSlider.value);
            PlayerPrefs.SetFloat("KeyboardPanSpeed", _keyboardPanSpeedSlider.value);
            PlayerPrefs.SetFloat("MouseRotateSpeed", _mouseRotateSpeedSlider.value);
            PlayerPrefs.SetInt("InvertMouseRotate", _invertMouseRotateToggle.value ? 1 : 0);
            PlayerPrefs.SetFloat("KeyboardRotateSpeed", _keyboardRotateSpeedSlider.value);
            PlayerPrefs.SetFloat("MouseZoomSpeed", _mouseZoomSpeedSlider.value);
            PlayerPrefs.SetFloat("KeyboardZoomSpeed", _keyboardZoomSpeedSlider.value);
            // Reads the live level rather than the dropdown, which is the same value because the
            // dropdown callback has already applied it.
            PlayerPrefs.SetInt("VisualQuality", QualitySettings.GetQualityLevel());
            PlayerPrefs.SetFloat("SoundVolume", _soundVolumeSlider.value);
            // Writes the preferences to storage now rather than relying on them being saved later.
            PlayerPrefs.Save();

            if (applySettings != null) applySettings(_mousePanSpeedSlider.value, _mouseRotateSpeedSlider.value, _invertMouseRotateToggle.value, _keyboardRotateSpeedSlider.value, _mouseZoomSpeedSlider.value, _keyboardZoomSpeedSlider.value, _soundVolumeSlider.value);

            HideSettingsMenu();
        }

        void ResetSettingsMenu()
        {
            // Only the controls change here; nothing is saved until OK, and the quality dropdown
            // keeps its current value.
            _tutorialModeToggle.value = applicationSettings.TutorialMode;
            _mousePanSpeedSlider.value = applicationSettings.MousePanSpeed;
            _keyboardPanSpeedSlider.value = applicationSettings.KeyboardPanSpeed;
            _mouseRotateSpeedSlider.value = applicationSettings.MouseRotateSpeed;
            _invertMouseRotateToggle.value = applicationSettings.InvertMouseRotate;
            _keyboardRotateSpeedSlider.value = applicationSettings.KeyboardRotateSpeed;
            _mouseZoomSpeedSlider.value = applicationSettings.MouseZoomSpeed;
            _keyboardZoomSpeedSlider.value = applicationSettings.KeyboardZoomSpeed;
            _soundVolumeSlider.value = applicationSettings.SoundVolume;
        }

        /// <summary>
        /// Only quality needs undoing, since the other controls are reloaded from PlayerPrefs when
        /// the menu next opens.
        /// </summary>
        void CancelSettingsMenu()
        {
            // Setting the index fires the dropdown callback, which restores the level; for
            // example, opened at 1 and changed to 2, it returns to level 1.
            _visualQualityDropdown.index = _visualQualityDropdownValue;

            HideSettingsMenu();
        }

        void HideSettingsMenu()
        {
            Debug.Log("Close settings menu");
            // Deactivating the object triggers OnDisable, which unpauses the application and
            // unhooks the buttons.
            gameObject.SetActive(false);
        }
    }
}
