/*
 * Tests zone drawing, object placement, selection, deletion and the total labels in the city
 * scene. Each test starts a fresh session with City() and drives it with Do commands: "at x z"
 * moves the cursor over the ground, "press n" and "release n" use mouse button n, and "key"
 * presses a key. The Zone and Place helpers cover whole drawings and placements. Results are read
 * from scene objects found by name, their components, Session.Layer samples of the painted layer
 * and the text of labels.
 */
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class PlanTests
    {
        /// <summary>
        /// Corners in order around a 200 by 200 square, so 500,500 is its centre. Points at 450 to
        /// 550 fall inside it, and 200,200, 300,500 or 700,700 fall outside.
        /// </summary>
        private static readonly (int, int)[] Square = { (400, 400), (600, 400), (600, 600), (400, 600) };

        private static string Text(string path) => ((UnityEngine.UIElements.TextElement)App.Find(path)).text;

        /// <summary>
        /// Counts live objects by exact name, so prefab instances are counted under their "(Clone)"
        /// names.
        /// </summary>
        private static int Count(string name) => Player.Objects.Count(o => o.name == name);

        [Theory]
        [InlineData(1, "ResidentialArea", 1)]
        [InlineData(2, "ServicesArea", 2)]
        [InlineData(3, "GreenArea", 3)]
        public void DrawnZoneIsDrapedSelectedAndPaintedWithItsLayer(int button, string zone, int layer)
        {
            using var s = new Session().City();
            s.Zone(button, Square);
            Transform area = Session.Obj(zone).transform.Find("Area");
            Assert.NotNull(area.GetComponent<MeshCollider>());
            // Every vertex of the zone's area mesh, taken to world space, must have y equal to 1
            // to three decimals.
            Assert.All(area.GetComponent<MeshFilter>().sharedMesh.vertices, v => Assert.Equal(1f, area.TransformPoint(v).y, 3));
            Assert.Equal(Color.white, Session.Obj(zone).GetComponent<LineRenderer>().sharedMaterial.GetColor("_BaseColor"));
            // Rows map button 1 to layer 1, button 2 to layer 2 and button 3 to layer 3. The
            // square's centre must carry that layer, and the two points outside it must carry 0.
            Assert.Equal(layer, Session.Layer(500, 500));
            Assert.Equal(0, Session.Layer(300, 500));
            Assert.Equal(0, Session.Layer(700, 700));
        }

        [Fact]
        public void BackspaceRemovesTheLastPointAndAbandonsTheLastOne()
        {
            using var s = new Session().City();
            s.Do("click PlanContent/CreateButton01");
            // Places the first three corners by hand, each with a cursor move and a button-0 press
            // and release, and leaves the zone open.
            foreach (var (x, z) in Square.Take(3)) s.Do($"at {x} {z}", "press 0", "release 0");
            // Delete leaves a zone that is still being drawn.
            s.Do("key Delete");
            // Three points still exist, so Delete did not touch the zone being drawn.
            Assert.Equal(3, Count("PointPrefab(Clone)"));
            s.Do("key Backspace");
            Assert.Equal(2, Count("PointPrefab(Clone)"));
            // The outline follows the points: one Backspace leaves 2 points and 2 line positions.
            Assert.Equal(2, Session.Obj("ResidentialArea").GetComponent<LineRenderer>().positionCount);
            // Two more Backspaces remove both remaining points. With none left the zone object
            // itself is gone and the cursor marker is hidden.
            s.Do("key Backspace", "key Backspace");
            Assert.Equal(0, Count("ResidentialArea"));
            Assert.Equal(0, Count("PointPrefab(Clone)"));
            Assert.False(Session.Obj("CursorMarker").activeSelf);
        }

        [Fact]
        public void EscapeCancelsDrawing()
        {
            using var s = new Session().City();
            s.Do("click PlanContent/CreateButton02");
            foreach (var (x, z) in Square.Take(2)) s.Do($"at {x} {z}", "press 0", "release 0");
            // After Escape, a click inside the square must neither continue nor start a zone, so
            // no ServicesArea object and no points remain.
            s.Do("key Escape", "at 500 500", "press 0", "release 0");
            Assert.Equal(0, Count("ServicesArea"));
            Assert.Equal(0, Count("PointPrefab(Clone)"));
        }

        [Fact]
        public void EscapeOrBackspaceBeforeTheFirstPointLeavesTheLastZone()
        {
            using var s = new Session().City();
            // Escape comes before any point is placed, and the same button is clicked again before
            // the full square is drawn.
            s.Do("click PlanContent/CreateButton01", "at 500 800", "key Escape", "click PlanContent/CreateButton01");
            s.Zone(1, Square);
            // Keeps the finished zone's outline length to show that a later empty cancel leaves it
            // as it was.
            int outline = Session.Obj("ResidentialArea").GetComponent<LineRenderer>().positionCount;
            s.Do("click PlanContent/CreateButton02", "at 500 800", "key Escape", "frames 1");
            Assert.Equal(1, Count("ResidentialArea"));
            Assert.Equal(outline, Session.Obj("ResidentialArea").GetComponent<LineRenderer>().positionCount);
            // Clicking a button twice and pressing Backspace with no points placed must also keep
            // the one existing zone.
            s.Do("click PlanContent/CreateButton02", "click PlanContent/CreateButton02", "at 500 800", "key Backspace", "frames 1");
            Assert.Equal(1, Count("ResidentialArea"));
        }

        [Fact]
        public void PointingPastTheTerrainShowsTheZoomCloserPopup()
        {
            using var s = new Session().City();
            // The test expects this screen position to miss the terrain, and that brings up the
            // popup. Pointing back at the ground must hide it.
            s.Do("click PlanContent/CreateButton01", "mouse 960 1075", "frames 1");
            Assert.True(Session.Obj("ZoomCloserPopup").activeSelf);
            s.Do("at 500 500");
            Assert.False(Session.Obj("ZoomCloserPopup").activeSelf);
        }

        /// <summary>
        /// Each row gives the zone button, the menu item, the placed clone's name and whether
        /// placement is allowed. For example, a zone from button 2 takes a school and a pine but
        /// not apartment building 02.
        /// </summary>
        [Theory]
        [InlineData(1, "PlanResidentialBuilding01", "BuildingPrefab01(Clone)", true)]
        [InlineData(1, "PlanServiceBuilding01", "KindergartenPrefab01(Clone)", false)]
        [InlineData(2, "PlanServiceBuilding03", "SchoolPrefab01(Clone)", true)]
        [InlineData(2, "PlanResidentialBuilding02", "BuildingPrefab02(Clone)", false)]
        [InlineData(3, "PlanTree02", "V_Tilia x europaea(Clone)", true)]
        [InlineData(3, "PlanResidentialBuilding03", "BuildingPrefab03(Clone)", false)]
        [InlineData(2, "PlanTree01", "V_Pinus sylvestris(Clone)", true)]
        public void ZonesTakeOnlyTheirKindsOfObjects(int zone, string item, string placed, bool allowed)
        {
            using var s = new Session().City();
            s.Zone(zone, Square);
            s.Place(item, 450, 450);
            Assert.Equal(allowed ? 1 : 0, Count(placed));
            // An accepted object is parented to the zone's Area transform.
            if (allowed) Assert.Equal("Area", Session.Obj(placed).transform.parent.name);
        }

        [Fact]
        public void PlacingOutsideZonesIsBlockedAndEscapeStops()
        {
            using var s = new Session().City();
            s.Zone(1, Square);
            s.Place("PlanResidentialBuilding01", 200, 200);
            Assert.Equal(0, Count("BuildingPrefab01(Clone)"));
            // When placement is blocked, the cursor marker turns half-transparent red.
            Assert.Equal(new Color(1, 0, 0, 0.5f), Session.Obj("CursorMarker").GetComponent<MeshRenderer>().sharedMaterial.GetColor("_BaseColor"));
            s.Do("key Escape", "at 450 450", "press 0", "release 0");
            Assert.Equal(0, Count("BuildingPrefab01(Clone)"));
            // Nothing was built, so the built-area total stays "0".
            Assert.Equal("0", Text("SquareMetersBuiltNumberLabel"));
        }

        [Fact]
        public void SelectingShowsTotalsAndDeletingTakesThemOff()
        {
            using var s = new Session().City();
            s.Zone(1, Square);
            s.Place("PlanResidentialBuilding01", 450, 450);
            s.Place("PlanResidentialBuilding02", 550, 450);
            s.Place("PlanTree01", 450, 550);
            s.Place("PlanTree02", 550, 550);
            s.Do("key Escape");
            // 7600 is 2400 for building 01, as its selected label shows later, plus 5200 for
            // building 02, which is all that remains after 01 is deleted. The two trees count only
            // in the tree total.
            Assert.Equal("7600", Text("SquareMetersBuiltNumberLabel"));
            Assert.Equal("2", Text("TreesPlantedNumberLabel"));

            // Clicking the zone's centre selects the zone itself, and its labels show the zone's
            // own totals.
            s.Do("at 500 500", "press 0", "release 0");
            Assert.Equal("ResidentialArea", Text("SelectedObjectNameLabel"));
            Assert.Equal("7600", Text("SelectedAreaSqmNumberLabel"));
            Assert.Equal("2", Text("SelectedAreaTreesNumberLabel"));
            // Pressing and releasing button 1 clears the selection, so the labels fall back to
            // "none" and "0".
            s.Do("press 1", "release 1");
            Assert.Equal("none", Text("SelectedObjectNameLabel"));
            Assert.Equal("0", Text("SelectedAreaSqmNumberLabel"));

            // The selected object turns white; the one selected before gets its own material back.
            MeshRenderer tower = Session.Obj("BuildingPrefab02(Clone)").GetComponent<MeshRenderer>();
            // Saves the tower's colour before it is selected, to check that it comes back once
            // another object takes the selection.
            Color grey = tower.sharedMaterial.GetColor("_BaseColor");
            s.Do("at 550 450", "press 0", "release 0");
            Assert.Equal(Color.white, tower.sharedMaterial.GetColor("_BaseColor"));
            s.Do("at 450 450", "press 0", "release 0");
            Assert.Equal(grey, tower.sharedMaterial.GetColor("_BaseColor"));
            Assert.Equal(Color.white, Session.Obj("BuildingPrefab01(Clone)").GetComponent<MeshRenderer>().sharedMaterial.GetColor("_BaseColor"));
            Assert.Equal("Small apartment building, 6 storeys", Text("SelectedObjectNameLabel"));
            Assert.Equal("2400", Text("SelectedObjectSqmNumberLabel"));
            s.Do("key Delete");
            Assert.Equal(0, Count("BuildingPrefab01(Clone)"));
            Assert.Equal("5200", Text("SquareMetersBuiltNumberLabel"));
            // Selecting one tree and deleting it takes the tree total from 2 to 1.
            s.Do("at 450 550", "press 0", "release 0", "key Delete");
            Assert.Equal("1", Text("TreesPlantedNumberLabel"));

            // Selecting and deleting the zone, then waiting 40 frames, removes the zone with
            // everything in it. The totals drop to 0 and the layer at its centre clears.
            s.Do("at 500 500", "press 0", "release 0", "key Delete", "frames 40");
            Assert.Equal(0, Count("ResidentialArea"));
            Assert.Equal("0", Text("SquareMetersBuiltNumberLabel"));
            Assert.Equal("0", Text("TreesPlantedNumberLabel"));
            Assert.Equal(0, Session.Layer(500, 500));
        }

        [Fact]
        public void ReenabledUIHandlesEachClickAndCounterOnce()
        {
            using var s = new Session().City();
            // Turning the UI controller off and on again must not double its handlers, so one
            // placed building still counts 2400 rather than 4800.
            var ui = Session.Obj("UI").GetComponent<VirtualGreenPlanner.UI.UIControllerUI>();
            ui.enabled = false;
            ui.enabled = true;
            s.Zone(1, Square);
            s.Place("PlanResidentialBuilding01", 450, 450);
            Assert.Equal("2400", Text("SquareMetersBuiltNumberLabel"));
            s.Do("key Escape", "click FirstPersonButton", "frames 1", "at 450 450", "frames 1");
            Assert.True(Session.Obj("PlayerPlacer").activeSelf);
        }
    }
}
