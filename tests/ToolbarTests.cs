/*
 * Drives the start scene's toolbar and what it opens: the version label, the city buttons and the
 * scene loading behind them, About, Help, the account button, fullscreen, the quit prompt and
 * tooltips. It also reads two source files to check that the UI script's native entry point
 * matches the WebGL plugin function. Each test starts its own Session, which deletes its prefs
 * file and fails if any script threw.
 */
using System;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;
using VirtualGreenPlanner;
using Xunit;

namespace Tests
{
    public class ToolbarTests
    {
        [Fact]
        public void StartShowsToolbarAndCityChoice()
        {
            using var s = new Session();
            Assert.Contains("\"v. 1.0.0\"", s.Show("ApplicationVersion"));
            Assert.Contains("Button HelsinkiButton", s.Show("HelsinkiButton"));
            Assert.Contains("Button TallinnButton", s.Show("TallinnButton"));
        }

        [Theory]
        [InlineData("Helsinki", 60.17, 24.94)]
        [InlineData("Tallinn", 59.44, 24.75)]
        public void ChoosingACityLoadsItWithTheUI(string city, double latitude, double longitude)
        {
            using var s = new Session();
            s.Do("click " + city + "Button");
            // The loading screen is checked right after the click, before any frame has run.
            Assert.True(Session.Obj("LoadingScreen").activeSelf);
            s.Do("frames 10");
            // After 10 frames the UI scene is loaded beside the city, Start is unloaded and the
            // city scene is the active one.
            Assert.True(SceneManager.GetSceneByName("UI").isLoaded);
            Assert.False(SceneManager.GetSceneByName("Start").isLoaded);
            Assert.Equal(city, SceneManager.GetActiveScene().name);
            // Show's output contains "error" when an element can't be shown, so this confirms each
            // piece of the city UI exists.
            foreach (string name in new[] { "BrowseTab", "PlanContent/Tab1", "TreesPlantedNumberLabel", "EnlargeMapButton" })
                Assert.DoesNotContain("error", s.Show(name));
            // The time slider starts at 12, and the sun is turned for that hour.
            DateTime today = DateTime.Today;
            // Uses today's local date at 12:00 to match the slider's starting hour. The expected
            // rotation pitches by the altitude and yaws by the azimuth plus 180 degrees, so the
            // light points from the sun's side of the sky toward it.
            SunPosition.CalculateSunPosition(new DateTime(today.Year, today.Month, today.Day, 12, 0, 0, DateTimeKind.Local),
                latitude, longitude, out double azimuth, out double altitude);
            // Unity's Quaternion == compares with a small tolerance, so tiny float differences
            // still pass.
            Assert.True(Quaternion.Euler((float)(altitude * Mathf.Rad2Deg), (float)(azimuth * Mathf.Rad2Deg) + 180, 0) ==
                Session.Obj("Sun").transform.rotation);
        }

        [Fact]
        public void AboutOpensAndClosesWithOneItemEachTime()
        {
            using var s = new Session();
            // A second open checks that reopening does not add another item; the scroll view must
            // still hold one TemplateContainer.
            for (int i = 0; i < 2; i++)
            {
                s.Do("click AboutButton");
                Assert.True(Session.Obj("AboutMenu").activeSelf);
                Assert.Single(App.Find("AboutScrollView").Query<TemplateContainer>().ToList());
                s.Do("click About/CloseButton");
                Assert.False(Session.Obj("AboutMenu").activeSelf);
            }
        }

        [Fact]
        public void HelpOpensWithButtonAndF1AndSwitchesTabs()
        {
            using var s = new Session();
            s.Do("click HelpButton");
            Assert.True(Session.Obj("HelpMenu").activeSelf);
            s.Do("click Help/Tab2");
            // Switching to tab 2 marks content 1 unselected, clears that class from content 2 and
            // marks tab 2 as current.
            Assert.Contains("vgp-unselectedContent", s.Show("Help/Content1"));
            Assert.DoesNotContain("vgp-unselectedContent", s.Show("Help/Content2"));
            Assert.Contains("vgp-currentlySelectedTab", s.Show("Help/Tab2"));
            s.Do("click Help/CloseButton");
            Assert.False(Session.Obj("HelpMenu").activeSelf);
            // F1 toggles the same menu: the first press opens it and the second closes it.
            s.Do("key F1");
            Assert.True(Session.Obj("HelpMenu").activeSelf);
            s.Do("key F1");
            Assert.False(Session.Obj("HelpMenu").activeSelf);
        }

        [Fact]
        public void AccountLogsAndFullscreenToggles()
        {
            using var s = new Session();
            // Do returns the concatenated output of its commands, which includes the line logged
            // by the button.
            Assert.Contains("UserAccountButtonPressed", s.Do("click UserAccountButton"));
            s.Do("click FullscreenButton");
            Assert.True(Screen.fullScreen);
            s.Do("click FullscreenButton");
            Assert.False(Screen.fullScreen);
        }

        [Fact]
        public void QuitAsksYesOrNo()
        {
            using var s = new Session();
            s.Do("click QuitButton");
            s.Do("click No");
            // After No the prompt is gone, so showing "No" reports an error, and the app has not
            // quit.
            Assert.Contains("error", s.Show("No"));
            Assert.False(s.App.Quit);
            s.Do("click QuitButton", "click Yes");
            Assert.True(s.App.Quit);
        }

        [Theory]
        [InlineData("", "AboutButton", "Toolbar/tooltip")]
        [InlineData("click SettingsButton", "MousePanSpeedSlider", "Settings/tooltip")]
        [InlineData("click HelsinkiButton;frames 10", "PlanTab", "UI/uiTooltip")]
        [InlineData("click HelsinkiButton;frames 10;click EnlargeMapButton", "MinimizeMapButton", "LargeMap/uiTooltip")]
        public void HoveringShowsTheTooltipAndLeavingHidesIt(string before, string control, string tooltip)
        {
            using var s = new Session();
            // Each InlineData row holds setup commands separated by semicolons, which bring the
            // control and its tooltip into view.
            s.Do(before.Split(';'));
            s.Do("hover " + control);
            // The tooltip element's label shows exactly the hovered control's tooltip text.
            Assert.Equal(App.Find(control).tooltip, App.Find(tooltip).Q<Label>().text);
            Assert.DoesNotContain("hidden", s.Show(tooltip));
            s.Do("leave " + control);
            Assert.Contains("hidden", s.Show(tooltip));
        }

        [Fact]
        public void OpenItCallsTheWebGLPlugin()
        {
            string root = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "src"))) root = Path.GetDirectoryName(root);
            string script = File.ReadAllText(Path.Combine(root, "src/UI/UIControllerMain.cs"));
            string plugin = File.ReadAllText(Path.Combine(root, "src/Plugins/WebGL/OpenCurrentTab.jslib"));
            // A text-only check: the script's entry point name must match the function the .jslib
            // defines, and that function opens the decoded URL in the same tab with "_self".
            Assert.Contains("EntryPoint = \"OpenCurrentTab\"", script);
            Assert.Contains("OpenCurrentTab: function (url)", plugin);
            Assert.Contains("window.open(UTF8ToString(url), \"_self\")", plugin);
        }
    }
}
