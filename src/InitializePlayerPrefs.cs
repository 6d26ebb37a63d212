/*
 * Fills in PlayerPrefs with default tutorial, camera control, quality and volume settings, taking
 * the values from an ApplicationSettings object. Each key is written only when it is absent, so
 * values already stored are left untouched.
 */
using UnityEngine;

namespace VirtualGreenPlanner
{
    public class InitializePlayerPrefs : MonoBehaviour
    {
        public ApplicationSettings applicationSettings;
        /// <summary>
        /// Because this runs in Awake, the defaults are stored before any Start method in the scene
        /// runs.
        /// </summary>
        private void Awake()
        {
            // PlayerPrefs has no bool type, so booleans are stored as ints: true becomes 1 and
            // false becomes 0.
            if(!PlayerPrefs.HasKey("TutorialMode"))
            {
                PlayerPrefs.SetInt("TutorialMode", applicationSettings.TutorialMode ? 1 : 0);
            }
            if(!PlayerPrefs.HasKey("MousePanSpeed"))
            {
                PlayerPrefs.SetFloat("MousePanSpeed", applicationSettings.MousePanSpeed);
            }
            if(!PlayerPrefs.HasKey("KeyboardPanSpeed"))
            {
                PlayerPrefs.SetFloat("KeyboardPanSpeed", applicationSettings.KeyboardPanSpeed);
            }
            if(!PlayerPrefs.HasKey("MouseRotateSpeed"))
            {
                PlayerPrefs.SetFloat("MouseRotateSpeed", applicationSettings.MouseRotateSpeed);
            }
            if(!PlayerPrefs.HasKey("InvertMouseRotate"))
            {
                PlayerPrefs.SetInt("InvertMouseRotate", applicationSettings.InvertMouseRotate ? 1 : 0);
            }
            if(!PlayerPrefs.HasKey("KeyboardRotateSpeed"))
            {
                PlayerPrefs.SetFloat("KeyboardRotateSpeed", applicationSettings.KeyboardRotateSpeed);
            }
            if(!PlayerPrefs.HasKey("MouseZoomSpeed"))
            {
                PlayerPrefs.SetFloat("MouseZoomSpeed", applicationSettings.MouseZoomSpeed);
            }
            if(!PlayerPrefs.HasKey("KeyboardZoomSpeed"))
            {
                PlayerPrefs.SetFloat("KeyboardZoomSpeed", applicationSettings.KeyboardZoomSpeed);
            }
            if(!PlayerPrefs.HasKey("VisualQuality"))
            {
                // The quality default is the engine's current quality level index, not a value
                // from applicationSettings.
                PlayerPrefs.SetInt("VisualQuality", QualitySettings.GetQualityLevel());
            }
            if (!PlayerPrefs.HasKey("SoundVolume"))
            {
                PlayerPrefs.SetFloat("SoundVolume", applicationSettings.SoundVolume);
            }
        }
    }
}
