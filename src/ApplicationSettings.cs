using UnityEngine;

namespace VirtualGreenPlanner
{
    /// <summary>
    /// Default settings. InitializePlayerPrefs writes them on the first run and the settings menu's
    /// Reset puts them back in its controls.
    /// </summary>
    public class ApplicationSettings : ScriptableObject
    {
        public bool TutorialMode = true;
        public float MousePanSpeed = 20f;
        public float KeyboardPanSpeed = 50f;
        public float MouseRotateSpeed = 100f;
        public bool InvertMouseRotate = false;
        public float KeyboardRotateSpeed = 60f;
        public float MouseZoomSpeed = 100f;
        public float KeyboardZoomSpeed = 50f;
        public float SoundVolume = 0.5f;
    }
}
