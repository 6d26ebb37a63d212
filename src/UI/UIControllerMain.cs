/*
 * Runs the main screen's toolbar. On enable it finds the tooltip, the version label and six
 * buttons by name, then wires their clicks and tooltip hovers; on disable it unwires the clicks.
 * About and Help toggle menu objects, Settings only opens its menu, Fullscreen flips the screen
 * mode, and Quit asks for confirmation in a popup before exiting.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.SceneManagement;
using UnityEngine.Localization.Settings;
using System.Runtime.InteropServices;


namespace VirtualGreenPlanner.UI
{
	public class UIControllerMain : UIController
	{
		/// <summary>
		/// Resolved against code linked into the player itself ("__Internal"), as used for
		/// browser-side functions in WebGL builds.
		/// </summary>
		[DllImport("__Internal", EntryPoint = "OpenCurrentTab")]
		private static extern void OpenCurrentTab(string url);
		
		/// <summary>
		/// Filled in OnEnable and cleared in OnDisable, so re-enabling the component does not add
		/// each button twice.
		/// </summary>
		public List<VisualElement> _tooltipList = new List<VisualElement>();

		private VisualElement _rootVisualElement;
		private Label _applicationVersionLabel;
		private Button _aboutButton;
		private Button _helpButton;
		private Button _userAccountButton;
		private Button _settingsButton;
		private Button _fullscreenButton;
		private Button _quitButton;

		public Tooltip _tooltip;
		
		[SerializeField] private GameObject _aboutMenu;
		[SerializeField] private GameObject _helpMenu;
		[SerializeField] private GameObject _settingsMenu;

		/// <summary>
		/// Loads the "Start" scene on top of this one instead of replacing it, so this controller's
		/// UI stays loaded.
		/// </summary>
		private void Start()
		{
			SceneManager.LoadScene("Start", LoadSceneMode.Additive);
		}

		private void OnEnable()
		{
			// Each query returns null if no element has that name, and the property access or
			// subscription after it would then throw.
			_rootVisualElement = GetComponent<UIDocument>().rootVisualElement;
			_tooltip = _rootVisualElement.Q<Tooltip>("tooltip");

			_applicationVersionLabel = _rootVisualElement.Q<Label>("ApplicationVersion");
			_applicationVersionLabel.text = "v. " + Application.version;

			_aboutButton = _rootVisualElement.Q<Button>("AboutButton");
			_tooltipList.Add(_aboutButton);

			_helpButton = _rootVisualElement.Q<Button>("HelpButton");
			_tooltipList.Add(_helpButton);

			_userAccountButton = _rootVisualElement.Q<Button>("UserAccountButton");
			_tooltipList.Add(_userAccountButton);

			_settingsButton = _rootVisualElement.Q<Button>("SettingsButton");
			_tooltipList.Add(_settingsButton);

			_fullscreenButton = _rootVisualElement.Q<Button>("FullscreenButton");
			_tooltipList.Add(_fullscreenButton);

			_quitButton = _rootVisualElement.Q<Button>("QuitButton");
			_tooltipList.Add(_quitButton);

			_aboutButton.clicked += AboutButtonPressed;
			_helpButton.clicked += HelpButtonPressed;
			_userAccountButton.clicked += UserAccountButtonPressed;
			_settingsButton.clicked += SettingsButtonPressed;
			_fullscreenButton.clicked += FullscreenButtonPressed;
			_quitButton.clicked += QuitButtonPressed;

			// Must run after the list is filled; only the six buttons gathered above receive
			// tooltips.
			AddTooltipManipulators(_tooltip, _tooltipList);
		}

		private void OnDisable()
		{
			_aboutButton.clicked -= AboutButtonPressed;
			_helpButton.clicked -= HelpButtonPressed;
			_userAccountButton.clicked -= UserAccountButtonPressed;
			_settingsButton.clicked -= SettingsButtonPressed;
			_fullscreenButton.clicked -= FullscreenButtonPressed;
			_quitButton.clicked -= QuitButtonPressed;
			_tooltipList.Clear();
		}
		private void Update()
		{
			// F1 toggles the help menu exactly as a press of the Help button does.
			if (Input.GetKeyDown(KeyCode.F1))
			{
				HelpButtonPressed();
			}
		}

		private void LocaleSelected(int index)
		{
			// The index selects from the available locales in their listed order; a value outside
			// that range throws.
			LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.Locales[index];
		}

		private void LocaleEnglishButtonPressed()
		{
			Debug.Log("LocaleEnglishButtonPressed");
		}

		private void LocaleEstonianButtonPressed()
		{
			Debug.Log("LocaleEstonianButtonPressed");
		}

		private void LocaleFinnishButtonPressed()
		{
			Debug.Log("LocaleFinnishButtonPressed");
		}

		private void AboutButtonPressed()
		{
			// The toggle reads activeInHierarchy, so an inactive parent makes the menu read as
			// closed and a press sets it active again.
			if (_aboutMenu.activeInHierarchy == false)
			{
				_aboutMenu.SetActive(true);
			}
			else
			{
				_aboutMenu.SetActive(false);
			}
		}

        private void HelpButtonPressed()
		{
			if (_helpMenu.activeInHierarchy == false)
			{
				_helpMenu.SetActive(true);
			}
			else
			{
				_helpMenu.SetActive(false);
			}
		}

		private void UserAccountButtonPressed()
		{
			Debug.Log("UserAccountButtonPressed");
		}

		private void SettingsButtonPressed()
		{
			// Only opens; this button never closes a settings menu that is already open.
			if (_settingsMenu.activeInHierarchy == false) // open default settings menu
			{
				_settingsMenu.SetActive(true);
			}
		}

		private void FullscreenButtonPressed()
		{
			Screen.fullScreen = !Screen.fullScreen;
		}

		private void QuitButtonPressed()
		{
			// A new popup is added on every press; cancel removes that instance, while confirm
			// quits without removing it.
			QuitPopupWindow quitPopup = new QuitPopupWindow();
			_rootVisualElement.Add(quitPopup);

			quitPopup.confirmed += () => { QuitConfirmed(); };
			quitPopup.canceled += () => { _rootVisualElement.Remove(quitPopup); };
		}
		public void openIt(string url)
		{
			OpenCurrentTab(url);
		}

		private void QuitConfirmed()
		{
			Application.Quit();
		}

	}
}
