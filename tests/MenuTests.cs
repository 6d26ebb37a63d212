/*
 * Tests the city scene's tab menu by driving a fresh Session with text commands and then reading
 * element state through USS class names. Each test opens its own session with using, so every
 * check starts from a newly loaded city and the session is disposed at the end. Commands passed to
 * one Do call run in the order given. The tests read state after "frames" steps wherever the UI
 * changes over several frames.
 */
using System.Linq;
using Host;
using UnityEngine.UIElements;
using Xunit;

namespace Tests
{
    public class MenuTests
    {
        /// <summary>
        /// Finds the element by a slash-separated path from the document root and checks one class.
        /// Panels are tested only through classes: vgp-unselectedContent marks a hidden content,
        /// and vgp-currentlySelectedTab marks the active tab.
        /// </summary>
        private static bool Has(string path, string cls) => App.Find(path).ClassListContains(cls);

        [Fact]
        public void TabsSwitchPanelsAndRememberSubTabs()
        {
            using var s = new Session().City();
            s.Do("click PlanTab", "frames 10");
            Assert.False(Has("PlanContent", "vgp-unselectedContent"));
            Assert.True(Has("BrowseContent", "vgp-unselectedContent"));
            Assert.True(Has("PlanTab", "vgp-currentlySelectedTab"));
            Assert.False(Has("BrowseTab", "vgp-currentlySelectedTab"));
            s.Do("click PlanContent/Tab3", "frames 10");
            Assert.False(Has("PlanContent/Content3", "vgp-unselectedContent"));
            Assert.True(Has("PlanContent/Content1", "vgp-unselectedContent"));
            // The Analyze sub-tab is picked while Plan is still showing, and only then is Analyze
            // opened. Returning to Plan afterwards must bring back its Tab3 rather than its first
            // sub-tab.
            s.Do("click AnalyzeContent/Tab2", "click AnalyzeTab", "frames 10");
            Assert.True(Has("PlanContent", "vgp-unselectedContent"));
            Assert.False(Has("AnalyzeContent/Content2", "vgp-unselectedContent"));
            s.Do("click PlanTab", "frames 10");
            Assert.True(Has("PlanContent/Tab3", "vgp-currentlySelectedTab"));
            Assert.False(Has("PlanContent/Content3", "vgp-unselectedContent"));
            Assert.True(Has("PlanContent/Content1", "vgp-unselectedContent"));
            // The other panels' first contents are untouched by the plan panel's sub-tab.
            Assert.False(Has("BrowseContent/Content1", "vgp-unselectedContent"));
        }

        [Fact]
        public void CollapseTogglesCloseAndOpenPanels()
        {
            using var s = new Session().City();
            s.Do("set PlanContent/CollapseToggle true");
            Assert.True(Has("PlanContent/LeftElement", "closing"));
            // Just after the toggle the left element is only closing. Three frames later it must
            // be closed, together with the body, so closing is a step spread over frames.
            s.Do("frames 3");
            Assert.False(Has("PlanContent/LeftElement", "closing"));
            Assert.True(Has("PlanContent/LeftElement", "closed"));
            Assert.True(Has("PlanContent/BodyElement", "closed"));
            s.Do("set PlanContent/CollapseToggle false", "frames 1");
            Assert.False(Has("PlanContent/LeftElement", "closed"));
            Assert.False(Has("PlanContent/BodyElement", "closed"));
        }

        [Fact]
        public void WheelScrollsLists()
        {
            using var s = new Session().City();
            s.Do("wheel PlanContent/ScrollView01 1");
            Assert.Equal(500, ((ScrollView)App.Find("PlanContent/ScrollView01")).scrollOffset.y);
        }

        [Fact]
        public void CreatePlanAddsOnePlanItemPerClick()
        {
            using var s = new Session().City();
            s.Do("click BrowseContent/CreateButton01", "click BrowseContent/CreateButton01");
            // Counts TemplateContainer elements named PlanItem at any depth under the list, so two
            // clicks must give exactly two items.
            Assert.Equal(2, App.Find("BrowseContent/ScrollView01").Query<TemplateContainer>("PlanItem").ToList().Count);
        }
    }
}
