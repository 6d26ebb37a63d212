using System;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>One run of the host with its own PlayerPrefs file; no script may throw.</summary>
    public sealed class Session : IDisposable
    {
        public readonly string Prefs;
        public readonly App App;

        public Session(string prefs = null)
        {
            Prefs = prefs ?? Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".prefs");
            App = new App(Prefs);
        }

        public string Do(params string[] commands) => string.Concat(commands.Select(App.Do));

        public string Show(string path) => App.Do("show " + path);

        public Session City(string city = "Helsinki")
        {
            Do("click " + city + "Button", "frames 10");
            return this;
        }

        public static GameObject Obj(string name) => Player.Objects.First(o => o.name == name);

        // Clicks the plan panel's button, then each ground point and the first one again.
        public void Zone(int button, params (int x, int z)[] points)
        {
            Do("click PlanContent/CreateButton0" + button);
            foreach (var (x, z) in points.Append(points[0])) Do($"at {x} {z}", "press 0", "release 0");
            Do("frames 40");
        }

        public void Place(string item, int x, int z) =>
            Do($"click PlanContent/{item}/Button", $"at {x} {z}", "press 0", "release 0", "frames 2");

        // The alphamap layer with full weight at the ground point (x, z) of the 1000 x 1000 terrain.
        public static int Layer(int x, int z)
        {
            float[,,] map = Obj("Terrain").GetComponent<Terrain>().terrainData.GetAlphamaps(0, 0, 64, 64);
            int row = z * 64 / 1000, column = x * 64 / 1000;
            return Enumerable.Range(0, 4).Single(l => map[row, column, l] == 1f);
        }

        public void Dispose()
        {
            File.Delete(Prefs);
            Assert.Equal(0, Player.ExceptionCount);
        }
    }
}
