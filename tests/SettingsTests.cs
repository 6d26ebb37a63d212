/*
 * Checks the settings menu end to end through Session runs of the host. It covers defaults written
 * to PlayerPrefs on the first run, OK saving and applying values, a second run on the same prefs
 * file reading them back, Reset filling controls without saving, and Cancel or Escape restoring
 * the quality level. Expected defaults come from a fresh ApplicationSettings instance rather than
 * literals. PlayerPrefs, QualitySettings and AudioListener are read directly as global state, so
 * these tests depend on the assembly-wide setting that turns off parallel test runs.
 */
using Host;
using UnityEngine;
using VirtualGreenPlanner;
using Xunit;

namespace Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Never saved, so its fields hold the built-in values; these are compared with what the
        /// first run writes and with what Reset puts in the controls.
        /// </summary>
        private static readonly ApplicationSettings Defaults = ScriptableObject.CreateInstance<ApplicationSettings>();

        /// <summary>
        /// The named element is cast to a UI Toolkit Slider, which throws InvalidCastException if
        /// the name matches another element type.
        /// </summary>
        private static float Value(string slider) => ((UnityEngine.UIElements.Slider)App.Find(slider)).value;

        [Fact]
        public void FirstRunWritesDefaultsAndOpeningShowsThem()
        {
            using var s = new Session();
            Assert.Equal(Defaults.MousePanSpeed, PlayerPrefs.GetFloat("MousePanSpeed"));
            Assert.Equal(Defaults.SoundVolume, PlayerPrefs.GetFloat("SoundVolume"));
            Assert.Equal(Defaults.TutorialMode ? 1 : 0, PlayerPrefs.GetInt("TutorialMode"));
            // The quality key stores whatever level QualitySettings is at when the run starts, not
            // an ApplicationSettings field.
            Assert.Equal(QualitySettings.GetQualityLevel(), PlayerPrefs.GetInt("VisualQuality"));
            s.Do("click SettingsButton");
            Assert.Equal(Defaults.KeyboardZoomSpeed, Value("KeyboardZoomSpeedSlider"));
            Assert.Contains("Low,Medium,High", s.Show("VisualQualityDropdown"));
        }

        [Fact]
        public void OkSavesBroadcastsAndANewRunReadsThemBack()
        {
            using (var s = new Session())
            {
                s.City();
                s.Do("click SettingsButton");
                // The camera does not move while the menu is open.
                Vector3 start = Session.Obj("Planner").transform.position;
                s.Do("hold W 10");
                Assert.Equal(start, Session.Obj("Planner").transform.position);
                // Quality is set by option name, and OK both saves and broadcasts the values, as
                // the volume and speed checks below show.
                s.Do("set KeyboardPanSpeedSlider 80", "set SoundVolumeSlider 0.25", "set VisualQualityDropdown Low", "click SettingsOkButton");
                Assert.False(Session.Obj("SettingsMenu").activeSelf);
                Assert.Equal(0.25f, AudioListener.volume);
                s.Do("hold W 10");
                // Expected distance is 80 * 0.02 * 10 = 16 units: the new keyboard pan speed times
                // a 0.02 per-frame step over 10 held frames, to three decimals.
                Assert.Equal(80 * 0.02f * 10, (Session.Obj("Planner").transform.position - start).magnitude, 3);
                // Reuses the first run's prefs file so the new run starts from what OK saved; both
                // sessions delete that file on disposal, and the second delete finds nothing to
                // remove.
                using var again = new Session(s.Prefs);
                Assert.Equal(80f, PlayerPrefs.GetFloat("KeyboardPanSpeed"));
                again.Do("click SettingsButton");
                Assert.Equal(0.25f, Value("SoundVolumeSlider"));
                // The saved quality is shown and applied, and Cancel keeps it.
                Assert.Contains("\"Low of", again.Show("VisualQualityDropdown"));
                // Level 0 is the first dropdown option, Low, so loading the prefs also applies the
                // quality.
                Assert.Equal(0, QualitySettings.GetQualityLevel());
                again.Do("click SettingsCancelButton");
                Assert.Equal(0, QualitySettings.GetQualityLevel());
            }
        }

        [Fact]
        public void ResetPutsDefaultsInTheControlsWithoutSaving()
        {
            using var s = new Session();
            // The first opening saves 70 with OK; the second sets 90 and then presses Reset.
            s.Do("click SettingsButton", "set MousePanSpeedSlider 70", "click SettingsOkButton");
            s.Do("click SettingsButton", "set MousePanSpeedSlider 90", "click SettingsResetButton");
            Assert.Equal(Defaults.MousePanSpeed, Value("MousePanSpeedSlider"));
            // Prefs still hold 70, so neither the 90 nor the reset default was written.
            Assert.Equal(70f, PlayerPrefs.GetFloat("MousePanSpeed"));
        }

        [Theory]
        [InlineData("click SettingsCancelButton")]
        [InlineData("key Escape")]
        public void CancelRestoresTheQualityAndCloses(string cancel)
        {
            using var s = new Session();
            int level = QualitySettings.GetQualityLevel();
            s.Do("click SettingsButton", "set VisualQualityDropdown Low");
            // The dropdown change applies the quality at once, before any OK, which is why Cancel
            // has something to undo.
            Assert.Equal(0, QualitySettings.GetQualityLevel());
            s.Do(cancel);
            Assert.Equal(level, QualitySettings.GetQualityLevel());
            Assert.False(Session.Obj("SettingsMenu").activeSelf);
        }
    }
}
