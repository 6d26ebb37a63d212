// The scenes and prefabs of the project, built in code as Unity would load them from its scene and prefab
// assets, which are not written here. Serialized fields are set by name, as Unity's loader does. The art
// is blank placeholder: boxes and plain colours.
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;
using VirtualGreenPlanner;
using VirtualGreenPlanner.UI;

namespace Host
{
    /// <summary>
    /// Builds each scene's objects in code. Register maps scene names to builders, each builder
    /// creates its objects when its scene loads, and Add fills serialized fields by name through
    /// reflection.
    /// </summary>
    public static class Scenes
    {
        public static void Register()
        {
            // Each name is paired with the builder run when that scene loads. Both cities share
            // City and differ only in the coordinates handed to the sun.
            Player.RegisterScene("Main", MainScene);
            Player.RegisterScene("Start", StartScene);
            Player.RegisterScene("UI", UIScene);
            Player.RegisterScene("Helsinki", () => City(60.17, 24.94));
            Player.RegisterScene("Tallinn", () => City(59.44, 24.75));
        }

        private static void MainScene()
        {
            // One settings asset is shared by InitializePlayerPrefs and the settings menu, so
            // first-run defaults and Reset use the same values.
            var settings = ScriptableObject.CreateInstance<ApplicationSettings>();
            Add<InitializePlayerPrefs>(Obj("InitializePlayerPrefs"), "applicationSettings", settings);
            Obj("EventSystem").AddComponent<EventSystem>();
            // The About, Help and Settings menus start inactive. The toolbar controller receives
            // references to them below.
            GameObject about = Document("AboutMenu", "About", false), help = Document("HelpMenu", "Help", false);
            Add<AboutMenu>(about, "_scrollViewItemAsset", View("AboutItem"));
            help.AddComponent<HelpMenu>();
            help.AddComponent<TabbedMenu>();
            GameObject settingsMenu = Document("SettingsMenu", "Settings", false);
            Add<UIControllerSettingsMenu>(settingsMenu, "applicationSettings", settings);
            // Add's arguments alternate field name and value.
            Add<UIControllerMain>(Document("Toolbar", "Toolbar"), "_aboutMenu", about, "_helpMenu", help, "_settingsMenu", settingsMenu);
        }

        private static void StartScene()
        {
            // The loading screen starts inactive and is handed to the start menu's controller.
            GameObject loading = Document("LoadingScreen", "Loading", false);
            Add<UIControllerStart>(Document("StartMenu", "Start"), "_loadingScreen", loading);
        }

        private static void UIScene()
        {
            GameObject ui = Document("UI", "UI"), largeMap = Document("LargeMap", "LargeMap", false);
            GameObject zoomCloser = Document("ZoomCloserPopup", "ZoomCloserPopup", false);
            UIControllerUI controller = Add<UIControllerUI>(ui, "_largeMap", largeMap, "_zoomCloserPopup", zoomCloser);
            // Fills every private VisualTreeAsset field of the UI controller from a view file
            // whose name comes from the field's name.
            foreach (FieldInfo f in typeof(UIControllerUI).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                // Drops the leading underscore, capitalises the next letter and removes "Asset":
                // "_rowItemAsset" becomes "RowItem".
                string view = f.Name.Substring(1, 1).ToUpper() + f.Name.Substring(2).Replace("Asset", "");
                // Fields whose view file does not exist are left as they are.
                if (f.FieldType == typeof(VisualTreeAsset) && File.Exists(ViewPath(view))) f.SetValue(controller, View(view));
            }
            // The large map gets the main UI's document and controller, so it is added after both
            // exist.
            Add<LargeMap>(largeMap, "_uiDocument", ui.GetComponent<UIDocument>(), "_uiControllerUI", controller);
        }

        private static void City(double latitude, double longitude)
        {
            // The layer names set in App's constructor resolve here to 8 and 10.
            int terrainLayer = LayerMask.NameToLayer("Terrain"), projectionLayer = LayerMask.NameToLayer("Projection");
            GameObject terrain = Obj("Terrain");
            terrain.tag = "Terrain";
            terrain.layer = terrainLayer;
            // The terrain spans x and z from 0 to 1000 at the object's origin and up to 100 high,
            // with a 64 by 64 alphamap of 4 layers.
            terrain.AddComponent<Terrain>().terrainData = new TerrainData
            {
                size = new Vector3(1000, 100, 1000), alphamapWidth = 64, alphamapHeight = 64, alphamapLayers = 4
            };
            terrain.AddComponent<TerrainCollider>();

            // The planner carries the aerial camera, which looks down at the middle of the terrain.
            GameObject planner = Obj("Planner");
            // The planner sits at (500, 0, 500), the middle of the terrain.
            planner.transform.position = new Vector3(500, 0, 500);
            GameObject aerial = Obj("AerialCamera", planner.transform);
            aerial.tag = "MainCamera";
            aerial.transform.localPosition = new Vector3(0, 400, -300);
            // A pitch of 53.13 degrees aims the camera at the planner's origin. tan(53.13°) is
            // 4/3, which is 400 up over 300 back, so the camera looks from 500 units away at (500,
            // 0, 500).
            aerial.transform.localRotation = Quaternion.Euler(53.13f, 0, 0);
            Camera aerialCamera = aerial.AddComponent<Camera>();
            var terrainCamera = Obj("TerrainCamera").AddComponent<Camera>();
            // The terrain camera is kept off and is given to the projector below.
            terrainCamera.enabled = false;

            // The first-person player and the placer start inactive. The first-person camera sits
            // 1.7 units above the player's origin.
            GameObject firstPerson = Obj("FirstPersonPlayer", null, false);
            GameObject firstPersonCamera = Obj("FirstPersonCamera", firstPerson.transform);
            firstPersonCamera.transform.localPosition = new Vector3(0, 1.7f, 0);
            firstPersonCamera.AddComponent<Camera>();
            GameObject placer = Box(Obj("PlayerPlacer", null, false), Vector3.one * 2, Colour(0, 0, 1));

            // A prefab and a separate inactive scene copy of the cursor marker, both red unit
            // boxes; the scene copy's collider is turned off.
            GameObject cursorMarkerPrefab = Box(Player.CreatePrefab("CursorMarker"), Vector3.one, Colour(1, 0, 0));
            GameObject cursorMarker = Box(Obj("CursorMarker", null, false), Vector3.one, Colour(1, 0, 0));
            cursorMarker.AddComponent<MeshCollider>().enabled = false;
            GameObject point = Box(Player.CreatePrefab("PointPrefab"), Vector3.one * 8, Colour(0, 0, 0));
            point.tag = "Point";
            // The collider has the same 8-unit size as the box mesh.
            point.AddComponent<BoxCollider>().size = Vector3.one * 8;
            GameObject area = Player.CreatePrefab("AreaPrefab");
            // Areas get a black outline and a white fill at alpha 0.785.
            area.AddComponent<LineRenderer>().sharedMaterial = Colour(0, 0, 0);
            area.AddComponent<MeshRenderer>().sharedMaterial = Colour(1, 1, 1, 0.785f);
            GameObject path = Player.CreatePrefab("PathPrefab");
            path.AddComponent<LineRenderer>().sharedMaterial = Colour(0, 0, 0);

            Material canopy = Colour(0.1f, 0.5f, 0.1f), trunk = Colour(0.4f, 0.25f, 0.1f);
            // MainController on the planner receives its prefabs, materials and numbers. Add pairs
            // each name with the value after it, and ints such as 2400 pass through unchanged.
            Add<MainController>(planner,
                "_firstPersonPlayer", firstPerson, "_playerPlacer", placer, "_rayCastCamera", aerialCamera,
                "_pointPrefab", point, "_areaPrefab", area, "_pathPrefab", path,
                "_cursorMarker", cursorMarker.transform, "_cursorMarkerPrefab", cursorMarkerPrefab,
                "_cursorMarkerSphereScale", Vector3.one * 5,
                "_residentialBuildingPrefab01", Building("BuildingPrefab01", 20, 18, 20),
                "_residentialBuildingPrefab02", Building("BuildingPrefab02", 20, 40, 20),
                "_residentialBuildingPrefab03", Building("BuildingPrefab03", 40, 18, 20),
                "_serviceBuildingPrefab01", Building("KindergartenPrefab01", 30, 6, 20),
                "_serviceBuildingPrefab02", Building("ParkingBuilding01", 30, 12, 30),
                "_serviceBuildingPrefab03", Building("SchoolPrefab01", 40, 12, 30),
                "_treePrefab01", Tree("V_Pinus sylvestris", canopy, trunk), "_treePrefab02", Tree("V_Tilia x europaea", canopy, trunk),
                "_residentialBuilding01Sqm", 2400, "_residentialBuilding02Sqm", 5200, "_residentialBuilding03Sqm", 4320,
                "_canopyMaterial", canopy, "_trunkMaterial", trunk,
                "_residentialAreaMaterial", Colour(1, 0.8f, 0.2f, 0.785f), "_servicesAreaMaterial", Colour(0.3f, 0.5f, 1, 0.785f),
                "_greenAreaMaterial", Colour(0.2f, 0.8f, 0.2f, 0.785f),
                "_buildingWhiteTransparentMaterial", Colour(1, 1, 1, 0.5f), "_buildingRedTransparentMaterial", Colour(1, 0, 0, 0.5f),
                "_buildingWhiteMaterial", Colour(1, 1, 1), "_blackMarkerMaterial", Colour(0, 0, 0),
                "_whiteMarkerMaterial", Colour(1, 1, 1), "_greenMarkerMaterial", Colour(0, 1, 0),
                "_redMarkerMaterial", Colour(1, 0, 0), "_yellowMarkerMaterial", Colour(1, 1, 0),
                // The red channel chooses the alphamap layer, in bands of 24.
                "_projectAreaMaterialResidential", Colour(24 / 255f, 0, 0),
                "_projectAreaMaterialServices", Colour(48 / 255f, 0, 0),
                "_projectAreaMaterialGreen", Colour(72 / 255f, 0, 0));
            // The rig moves the planner and zooms the aerial camera, which is the planner's child.
            Add<CameraController>(planner, "_cameraTransform", aerial.transform);
            TerrainAlphaMapProjector projector = Add<TerrainAlphaMapProjector>(planner, "_terrainCamera", terrainCamera);
            // Only the Projection layer is rendered: with layer 10 the mask is 1 << 10 = 1024.
            projector.LayersToBeRendered = 1 << projectionLayer;
            // The paintable terrain list is set directly on the private field and holds just this
            // scene's terrain.
            projector.GetType().GetField("_paintableTerrains", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(projector, new System.Collections.Generic.List<GameObject> { terrain });

            GameObject mapCamera = Obj("MapCamera"), mapAreaCamera = Obj("MapAreaCamera", mapCamera.transform);
            // A pitch of 90 makes the map camera look straight down; the area camera, its child,
            // shares that rotation.
            mapCamera.transform.rotation = Quaternion.Euler(90, 0, 0);
            mapCamera.AddComponent<Camera>().orthographic = true;
            mapAreaCamera.AddComponent<Camera>().orthographic = true;
            // Both render textures are square: 256 for the small map and 1024 for the large one,
            // each with a 16-bit depth buffer.
            Add<MapCamera>(mapCamera, "_cameraTransform", aerial.transform, "_aerialCameraTransform", aerial.transform,
                "_firstPersonCameraTransform", firstPersonCamera.transform, "_mapAreaCamera", mapAreaCamera.GetComponent<Camera>(),
                "_mapSmallTexture", new RenderTexture(256, 256, 16), "_mapLargeTexture", new RenderTexture(1024, 1024, 16));

            // BoxMesh centres x and z, so the sea spans -1500 to 1500 on both axes, covering the
            // terrain. After the move down by 1, its top lies at -0.9.
            GameObject sea = Box(Obj("Sea"), new Vector3(3000, 0.1f, 3000), Colour(0.1f, 0.3f, 0.6f));
            sea.transform.position = new Vector3(0, -1, 0);
            sea.AddComponent<SeaLevel>();
            // Latitude and longitude stay double because SunLight's fields are double; Add
            // converts a double only into a float field.
            Add<SunLight>(Obj("Sun"), "_latitude", latitude, "_longitude", longitude);
            GameObject billboard = Box(Obj("Billboard"), new Vector3(10, 5, 0.1f), Colour(1, 1, 1));
            billboard.transform.position = new Vector3(600, 10, 600);
            // This field name has no underscore, and Add looks it up by that exact name.
            Add<FaceToCamera>(billboard, "cameraTransform", aerial.transform);

            var shots = new Camera[2];
            for (int i = 0; i < shots.Length; i++)
            {
                // Two inactive screenshot cameras render into 1920 by 1080 textures, from x 300
                // and 700 at height 200 and z 200.
                shots[i] = Obj("ScreenshotCamera" + (i + 1), null, false).AddComponent<Camera>();
                shots[i].targetTexture = new RenderTexture(1920, 1080, 24);
                shots[i].transform.position = new Vector3(300 + 400 * i, 200, 200);
            }
            Add<Screenshot>(Obj("Screenshot"), "_screenshotCameras", shots);
        }

        private static GameObject Building(string name, float x, float y, float z)
        {
            // The mesh and collider share one size. The mesh stands on its origin, so the
            // collider's centre is raised by half the height: y 40 gives centre 20 and a collider
            // from 0 to 40.
            GameObject building = Box(Player.CreatePrefab(name), new Vector3(x, y, z), Colour(0.9f, 0.9f, 0.9f));
            var collider = building.AddComponent<BoxCollider>();
            collider.size = new Vector3(x, y, z);
            collider.center = new Vector3(0, y / 2, 0);
            // Building colliders start disabled.
            collider.enabled = false;
            return building;
        }

        private static GameObject Tree(string name, Material canopy, Material trunk)
        {
            GameObject tree = Player.CreatePrefab(name);
            // The root's mesh is a 6 by 10 by 6 box covering the whole tree; the canopy and trunk
            // children add the coloured parts.
            tree.AddComponent<MeshFilter>().sharedMesh = BoxMesh(new Vector3(6, 10, 6));
            var collider = tree.AddComponent<CapsuleCollider>();
            collider.radius = 3;
            collider.height = 10;
            // The capsule is 10 high with its centre at 5, so it runs from 0 to 10 like the mesh.
            collider.center = new Vector3(0, 5, 0);
            collider.enabled = false;
            // The canopy spans 4 to 10 up, and the trunk below it spans 0 to 4.
            Box(Obj("canopy", tree.transform), new Vector3(6, 6, 6), canopy).transform.localPosition = new Vector3(0, 4, 0);
            Box(Obj("trunk", tree.transform), new Vector3(1, 4, 1), trunk);
            return tree;
        }

        private static GameObject Obj(string name, Transform parent = null, bool active = true)
        {
            var o = new GameObject(name);
            // worldPositionStays false keeps the child at its parent's origin, so positions set
            // later are relative to the parent.
            if (parent != null) o.transform.SetParent(parent, false);
            // Objects made inactive here stay inactive until a script turns them on.
            o.SetActive(active);
            return o;
        }

        private static GameObject Document(string name, string view, bool active = true)
        {
            GameObject o = Obj(name, null, active);
            o.AddComponent<UIDocument>().visualTreeAsset = View(view);
            return o;
        }

        /// <summary>
        /// Views are read from UI/Views beside the program, one uxml file per name.
        /// </summary>
        private static string ViewPath(string name) => Path.Combine(AppContext.BaseDirectory, "UI", "Views", name + ".uxml");

        private static VisualTreeAsset View(string name) => VisualTreeAsset.Load(ViewPath(name));

        // Adds a component and sets its serialized fields by name.
        private static T Add<T>(GameObject o, params object[] fields) where T : Component
        {
            T component = o.AddComponent<T>();
            // fields alternates name and value, so it holds an even number of items.
            for (int i = 0; i < fields.Length; i += 2)
            {
                FieldInfo f = null;
                // Walks from T up through its base types, so private fields declared in a parent
                // class are found too.
                for (Type t = typeof(T); f == null; t = t.BaseType)
                    f = t.GetField((string)fields[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                // A C# literal with a decimal point is a double. It is narrowed to float only when
                // the target field is float; any other value goes in as given.
                f.SetValue(component, fields[i + 1] is double d && f.FieldType == typeof(float) ? (float)d : fields[i + 1]);
            }
            return component;
        }

        private static Material Colour(float r, float g, float b, float a = 1)
        {
            // URP's Lit shader takes its colour from _BaseColor. Alpha defaults to 1 for opaque
            // colours.
            var material = new Material(Shader.Find("Universal Render Pipeline/Lit"));
            material.SetColor("_BaseColor", new Color(r, g, b, a));
            return material;
        }

        private static GameObject Box(GameObject o, Vector3 size, Material material)
        {
            // Returns the same object so calls can nest, as in Box(Obj(...), ...).
            o.AddComponent<MeshFilter>().sharedMesh = BoxMesh(size);
            o.AddComponent<MeshRenderer>().sharedMaterial = material;
            return o;
        }

        // A box standing on its origin.
        private static Mesh BoxMesh(Vector3 size)
        {
            var mesh = new Mesh();
            var v = new Vector3[8];
            // The bits of i pick the corner: bit 0 for x, bit 1 for y, bit 2 for z. For example, i
            // = 6 (binary 110) gives x = -size.x/2, y = size.y and z = +size.z/2.
            for (int i = 0; i < 8; i++)
                v[i] = new Vector3(((i & 1) - 0.5f) * size.x, ((i >> 1) & 1) * size.y, (((i >> 2) & 1) - 0.5f) * size.z);
            mesh.vertices = v;
            // Twelve triangles, two per face, make 36 indices.
            mesh.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
            // Bounds are recomputed from the new vertices.
            mesh.RecalculateBounds();
            return mesh;
        }
    }
}
