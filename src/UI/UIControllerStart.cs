using System.Collections;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.SceneManagement;

namespace VirtualGreenPlanner.UI
{
    public class UIControllerStart : MonoBehaviour
    {
        // Root visual element
        private VisualElement _rootVisualElement;

        // UI elements
        private Button _helsinkiButton, _tallinnButton;

        [SerializeField]
        private GameObject _loadingScreen;

        void Start()
        {
            _rootVisualElement = GetComponent<UIDocument>().rootVisualElement;

            _helsinkiButton = _rootVisualElement.Q<Button>("HelsinkiButton");
            _tallinnButton = _rootVisualElement.Q<Button>("TallinnButton");

            // Each city name must match a scene name in the build.
            _helsinkiButton.clicked += () => StartCoroutine(LoadCity("Helsinki"));
            _tallinnButton.clicked += () => StartCoroutine(LoadCity("Tallinn"));
        }

        /// <summary>
        /// Each yield waits one frame. The first lets the loading screen draw before the blocking
        /// LoadScene, and the others let each scene finish loading.
        /// </summary>
        private IEnumerator LoadCity(string city)
        {
            _loadingScreen.SetActive(true);

            yield return null;
            SceneManager.LoadScene(city, LoadSceneMode.Additive);
            yield return null;
            SceneManager.LoadScene("UI", LoadSceneMode.Additive);
            yield return null;
            // The city scene can only become active once loaded, which LoadScene completes in the
            // following frame. It is made active before Start is unloaded, because unloading
            // destroys this object and stops this coroutine.
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(city));
            // Unloaded only after the city and UI scenes are requested, so one scene stays loaded
            // the whole time.
            SceneManager.UnloadSceneAsync("Start");
        }
    }
}
