/*
 * Exercises the loaded Helsinki scene: the sea level, the sun's rotation for the hour, the minimap
 * camera and its render textures, camera speeds, first-person mode, screenshots, terrain painting
 * and the billboard. Most tests start with City(), which clicks the Helsinki button and runs 10
 * frames. Movement expectations are derived as speed times a 0.02 per-frame step times the number
 * of frames held.
 */
using System;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using VirtualGreenPlanner;
using Xunit;

namespace Tests
{
    public class WorldTests
    {
        /// <summary>
        /// Short form of Session.Obj(name).transform, used by every test below.
        /// </summary>
        private static Transform T(string name) => Session.Obj(name).transform;

        [Fact]
        public void SeaLevelSliderMovesTheSea()
        {
            using var s = new Session().City();
            s.Do("set SeaLevelSlider 3");
            // A slider value of 3 leaves the sea at y = 2, checked to four decimals.
            Assert.Equal(2f, T("Sea").position.y, 4);
        }

        [Fact]
        public void TimeSliderTurnsTheSunToThatHour()
        {
            using var s = new Session().City();
            // Captured while the time slider still has its starting hour of 12.
            Quaternion noon = T("Sun").rotation;
            // One frame runs after the change so the sun can rotate before it is read.
            s.Do("set TimeSlider 18", "frames 1");
            DateTime today = DateTime.Today;
            SunPosition.CalculateSunPosition(new DateTime(today.Year, today.Month, today.Day, 18, 0, 0, DateTimeKind.Local),
                60.17, 24.94, out double azimuth, out double altitude);
            Quaternion evening = Quaternion.Euler((float)(altitude * Mathf.Rad2Deg), (float)(azimuth * Mathf.Rad2Deg) + 180, 0);
            Assert.True(evening == T("Sun").rotation);
            // Shows that noon and 18:00 really differ, so the earlier match is not trivial.
            Assert.False(noon == evening);
        }

        [Fact]
        public void MapFollowsAndSwitchesTexturesAndResetReturnsTheCamera()
        {
            using var s = new Session().City();
            Vector3 start = T("Planner").position;
            s.Do("hold D 10", "hold W 10");
            Vector3 aerial = T("AerialCamera").position;
            // The map camera stays 500 units up, directly above the aerial camera's x and z.
            Assert.Equal(new Vector3(aerial.x, 500, aerial.z), T("MapCamera").position);
            Camera map = T("MapCamera").GetComponent<Camera>(), area = T("MapAreaCamera").GetComponent<Camera>();

            s.Do("click EnlargeMapButton");
            Assert.Contains("hidden", s.Show("UI"));
            Assert.True(Session.Obj("LargeMap").activeSelf);
            // Enlarged, the map camera renders into a 1024-wide texture that the area camera
            // shares.
            Assert.Equal(1024, map.targetTexture.width);
            Assert.Same(map.targetTexture, area.targetTexture);
            s.Do("click LargeMap/ResetLocationButton");
            Assert.Equal(start, T("Planner").position);
            s.Do("click MinimizeMapButton");
            Assert.DoesNotContain("hidden", s.Show("UI"));
            Assert.False(Session.Obj("LargeMap").activeSelf);
            // Minimizing shrinks the area camera's texture back to 256.
            Assert.Equal(256, area.targetTexture.width);

            // The H key has the same effect on the texture as the enlarge button.
            s.Do("key H");
            Assert.Equal(1024, area.targetTexture.width);
            // Each of the two reset buttons returns the rig to where it started, including after a
            // fresh move with S.
            s.Do("hold S 10", "click UI/ResetLocationButton");
            Assert.Equal(start, T("Planner").position);
        }

        [Fact]
        public void CameraPansTurnsAndZoomsAtTheSavedSpeeds()
        {
            using var s = new Session().City();
            Transform rig = T("Planner"), camera = T("AerialCamera");
            Vector3 start = rig.position, lens = camera.localPosition;
            s.Do("hold W 10");
            // Holding W for 10 frames at pan speed 50 moves 50 * 0.02 * 10 = 10 units along z.
            Assert.Equal(start.z + 50 * 0.02f * 10, rig.position.z, 3);
            s.Do("hold E 10");
            // E turns at 60 per second, so 10 frames give 12 degrees of yaw.
            Assert.Equal(60 * 0.02f * 10, rig.eulerAngles.y, 2);
            s.Do("hold R 10");
            // R zooms at 50, moving the lens 10 units; one scroll step then adds 100, for 110 in
            // total.
            Assert.Equal(50 * 0.02f * 10, Vector3.Distance(lens, camera.localPosition), 2);
            s.Do("scroll 1");
            Assert.Equal(10 + 100, Vector3.Distance(lens, camera.localPosition), 2);

            // A press and release without moving the mouse, so it is not a drag.
            s.Do("mouse 900 500", "press 0", "release 0");
            Vector3 still = rig.position;
            Assert.Equal(still, rig.position);
            s.Do("press 0", "mouse 1000 500", "release 0");
            // A 100-pixel drag with the left button moves the rig 10 * 20 = 200 units.
            Assert.Equal(10 * 20, Vector3.Distance(still, rig.position), 2);
            s.Do("press 1", "mouse 1100 500", "release 1");
            // A 100-pixel drag with the right button adds 10 * 100 * 0.02 = 20 degrees to the
            // earlier 12, giving 32.
            Assert.Equal(12 + 10 * 100 * 0.02f, rig.eulerAngles.y, 2);
        }

        [Fact]
        public void FirstPersonPlacesThePlayerAndEscapeReturns()
        {
            using var s = new Session().City();
            // Hovering ground point (450, 450) puts the placer marker 5 units above it.
            s.Do("click FirstPersonButton", "frames 1", "at 450 450", "frames 1");
            Assert.True(Session.Obj("PlayerPlacer").activeSelf);
            Assert.Equal(new Vector3(450, 5, 450), T("PlayerPlacer").position);
            // Clicking places the player, turns off the aerial camera and disables
            // CameraController, so the map follows the first-person camera.
            s.Do("press 0", "release 0", "frames 1");
            Assert.True(Session.Obj("FirstPersonPlayer").activeSelf);
            Assert.False(Session.Obj("AerialCamera").activeSelf);
            Assert.False(Session.Obj("Planner").GetComponent<CameraController>().enabled);
            Vector3 eye = T("FirstPersonCamera").position;
            Assert.Equal(new Vector3(eye.x, 500, eye.z), T("MapCamera").position);
            // Escape leaves first person, and the map returns to following the aerial camera.
            s.Do("key Escape");
            Assert.False(Session.Obj("FirstPersonPlayer").activeSelf);
            Assert.True(Session.Obj("AerialCamera").activeSelf);
            Vector3 aerial = T("AerialCamera").position;
            Assert.Equal(new Vector3(aerial.x, 500, aerial.z), T("MapCamera").position);
        }

        [Fact]
        public void PrintWritesOneJpgPerScreenshotCamera()
        {
            // Screenshots go into a Screenshots folder under the current directory, so a fresh
            // temporary folder becomes the working directory. The finally block restores it and
            // removes the folder even if an assertion fails.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()), cwd = Environment.CurrentDirectory;
            Directory.CreateDirectory(dir);
            Environment.CurrentDirectory = dir;
            try
            {
                using var s = new Session().City();
                s.Do("key Print");
                string[] files = Directory.GetFiles(Path.Combine(dir, "Screenshots"), "*.jpg");
                // One file per screenshot camera, each starting with the JPEG start-of-image bytes
                // FF D8.
                Assert.Equal(2, files.Length);
                Assert.All(files, f => Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(f).Take(2)));
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void TerrainIsPaintedAtStartAndAgainWhenStartNowIsSet()
        {
            using var s = new Session();
            s.Do("click HelsinkiButton", "frames 2");
            TerrainData terrain = Session.Obj("Terrain").GetComponent<Terrain>().terrainData;
            // Puts full weight on layer 2 across the whole 64 x 64 alphamap.
            var scribble = new float[64, 64, 4];
            for (int z = 0; z < 64; z++)
                for (int x = 0; x < 64; x++) scribble[z, x, 2] = 1;
            terrain.SetAlphamaps(0, 0, scribble);
            s.Do("frames 5");
            // Layer 0 at the centre after five more frames shows the start-up painting ran over
            // the scribble.
            Assert.Equal(0, Session.Layer(500, 500));
            // Later runs repaint the terrains that zones were drawn on.
            s.Zone(3, (100, 100), (300, 100), (300, 300));
            terrain.SetAlphamaps(0, 0, scribble);
            // Setting startNow starts another painting run; Layer(100, 900) reads alphamap row 57,
            // column 6, outside the triangle.
            Session.Obj("Planner").GetComponent<TerrainAlphaMapProjector>().startNow = true;
            s.Do("frames 3");
            Assert.Equal(0, Session.Layer(100, 900));
        }

        [Fact]
        public void BillboardFacesAwayFromTheCamera()
        {
            using var s = new Session().City();
            s.Do("hold A 20");
            Transform billboard = T("Billboard");
            Vector3 away = (billboard.position - T("AerialCamera").position).normalized;
            // A dot product above 0.9999 means the billboard's forward is within about 0.8 degrees
            // of the direction from the camera to the billboard.
            Assert.True(Vector3.Dot(billboard.forward, away) > 0.9999f);
        }
    }
}
