/*
 * Turns mouse and keyboard input into a city plan on terrain, and shows what is selected. Each
 * frame, Update raycasts from the planning camera and branches on mode flags. In first-person mode
 * it places a walking player. In object mode it puts buildings and trees on finished zones. In
 * drawing mode it collects clicked points for a zone polygon or a path. With no mode set, it
 * selects zones and objects. Closing a zone polygon runs BuildMesh, which builds a CGAL polygon
 * mesh, lifts its vertices onto the terrain by downward raycasts and re-runs the terrain texture
 * projection. Static UI events subscribed in Start start each mode, and static events report sqm
 * totals, tree counts and selection back to the UI.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CGALDotNet;
using CGALDotNetGeometry.Numerics;
using CGALDotNet.Polygons;
using CGALDotNet.Meshing;
using UnityEngine.Rendering;
using VirtualGreenPlanner.UI;
using UnityEngine.SceneManagement;

namespace VirtualGreenPlanner
{
    /// <summary>
    /// Handle plan input and visualization in AP mode
    /// </summary>
    public class MainController : MonoBehaviour
    {
        // for first-person mode
        [SerializeField] private GameObject _firstPersonPlayer;
        /// <summary>
        /// Flipped only by ToggleFirstPersonMode; Update reads it every frame to switch between the
        /// orbit camera and the walking player.
        /// </summary>
        [SerializeField] private bool _firstPersonMode;
        /// <summary>
        /// Becomes true when a left click drops the player. It is reset whenever first-person mode
        /// is off, so each new entry asks for a spot again.
        /// </summary>
        [SerializeField] private bool _playerPlaced;
        [SerializeField] private GameObject _playerPlacer;
        /// <summary>
        /// Makes sure the placer preview is activated only once; it starts following the mouse on
        /// the following frame.
        /// </summary>
        [SerializeField] private bool _playerPlacerActive;
        private CameraController _cameraControllerScript;
        /// <summary>
        /// Source of every mouse ray in Update. It is deactivated while the first-person player is
        /// active.
        /// </summary>
        [SerializeField] private Camera _rayCastCamera;

        // for area creation
        [SerializeField] private bool _createArea;
        /// <summary>
        /// 0 means the clicked points form a zone polygon and 1 means they form a path.
        /// InstantiateObject, InstantiatePointMarkers and UpdateLineRenderer branch on it.
        /// </summary>
        private int _createType;

        // for object creation
        [SerializeField] private bool _createObject;
        /// <summary>
        /// 0 is a residential building, 1 a service building and 2 a tree. Update also uses it to
        /// decide which zone names accept the placement.
        /// </summary>
        private int _createObjectType;
        /// <summary>
        /// Chooses prefab 01, 02 or 03 within the type chosen by _createObjectType.
        /// </summary>
        private int _createObjectSubType;

        /// <summary>
        /// Instantiated at each clicked vertex and parented to the current zone or path, so the
        /// markers go away when that object is destroyed.
        /// </summary>
        [SerializeField] private GameObject _pointPrefab;
        private GameObject _pointMarker;
        private GameObject[] _previousPointMarkers;

        [SerializeField] private GameObject _vertexMarker;

        /// <summary>
        /// Set by CancelCreateArea. It stops the drawing raycast in Update, and the next
        /// StartCreateArea call only clears it and the flags instead of starting a draft.
        /// </summary>
        private bool _areaCreationCancelled;
        private bool _areaHighlighted;

        /// <summary>
        /// The zone whose alpha HighlightArea raised. ReturnOldAreaColor resets it using the color
        /// saved next to it.
        /// </summary>
        private GameObject _previousHighlightedArea;
        private Color _previousHighlightedAreaColor;
        private Color _newHighlightedAreaColor;

        /// <summary>
        /// Markers of the current draft in click order. Index 0 is the marker the user clicks to
        /// close the polygon.
        /// </summary>
        private List<GameObject> _pointMarkers = new List<GameObject>();

        /// <summary>
        /// Renderer of the current draft's outline, either a zone or a path. _lineRendererPoints
        /// holds the same points in world space.
        /// </summary>
        private LineRenderer _lineRenderer;
        private List<Vector3> _lineRendererPoints = new List<Vector3>();

        [SerializeField] private GameObject _areaPrefab;

        /// <summary>
        /// Root of the zone being drawn, or of the most recently finished one until the next first
        /// click replaces it.
        /// </summary>
        private GameObject _area;
        /// <summary>
        /// Mesh child named "Area" that BuildMesh generates under _area. Its collider is what
        /// object placement hits.
        /// </summary>
        private GameObject _areaCGAL;

        /// <summary>
        /// Zone vertices in the ground plane, with world x stored as x and world z stored as y. It
        /// stays in step with _lineRendererPoints and _pointMarkers.
        /// </summary>
        private List<Point2d> _polygonPoints = new List<Point2d>();
        private Mesh _areaMesh;

        [SerializeField] private GameObject _pathPrefab;
        private GameObject _path;

        private GameObject _object;

        private List<Vector3> _pathPoints = new List<Vector3>();

        /// <summary>
        /// When true, drawing clicks add no point and the cursor marker turns red.
        /// </summary>
        public static bool areaPlacementBlocked;
        /// <summary>
        /// Set every object-mode frame: false while the ray hits an Area-tagged collider, true
        /// otherwise.
        /// </summary>
        public static bool buildingPlacementBlocked;

        private Material _lineMaterial;
        private Polygon2<EEK> _polygon;

        private ConformingTriangulation2<EEK> _triangulation;
        [SerializeField] [Range(1, 300)] private float _angle = 20f;

        [SerializeField] [Range(0.2f, 200f)] private float _threshold = 1.5f;

        private double _angleBounds = 0.125;
        private double _lengthBounds = 2;

        private bool _adjustAngleBounds;

        private MeshFilter _meshFilter;
        private MeshCollider _areaMeshCollider;

        /// <summary>
        /// Used by ProjectToTerrain, so its downward rays hit only terrain and not zones or
        /// buildings.
        /// </summary>
        private LayerMask _terrainLayermask;
        private LayerMask _areaLayermask;
        private LayerMask _projectionLayermask;

        /// <summary>
        /// Target of the Delete key. It is set by SelectArea and cleared by DeselectArea.
        /// </summary>
        private GameObject _selectedArea;
        /// <summary>
        /// The zone whose outline and markers are currently white. DeselectArea paints it black
        /// again, and it is not cleared afterwards.
        /// </summary>
        private GameObject _previousSelectedArea;
        /// <summary>
        /// The Area collider object hit during placement. FinalizeBuilding parents each new object
        /// under it.
        /// </summary>
        private GameObject _parentArea;

        /// <summary>
        /// Target of the Delete key when no zone is selected.
        /// </summary>
        private GameObject _selectedObject;
        /// <summary>
        /// Kept after DeselectObject so that ReturnOriginalMaterials can still restore this
        /// object's look.
        /// </summary>
        private GameObject _previousSelectedObject;

        private Material _previousSelectedObjectMaterial;

        [SerializeField] private Material _canopyMaterial;
        [SerializeField] private Material _trunkMaterial;
        [SerializeField] private Material _residentialAreaMaterial;
        [SerializeField] private Material _servicesAreaMaterial;
        [SerializeField] private Material _greenAreaMaterial;
        [SerializeField] private Material _buildingWhiteTransparentMaterial;
        [SerializeField] private Material _buildingRedTransparentMaterial;
        [SerializeField] private Material _buildingWhiteMaterial;
        [SerializeField] private Material _blackMarkerMaterial;
        [SerializeField] private Material _whiteMarkerMaterial;
        [SerializeField] private Material _greenMarkerMaterial;
        [SerializeField] private Material _redMarkerMaterial;
        [SerializeField] private Material _yellowMarkerMaterial;

        /// <summary>
        /// The sqm events carry deltas: placing a residential building adds its sqm, and deleting
        /// it or its zone sends the negative amount.
        /// </summary>
        public delegate void SqmCounterDelegate(int sqm);

        public static event SqmCounterDelegate sqmCounterDelegate;

        /// <summary>
        /// Carries a tree-count delta: +1 per placed tree and minus the number removed.
        /// </summary>
        public delegate void TreesCounterDelegate(int trees);

        public static event TreesCounterDelegate treesCounterDelegate;

        public delegate void ZoomCloserDelegate(bool isActive);

        public static event ZoomCloserDelegate zoomCloserDelegate;

        public delegate void SelectObjectDelegate(string objectType);

        public static event SelectObjectDelegate selectObjectDelegate;

        public delegate void SelectAreaDelegate(int sqm);

        public static event SelectAreaDelegate selectAreaDelegate;

        public delegate void SelectAreaTreesNumberDelegate(int treesNumber);

        public static event SelectAreaTreesNumberDelegate selectAreaTreesNumberDelegate;

        /// <summary>
        /// True from a zone draft's first click until BuildMesh, cancel or Backspace ends it. The
        /// zone-type coroutines wait on it.
        /// </summary>
        [SerializeField] private bool _areaInitialized;
        [SerializeField] private bool _pathInitialized;
        /// <summary>
        /// InstantiateObject creates a building or tree only while this is false.
        /// </summary>
        [SerializeField] private bool _objectInitialized;
        /// <summary>
        /// Terrain objects clicked during drawing, each added once.
        /// </summary>
        [HideInInspector] public List<GameObject> paintedTerrains = new List<GameObject>();
        /// <summary>
        /// Generated "Area" meshes of finished zones, shown during each terrain texture projection.
        /// </summary>
        private List<GameObject> _areas = new List<GameObject>();

        /// <summary>
        /// Shows a scaled point-marker shape while drawing, and a preview of the chosen prefab's
        /// mesh while placing objects.
        /// </summary>
        [SerializeField] private Transform _cursorMarker;
        [SerializeField] private GameObject _cursorMarkerPrefab;
        [SerializeField] private Vector3 _cursorMarkerSphereScale;
        private MeshFilter _cursorMarkerMeshFilter;
        private MeshRenderer _cursorMarkerMeshRenderer;
        private bool _cursorObjectMarkerChanged;
        /// <summary>
        /// Makes the white preview material apply only on the first frame back over a matching zone
        /// after being off one; off a zone the red material is reapplied each frame.
        /// </summary>
        private bool _cursorObjectMarkerMaterialChanged;

        /// <summary>
        /// True while the cursor snaps to an existing point marker.
        /// </summary>
        private bool _snapping;
        private Vector3 _instantiatePoint;

        /// <summary>
        /// Screen position at the last mouse press. A release counts as a click only at exactly the
        /// same pixel, so camera drags place nothing.
        /// </summary>
        private Vector3 _mousePosition;

        [SerializeField] private GameObject _residentialBuildingPrefab01;
        [SerializeField] private GameObject _residentialBuildingPrefab02;
        [SerializeField] private GameObject _residentialBuildingPrefab03;

        [SerializeField] private GameObject _serviceBuildingPrefab01;
        [SerializeField] private GameObject _serviceBuildingPrefab02;
        [SerializeField] private GameObject _serviceBuildingPrefab03;

        [SerializeField] private GameObject _treePrefab01;
        [SerializeField] private GameObject _treePrefab02;

        /// <summary>
        /// Sqm added per residential building of each variant. Service buildings and trees leave
        /// the sqm total unchanged.
        /// </summary>
        [SerializeField] private int _residentialBuilding01Sqm;
        [SerializeField] private int _residentialBuilding02Sqm;
        [SerializeField] private int _residentialBuilding03Sqm;

        private TerrainAlphaMapProjector terrainAlphaMapProjector;
        private Material _previousAreaMaterial;
        [SerializeField] private Material _projectAreaMaterialResidential;
        [SerializeField] private Material _projectAreaMaterialServices;
        [SerializeField] private Material _projectAreaMaterialGreen;
        /// <summary>
        /// Set by the zone-type coroutine when a draft starts. ProjectToTerrain puts it on the
        /// finished mesh.
        /// </summary>
        private Material _projectAreaMaterialCurrent;

        /// <summary>
        /// Makes sure zoomCloserDelegate fires once per change, not on every frame the ray misses
        /// or hits.
        /// </summary>
        private bool _zoomCloserPopupEnabled;

        private int _selectedAreaSqm;

        /// <summary>
        /// Caches components and layer masks, and subscribes to the UI's mode events. It then runs
        /// one projection, so saved zones in _areas are painted at start.
        /// </summary>
        private void Start()
        {
            _cameraControllerScript = GetComponent<CameraController>();
            _lineMaterial = new Material(Shader.Find("Hidden/Internal-Colored"));
            _terrainLayermask = LayerMask.GetMask("Terrain");
            _areaLayermask = LayerMask.GetMask("Area");
            _projectionLayermask = LayerMask.GetMask("Projection");
            _cursorMarkerMeshFilter = _cursorMarker.GetComponent<MeshFilter>();
            _cursorMarkerMeshRenderer = _cursorMarker.GetComponent<MeshRenderer>();
            // These static events outlive this component, so each += has a matching -= in
            // OnDestroy.
            UIControllerUI.createAreaDelegate += StartCreateArea;
            UIControllerUI.createTransportNetworkDelegate += StartCreateTransportNetwork;
            UIControllerUI.createResidentialBuildingDelegate += StartCreateResidentialBuilding;
            UIControllerUI.createServiceBuildingDelegate += StartCreateServiceBuilding;
            UIControllerUI.createTreeDelegate += StartCreateTree;
            UIControllerUI.toggleFirstPerson += ToggleFirstPersonMode;
            terrainAlphaMapProjector = GetComponent<TerrainAlphaMapProjector>();
            StartCoroutine(TerrainTextureProjection());
        }

        private void OnDestroy()
        {
            UIControllerUI.createAreaDelegate -= StartCreateArea;
            UIControllerUI.createTransportNetworkDelegate -= StartCreateTransportNetwork;
            UIControllerUI.createResidentialBuildingDelegate -= StartCreateResidentialBuilding;
            UIControllerUI.createServiceBuildingDelegate -= StartCreateServiceBuilding;
            UIControllerUI.createTreeDelegate -= StartCreateTree;
            UIControllerUI.toggleFirstPerson -= ToggleFirstPersonMode;
        }

        /// <summary>
        /// Input runs in this order each frame: first-person handling, then the planning branch,
        /// which is skipped over UI, in large-map mode and in first person.
        /// </summary>
        private void Update()
        {
            // First person mode
            if (_firstPersonMode && !UIControllerUI.cursorOverUI)
            {
                // Until the player is dropped, a placer preview follows the mouse across terrain,
                // buildings and zones.
                if (!_playerPlaced && _playerPlacer != null)
                {
                    // Only the first frame activates the placer; raycasting starts on the next
                    // frame.
                    if (!_playerPlacerActive)
                    {
                        _playerPlacer.SetActive(true);
                        _playerPlacerActive = true;
                    }
                    else
                    {
                        if (Physics.Raycast(_rayCastCamera.ScreenPointToRay(Input.mousePosition), out var hit))
                        {
                            if (hit.collider.CompareTag("Terrain") || hit.collider.CompareTag("Building") || hit.collider.CompareTag("Area"))
                            {
                                // The preview hovers 5 units above the surface under the mouse.
                                _playerPlacer.transform.position = hit.point + Vector3.up * 5f;
                                if (Input.GetMouseButtonDown(0))
                                {
                                    if (_playerPlacer != null)
                                    {
                                        _playerPlacer.SetActive(false);
                                    }
                                    // The player is dropped on the hit surface itself, not at the
                                    // preview's raised height.
                                    _firstPersonPlayer.transform.position = hit.point;
                                    _playerPlacerActive = false;
                                    _playerPlaced = true;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Runs every frame after placement: it turns off the orbit camera and planning
                    // camera and activates the player.
                    if (_firstPersonPlayer != null)
                    {
                        _cameraControllerScript.enabled = false;
                        _firstPersonPlayer.SetActive(true);
                        _rayCastCamera.gameObject.SetActive(false);
                    }
                }

                // Escape leaves first-person mode. The else-if below restores the planning view on
                // the next frame.
                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    ToggleFirstPersonMode();
                }
            }
            else if (!_firstPersonMode)
            {
                // This also runs when the cursor is over the UI outside first person, so these
                // resets repeat each frame.
                _playerPlaced = false;
                if (_firstPersonPlayer) _firstPersonPlayer.SetActive(false);

                if (_rayCastCamera.gameObject) _rayCastCamera.gameObject.SetActive(true);
                _cameraControllerScript.enabled = true;
                // Unlocks and shows the cursor, which may have been locked during first person.
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }

            if (!UIControllerUI.cursorOverUI && !UIControllerUI.largeMapMode && !_firstPersonMode)
            {
                var ray = _rayCastCamera.ScreenPointToRay(Input.mousePosition);


                // Press position is stored for both buttons so the matching release can tell a
                // click from a drag.
                if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
                {
                    _mousePosition = Input.mousePosition;
                }

                if (Input.GetMouseButtonUp(1))
                {
                    // A right click without a drag deselects the zone, but only outside drawing
                    // and placement modes.
                    if (Input.mousePosition == _mousePosition && _previousSelectedArea != null && !_createObject && !_createArea) DeselectArea();
                }

                // triggers when pressing the Delete button
                if (Input.GetKeyDown(KeyCode.Delete))
                {
                    // A zone still being drawn is selected before its mesh exists, so Delete
                    // leaves it to Backspace and Escape.
                    if (_selectedArea != null && !_createArea)
                    {
                        // Precondition: the zone has its generated "Area" child, since .parent is
                        // read from Find's result. That child's parent is _selectedArea itself.
                        var treeTransforms = _selectedArea.transform.Find("Area").parent.FindChildren("Tree");
                        if (treeTransforms.Length != 0)
                        {
                            // A negative delta removes the zone's trees from the total.
                            treesCounterDelegate(-treeTransforms.Length);
                        }

                        var b01Trans = _selectedArea.transform.FindChildren("BuildingPrefab01(Clone)");
                        // Example: two variant-01 buildings at 120 sqm each send -240.
                        sqmCounterDelegate(-b01Trans.Length * _residentialBuilding01Sqm);

                        var b02Trans = _selectedArea.transform.FindChildren("BuildingPrefab02(Clone)");
                        sqmCounterDelegate(-b02Trans.Length * _residentialBuilding02Sqm);

                        var b03Trans = _selectedArea.transform.FindChildren("BuildingPrefab03(Clone)");
                        sqmCounterDelegate(-b03Trans.Length * _residentialBuilding03Sqm);

                        // Removing the zone from _areas keeps it out of later projections. The
                        // coroutine waits a frame, so Destroy has taken effect before the terrain
                        // is repainted.
                        _areas.Remove(_selectedArea);
                        Destroy(_selectedArea);
                        StartCoroutine(TerrainTextureProjection());
                    }
                    else if (_selectedObject != null)
                    {
                        // Buildings are matched by the "(Clone)" names that Instantiate gives.
                        // Only the residential variants change the sqm total.
                        if (_selectedObject.name == "BuildingPrefab01(Clone)") sqmCounterDelegate(-_residentialBuilding01Sqm);
                        else if (_selectedObject.name == "BuildingPrefab02(Clone)") sqmCounterDelegate(-_residentialBuilding02Sqm);
                        else if (_selectedObject.name == "BuildingPrefab03(Clone)") sqmCounterDelegate(-_residentialBuilding03Sqm);
                        else if (_selectedObject.CompareTag("Tree")) treesCounterDelegate(-1);
                        Destroy(_selectedObject);
                    }
                }

                // Object mode: the preview follows the ray, and the hit collider decides whether
                // the chosen type may go there.
                if (_createObject)
                {
                    if (Physics.Raycast(ray, out var hit, 1000f))
                    {
                        if (!_cursorMarker.gameObject.activeInHierarchy) _cursorMarker.gameObject.SetActive(true);

                        _cursorMarker.position = hit.point;
                        // Only zone meshes carry the Area tag. Anything else blocks placement and
                        // turns the preview red.
                        if (hit.collider.CompareTag("Area"))
                        {
                            if (!buildingPlacementBlocked)
                            {
                                // Over a zone two frames running, the flag is cleared so
                                // PlaceObject doesn't repaint white each frame. After an off-zone
                                // frame it is still true, so PlaceObject paints white once.
                                _cursorObjectMarkerMaterialChanged = false;
                            }
                            buildingPlacementBlocked = false;
                            // Zone names come from the zone-type coroutines. Residential zones
                            // take residential buildings and trees, services zones take service
                            // buildings and trees, and green zones take only trees.
                            if (hit.collider.transform.parent.gameObject.name == "ResidentialArea")
                            {
                                if (_createObjectType == 0 || _createObjectType == 2)
                                {
                                    PlaceObject(hit.collider.gameObject, hit.point);
                                }
                            }

                            if (hit.collider.transform.parent.gameObject.name == "ServicesArea")
                            {
                                if (_createObjectType == 1 || _createObjectType == 2)
                                {
                                    PlaceObject(hit.collider.gameObject, hit.point);
                                }
                            }

                            if (hit.collider.transform.parent.gameObject.name == "GreenArea")
                            {
                                if (_createObjectType == 2)
                                {
                                    PlaceObject(hit.collider.gameObject, hit.point);
                                }
                            }
                        }
                        else
                        {
                            buildingPlacementBlocked = true;

                            if (_cursorObjectMarkerMaterialChanged)
                            {
                                SetCursorMarkerMaterial(_buildingRedTransparentMaterial);
                            }

                            _cursorObjectMarkerMaterialChanged = true;
                        }
                    }

                    // Escape ends object mode and restores the plain cursor marker.
                    if (Input.GetKeyDown(KeyCode.Escape))
                    {
                        ResetCursor();
                    }
                }
                else if (_createArea)
                {
                    if (!_cursorMarker.gameObject.activeInHierarchy) _cursorMarker.gameObject.SetActive(true);

                    // Object mode sets the marker's scale to one, so drawing puts back the sphere
                    // scale every frame.
                    _cursorMarker.localScale = _cursorMarkerSphereScale;
                    // Backspace removes the last point. With one point or none, it abandons the
                    // draft.
                    if (Input.GetKeyDown(KeyCode.Backspace))
                    {
                        // Example: with 3 points it drops to 2 and redraws the outline. The point
                        // list, line points and markers shrink together.
                        if (_polygonPoints.Count > 1)
                        {
                            _polygonPoints.RemoveAt(_polygonPoints.Count - 1);
                            _lineRendererPoints.RemoveAt(_lineRendererPoints.Count - 1);

                            UpdateLineRenderer();

                            Destroy(_pointMarkers[_pointMarkers.Count - 1]);
                            _pointMarkers.Remove(_pointMarkers[_pointMarkers.Count - 1]);
                        }
                        else
                        {
                            // The markers are children of _area and are destroyed with it, so
                            // clearing the list is enough. Before the first point, _area is still
                            // the last finished zone, which stays.
                            if (_areaInitialized) Destroy(_area);
                            _areaInitialized = false;

                            _polygonPoints.Clear();
                            _lineRendererPoints.Clear();
                            _pointMarkers.Clear();

                            _cursorMarker.gameObject.SetActive(false);

                            _createArea = false;
                        }

                        // Returning here stops this frame from adding a point or changing colors
                        // after the undo.
                        return;
                    }

                    // Rays are limited to 1000 units. A miss shows the zoom-closer popup instead
                    // of the marker.
                    if (Physics.Raycast(ray, out var hit, 1000f) && !_areaCreationCancelled)
                    {
                        _cursorMarker.position = hit.point;
                        // The ray hits again, so the popup is closed and the marker comes back.
                        if (_zoomCloserPopupEnabled)
                        {
                            zoomCloserDelegate(false);
                            _zoomCloserPopupEnabled = false;
                            _cursorMarker.gameObject.SetActive(true);
                        }
                        
                        if (Input.GetKeyDown(KeyCode.Escape))
                        {
                            CancelCreateArea();
                            ResetCursor();
                        }
                        else if (hit.collider.CompareTag("Point"))
                        {
                            _cursorMarker.position = hit.collider.transform.position;
                            SetCursorMarkerMaterial(_yellowMarkerMaterial);
                            _snapping = true;
                            if (Input.GetMouseButtonUp(0))
                            {
                                if (Input.mousePosition == _mousePosition)
                                {
                                    // Clicking the first marker closes a zone. The click also
                                    // falls through to the Point branch below, which appends a
                                    // copy of the first vertex that BuildMesh later removes.
                                    if (_pointMarkers.Count > 0 && hit.collider.gameObject == _pointMarkers[0])
                                    {
                                        // Paths are never closed into a mesh; closing one only
                                        // hides the cursor.
                                        if (_createType != 1)
                                        {
                                            StartCoroutine(BuildMesh());
                                        }

                                        _cursorMarker.gameObject.SetActive(false);
                                    }
                                }
                            }
                        }

                        else if (!areaPlacementBlocked && hit.collider.CompareTag("Terrain")) { SetCursorMarkerMaterial(_greenAreaMaterial); }
                        else
                        {
                            SetCursorMarkerMaterial(_redMarkerMaterial);
                        }

                        // A point is added only on a release at the press pixel and only while
                        // placement isn't blocked.
                        if (!areaPlacementBlocked)
                        {
                            if (Input.GetMouseButtonUp(0))
                            {
                                if (Input.mousePosition == _mousePosition)
                                {
                                    if (hit.collider.CompareTag("Terrain"))
                                    {
                                        _instantiatePoint = hit.point;
                                        _lineRendererPoints.Add(_instantiatePoint);

                                        // Creates the draft object on the first point, then adds a
                                        // marker and updates the outline.
                                        if (_createType == 0)
                                        {
                                            InstantiateObject(_instantiatePoint, 0);
                                        }
                                        else if (_createType == 1)
                                        {
                                            InstantiateObject(_instantiatePoint, 1);
                                        }
                                        _snapping = false;

                                        // Records each clicked terrain object once.
                                        if (!paintedTerrains.Contains(hit.collider.gameObject))
                                        {
                                            paintedTerrains.Add(hit.collider.gameObject);
                                        }
                                    }
                                    else if (hit.collider.CompareTag("Point"))
                                    {
                                        // Uses the marker's position rather than the hit point, so
                                        // the new vertex coincides exactly with the one it snaps
                                        // to.
                                        _instantiatePoint = hit.collider.transform.position;
                                        _lineRendererPoints.Add(_instantiatePoint);

                                        if (_createType == 0)
                                        {
                                            InstantiateObject(_instantiatePoint, 0);
                                        }
                                        else if (_createType == 1)
                                        {
                                            InstantiateObject(_instantiatePoint, 1);
                                        }
                                        _snapping = false;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Shows the popup and hides the marker once. The branch above undoes both
                        // when the ray hits again.
                        if (!_zoomCloserPopupEnabled)
                        {
                            zoomCloserDelegate(true);
                            _zoomCloserPopupEnabled = true;
                            _cursorMarker.gameObject.SetActive(false);
                        }
                    }
                }
                else
                {
                    // With no mode active, a left press selects the zone or object under the
                    // mouse.
                    if (Physics.Raycast(ray, out var hit, 1000f))
                    {
                        if (Input.GetMouseButtonDown(0))
                        {
                            if (hit.collider.CompareTag("Area"))
                            {
                                // The Area collider belongs to the generated child, so its parent
                                // is the zone root that gets selected.
                                SelectArea(hit.collider.transform.parent.gameObject);
                            }
                            else if (hit.collider.CompareTag("Building") || hit.collider.CompareTag("Tree"))
                            {
                                SelectObject(hit.collider.gameObject);
                            }
                        }
                    }
                    else
                    {
                        // Restores the last highlighted zone's alpha when the ray finds nothing.
                        if (_previousHighlightedArea != null)
                        {
                            ReturnOldAreaColor();
                        }
                    }
                }
            }
            else
            {
                // With input suppressed, the marker is hidden, along with the popup if it is open.
                if (_cursorMarker.gameObject.activeInHierarchy)
                {
                    _cursorMarker.gameObject.SetActive(false);
                    if (_zoomCloserPopupEnabled)
                    {
                        zoomCloserDelegate(false);
                        _zoomCloserPopupEnabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Called every frame while the preview is over a zone that accepts the chosen type. It
        /// selects that zone, and it creates the object on a drag-free click.
        /// </summary>
        private void PlaceObject(GameObject hitObject, Vector3 hitPoint)
        {
            if (!buildingPlacementBlocked)
            {
                if (_cursorObjectMarkerMaterialChanged)
                {
                    SetCursorMarkerMaterial(_buildingWhiteTransparentMaterial);
                }

                _cursorObjectMarkerMaterialChanged = true;

                // Because selection runs every frame here, the UI keeps getting the zone's name,
                // sqm and tree count while the preview is over it.
                SelectArea(hitObject.transform.parent.gameObject);
                if (Input.GetMouseButtonUp(0))
                {
                    if (Input.mousePosition == _mousePosition)
                    {
                        _instantiatePoint = hitPoint;
                        // The hit object is the zone's "Area" child. New objects become its
                        // children, which is where SelectArea counts trees.
                        _parentArea = hitObject;
                        InstantiateObject(_instantiatePoint, 2);
                    }
                }
            }
            else
            {
                SetCursorMarkerMaterial(_buildingRedTransparentMaterial);
            }
        }

        /// <summary>
        /// Type 0 adds a zone vertex, type 1 a path vertex, and type 2 places the chosen building
        /// or tree at the cursor.
        /// </summary>
        private void InstantiateObject(Vector3 hitPoint, int type)
        {
            if (type == 0)
            {
                Vector2 polyPoint;
                // Maps world x and z to the polygon's x and y; height is dropped until
                // ProjectToTerrain.
                polyPoint.x = hitPoint.x;
                polyPoint.y = hitPoint.z;
                _polygonPoints.Add(PointExtension.ToCGALPoint2d(polyPoint));

                if (!_areaInitialized)
                {
                    // The zone root is placed at its first vertex. BuildMesh later makes vertices
                    // relative to this position.
                    _area = Instantiate(_areaPrefab, hitPoint, Quaternion.identity);
                    _area.tag = "Area";
                    InitializeArea();
                }

                InstantiatePointMarkers(hitPoint);
            }
            else if (type == 1)
            {
                _pathPoints.Add(hitPoint);

                if (!_pathInitialized)
                {
                    // Paths are created at the world origin, so their points and markers keep
                    // their world coordinates.
                    _path = Instantiate(_pathPrefab, Vector3.zero, Quaternion.identity);
                    _path.tag = "Path";
                    InitializePath();
                }

                InstantiatePointMarkers(hitPoint);
            }
            else if (type == 2)
            {
                if (!_objectInitialized)
                {
                    InitializeObject();
                }
            }
        }

        /// <summary>
        /// Ends object mode and puts back the cursor prefab's own mesh and a red material. It is
        /// also called when each projection finishes.
        /// </summary>
        private void ResetCursor()
        {
            _createObject = false;
            _cursorMarkerMeshFilter.mesh = _cursorMarkerPrefab.GetComponent<MeshFilter>().sharedMesh;
            _cursorMarker.GetComponent<MeshCollider>().sharedMesh = _cursorMarkerMeshFilter.mesh;
            // A disabled collider stops the marker from catching the Update raycasts.
            _cursorMarker.GetComponent<MeshCollider>().enabled = false;
            SetCursorMarkerMaterial(_redMarkerMaterial);
            _cursorMarker.gameObject.SetActive(false);
        }

        /// <summary>
        /// Parents the new marker under the zone or path being drawn, then redraws the outline from
        /// _lineRendererPoints.
        /// </summary>
        private void InstantiatePointMarkers(Vector3 hitPoint)
        {
            _pointMarker = Instantiate(_pointPrefab, hitPoint, Quaternion.identity);
            if (_createType == 0)
            {
                _pointMarker.transform.parent = _area.transform;
            }
            else if (_createType == 1)
            {
                _pointMarker.transform.parent = _path.transform;
            }

            _pointMarkers.Add(_pointMarker);

            if(_lineRenderer != null)
            {
                UpdateLineRenderer();
            }
        }

        private void DisableLineRenderer()
        {
            if (_previousSelectedArea != null)
            {
                _previousSelectedArea.GetComponent<LineRenderer>().enabled = false;
            }
        }

        /// <summary>
        /// Rewrites every outline position from _lineRendererPoints, so removing a point is just a
        /// shorter list.
        /// </summary>
        private void UpdateLineRenderer()
        {
            _lineRenderer.positionCount = _lineRendererPoints.Count;
            for(var i = 0; i < _lineRendererPoints.Count; i++)
            {
                _lineRenderer.SetPosition(i, _lineRendererPoints[i]);
            }

            // Paths stay open. Zone outlines keep the renderer's existing loop setting.
            if(_createType == 1)
            {
                _lineRenderer.loop = false;
            }
        }

        /// <summary>
        /// Runs on a draft's first point. Selecting the new draft paints its outline white and
        /// makes it _selectedArea, which is why Delete skips zones while _createArea is set.
        /// </summary>
        private void InitializeArea()
        {
            if (_area != null)
            {
                _lineRenderer = _area.GetComponent<LineRenderer>();
                _lineRenderer.enabled = true;
                SelectArea(_area);
            }
            
            // Setting this releases the waiting zone-type coroutine.
            _areaInitialized = true;
        }

        /// <summary>
        /// Clears the draft and sets _areaCreationCancelled, which also stops the drawing raycast
        /// branch.
        /// </summary>
        private void CancelCreateArea()
        {
            _polygonPoints.Clear();
            _lineRendererPoints.Clear();
            // This clears the drawn outline. Until the first point sets _areaInitialized,
            // _lineRenderer and _area are still an earlier zone's, or null, and are left alone.
            if (_areaInitialized) UpdateLineRenderer();
            _pointMarkers.Clear();

            if (_areaInitialized) Destroy(_area);
            _createArea = false;
            _areaCreationCancelled = true;
        }

        /// <summary>
        /// Ends object mode first. If a cancel is pending, this call only clears it; otherwise it
        /// starts drawing with the coroutine for the zone type.
        /// </summary>
        private void StartCreateArea(int areaType)
        {
            ResetCursor();
            if (!_areaCreationCancelled)
            {
                _createArea = true;
                _createType = 0;
                // 0 is residential, 1 services and 2 green. Any other value starts drawing, but no
                // coroutine names or colors the zone.
                if (areaType == 0)
                {
                    StartCoroutine(ResidentialArea());
                }
                else if (areaType == 1)
                {
                    StartCoroutine(ServicesArea());
                }
                else if (areaType == 2)
                {
                    StartCoroutine(GreenArea());
                }

                _cursorMarker.gameObject.SetActive(true);
            }
            else
            {
                _createArea = false;
                _areaCreationCancelled = false;
                _areaInitialized = false;
            }
        }

        /// <summary>
        /// Waits for the draft's first point, then sets the zone's material, its name (read by the
        /// placement rules) and its projection material.
        /// </summary>
        IEnumerator ResidentialArea()
        {
            yield return new WaitUntil(() => _areaInitialized);
            _area.GetComponent<MeshRenderer>().sharedMaterial = _residentialAreaMaterial;
            _area.gameObject.name = "ResidentialArea";
            _projectAreaMaterialCurrent = _projectAreaMaterialResidential;
        }

        IEnumerator ServicesArea()
        {
            yield return new WaitUntil(() => _areaInitialized);
            _area.GetComponent<MeshRenderer>().sharedMaterial = _servicesAreaMaterial;
            _area.gameObject.name = "ServicesArea";
            _projectAreaMaterialCurrent = _projectAreaMaterialServices;
        }

        IEnumerator GreenArea()
        {
            yield return new WaitUntil(() => _areaInitialized);
            _area.GetComponent<MeshRenderer>().sharedMaterial = _greenAreaMaterial;
            _area.gameObject.name = "GreenArea";
            _projectAreaMaterialCurrent = _projectAreaMaterialGreen;
        }

        /// <summary>
        /// Raises the zone material's alpha to 1 and remembers the old color and the zone for
        /// ReturnOldAreaColor. Reading .material gives this renderer its own material instance.
        /// </summary>
        private void HighlightArea(GameObject selectedArea)
        {
            _previousHighlightedAreaColor = selectedArea.GetComponent<MeshRenderer>().material.GetColor("_BaseColor");
            _newHighlightedAreaColor = new Color(_previousHighlightedAreaColor.r, _previousHighlightedAreaColor.g, _previousHighlightedAreaColor.b, 1.0f);
            selectedArea.GetComponent<MeshRenderer>().material.SetColor("_BaseColor", _newHighlightedAreaColor);
            _areaHighlighted = true;
            _previousHighlightedArea = selectedArea;
        }

        /// <summary>
        /// Restores the saved color with alpha fixed at 0.785, whatever alpha it had before.
        /// </summary>
        private void ReturnOldAreaColor()
        {
            _previousHighlightedAreaColor = new Color(_previousHighlightedAreaColor.r, _previousHighlightedAreaColor.g,
                _previousHighlightedAreaColor.b, 0.785f);
            _previousHighlightedArea.GetComponent<MeshRenderer>().material.SetColor("_BaseColor", _previousHighlightedAreaColor);
            _areaHighlighted = false;
        }

        /// <summary>
        /// Clears any earlier selection, paints the zone's outline and point markers white, then
        /// reports the zone's name, sqm and tree count to the UI.
        /// </summary>
        private void SelectArea(GameObject selectedArea)
        {
            if (_previousSelectedArea != null) DeselectArea();
            if (_previousSelectedObject != null) DeselectObject();

            _selectedArea = selectedArea;

            selectedArea.GetComponent<LineRenderer>().material = _whiteMarkerMaterial;

            foreach (var point in selectedArea.GetComponentsInChildren<MeshRenderer>())
            {
                if (point.gameObject.name == "PointPrefab(Clone)")
                {
                    point.material = _whiteMarkerMaterial;
                }
            }

            // DeselectObject leaves _previousSelectedObject set, so this restores the last
            // selected object's look.
            if(_previousSelectedObject != null) ReturnOriginalMaterials();

            _previousSelectedArea = selectedArea;

            // calculate area sqm
            _selectedAreaSqm = 0;

                    // Sqm is the count of each residential variant times its size. Example: 3
                    // variant-01 at 100 plus 1 variant-03 at 250 gives 550.
                    var b01Trans = _selectedArea.transform.FindChildren("BuildingPrefab01(Clone)");
                    _selectedAreaSqm += b01Trans.Length * _residentialBuilding01Sqm;
                    
                    var b02Trans = _selectedArea.transform.FindChildren("BuildingPrefab02(Clone)");
                    _selectedAreaSqm += b02Trans.Length * _residentialBuilding02Sqm;

                    var b03Trans = _selectedArea.transform.FindChildren("BuildingPrefab03(Clone)");
                    _selectedAreaSqm += b03Trans.Length * _residentialBuilding03Sqm;
                    
            // count trees
            int trees = 0;
            // Only direct children of the "Area" mesh child are counted. A zone still being drawn
            // has no such child and reports 0 trees.
            if (_selectedArea.transform.Find("Area") != null)
            {
                foreach (Transform child in _selectedArea.transform.Find("Area"))
                {
                    if (child.CompareTag("Tree"))
                    {
                        trees++;
                    }
                }
            }

            selectObjectDelegate(selectedArea.name);
            selectAreaDelegate(_selectedAreaSqm);
            selectAreaTreesNumberDelegate(trees);
        }

        /// <summary>
        /// Callers check that _previousSelectedArea is set first. It is painted back to black, and
        /// the UI is told nothing is selected.
        /// </summary>
        private void DeselectArea()
        {
            _selectedArea = null;

            _previousSelectedArea.GetComponent<LineRenderer>().material = _blackMarkerMaterial;

            foreach (var point in _previousSelectedArea.GetComponentsInChildren<MeshRenderer>())
            {
                if (point.gameObject.name == "PointPrefab(Clone)")
                {
                    point.material = _blackMarkerMaterial;
                }
            }
            selectObjectDelegate("none");
            selectAreaDelegate(0);
            selectAreaTreesNumberDelegate(0);
        }

        /// <summary>
        /// Clears any earlier selection, paints every renderer of the building or tree white, and
        /// reports its name with 0 sqm.
        /// </summary>
        private void SelectObject(GameObject selectedObject)
        {
            if (_previousSelectedArea != null) DeselectArea();
            if (_previousSelectedObject != null) DeselectObject();

            if (selectedObject.CompareTag("Building") || selectedObject.CompareTag("Tree"))
            {
                // The previous object gets its saved material back before the new one's is saved.
                if (_previousSelectedObject != null)
                {
                    ReturnOriginalMaterials();
                }

                if (selectedObject.GetComponent<MeshRenderer>() != null)
                {
                    // Saves only the root renderer's material; ReturnOriginalMaterials falls back
                    // to fixed canopy and trunk materials when there is no root renderer.
                    _previousSelectedObjectMaterial = selectedObject.GetComponent<MeshRenderer>().material;
                }

                if (selectedObject.GetComponent<MeshRenderer>() != null)
                {
                    selectedObject.GetComponent<MeshRenderer>().material = _buildingWhiteMaterial;
                }

                // GetComponentsInChildren also returns the root's own renderer, so the whole
                // object turns white.
                foreach (var part in selectedObject.GetComponentsInChildren<MeshRenderer>())
                {
                    part.material = _buildingWhiteMaterial;
                }
            }

            _selectedObject = selectedObject;
            _previousSelectedObject = selectedObject;

            selectObjectDelegate(selectedObject.name);
            selectAreaDelegate(0);
        }

        private void DeselectObject()
        {
            _selectedObject = null;
        }

        /// <summary>
        /// Objects with a root renderer get their saved material back. Otherwise parts named
        /// "canopy" and "trunk" get the fixed tree materials.
        /// </summary>
        private void ReturnOriginalMaterials()
        {
            if (_previousSelectedObject.GetComponent<MeshRenderer>() != null)
            {
                _previousSelectedObject.GetComponent<MeshRenderer>().material = _previousSelectedObjectMaterial;
            }
            else
            {
                foreach (var part in _previousSelectedObject.GetComponentsInChildren<MeshRenderer>())
                {
                    if (part.gameObject.name == "canopy")
                    {
                        part.material = _canopyMaterial;
                    }
                    else if (part.gameObject.name == "trunk")
                    {
                        part.material = _trunkMaterial;
                    }
                }
            }
        }

        /// <summary>
        /// Turns the closed draft into a zone mesh. It waits a frame because the closing click
        /// appends its duplicate vertex after this coroutine starts.
        /// </summary>
        private IEnumerator BuildMesh()
        {
            yield return null;

            // Drops that duplicate of the first vertex, leaving each corner once.
            _polygonPoints.RemoveAt(_polygonPoints.Count - 1);
            _polygon = new Polygon2<EEK>(_polygonPoints.ToArray());

            // Simple polygons are turned counter-clockwise. Self-intersecting ones are kept as
            // drawn.
            if (_polygon.IsSimple)
            {
                if (!_polygon.IsCounterClockWise)
                {
                    _polygon.Reverse();
                }
            }

            // Makes vertices relative to the zone root at the first click. Example: root (50, 20)
            // and vertex (60, 25) gives (10, 5).
            var pg = new Point2d(_area.transform.position.x, _area.transform.position.z);
            _polygon.Translate(-pg);

            _areaCGAL = _polygon.ToUnityMesh("polygon", _area.transform.position, _greenAreaMaterial);
            _areaCGAL.transform.parent = _area.transform;
            _areaCGAL.tag = "Area";
            _areaCGAL.name = "Area";

            Mesh mesh = _areaCGAL.transform.GetComponent<MeshFilter>().mesh;

            Quaternion rotation = Quaternion.Euler(0, 90, 0);
            for (var i = 0; i < mesh.vertices.Length; i++)
            {
                mesh.vertices[i] = rotation * mesh.vertices[i];
            }

            mesh.RecalculateNormals();
            _areaCGAL.transform.GetComponent<MeshFilter>().mesh = mesh;

            // Resets the draft, so the next first click creates a new zone root.
            _polygonPoints.Clear();
            _pointMarkers.Clear();
            _lineRendererPoints.Clear();
            _createArea = false;
            _areaInitialized = false;

            ProjectToTerrain();
        }

        /// <summary>
        /// Lifts each flat mesh vertex onto the terrain and adds a collider, so the zone can be
        /// clicked for placement.
        /// </summary>
        private void ProjectToTerrain()
        {
            Vector3[] verts = _areaCGAL.GetComponent<MeshFilter>().sharedMesh.vertices;

            List<Vector3> newVerts = new List<Vector3>();
            for (var i = 0; i < verts.Length; i++)
            {
                // project points to land surface to generate basic 3D forms
                Vector3 rayCastStart = new Vector3(verts[i].x + _area.transform.position.x, 100f,
                    verts[i].y + _area.transform.position.z);
                newVerts.Add(rayCastStart);

                // The 200-unit ray reaches down to height -100. A vertex with no terrain hit stays
                // at height 100.
                if (Physics.Raycast(rayCastStart, Vector3.down, out var hit, 200f, _terrainLayermask))
                {
                    Vector3 newPoint = new Vector3(hit.point.x, hit.point.y + 1f, hit.point.z);
                    newVerts[i] = newPoint;
                }

                // Example: root (50, 4, 20) and local (10, 5) cast from (60, 100, 25). A hit at
                // height 12 gives (60, 13, 25), stored as (10, 9, 5).
                newVerts[i] = newVerts[i] - _area.transform.position;
            }

            _areaMesh = _areaCGAL.GetComponent<MeshFilter>().sharedMesh;
            _areaMesh.vertices = newVerts.ToArray();

            // The collider gets the lifted mesh, so placement rays hit the zone at terrain height.
            _areaCGAL.AddComponent<MeshCollider>();
            _areaCGAL.GetComponent<MeshCollider>().sharedMesh = _areaMesh;

            _areaMesh.RecalculateBounds();

            // The new zone counts as selected, so the next selection or right click paints it back
            // to black.
            _previousSelectedArea = _area;

            _previousAreaMaterial = _areaCGAL.GetComponent<MeshRenderer>().material;
            // Shows the projection material chosen by the zone-type coroutine.
            _areaCGAL.GetComponent<MeshRenderer>().material = _projectAreaMaterialCurrent;

            _areas.Add(_areaCGAL);

            StartCoroutine(TerrainTextureProjection());
        }

        /// <summary>
        /// Waits a frame so zones destroyed this frame compare as null. It then moves all zone
        /// meshes to layer 10 and shows them while the projector runs.
        /// </summary>
        private IEnumerator TerrainTextureProjection()
        {
            yield return null;
            if (_areas.Count != 0)
            {
                foreach (var area in _areas)
                {
                    if (area != null)
                    {
                        area.gameObject.layer = 10;
                        area.GetComponent<MeshRenderer>().enabled = true;
                    }
                }
            }

            // Project runs while the zone meshes are visible on layer 10.
            terrainAlphaMapProjector.Project();

            StartCoroutine(WaitForProjectionFinish());
        }

        /// <summary>
        /// After half a second, the zone meshes are moved to layer 9 and hidden again, and the
        /// cursor is reset.
        /// </summary>
        private IEnumerator WaitForProjectionFinish()
        {
            yield return new WaitForSeconds(0.5f);

            foreach (var area in _areas)
            {
                if (area != null)
                {
                    area.gameObject.layer = 9;
                    area.GetComponent<MeshRenderer>().enabled = false;
                }
            }
            ResetCursor();
        }

        private void InitializePath()
        {
            _lineRenderer = _path.GetComponent<LineRenderer>();
            _lineRenderer.enabled = true;
            _pathInitialized = true;
        }

        /// <summary>
        /// Paths reuse the zone drawing branch in Update, with _createType 1. Only type 0 starts a
        /// coroutine.
        /// </summary>
        private void StartCreateTransportNetwork(int transportNetworkType)
        {
            _createArea = true;
            _createType = 1;
            if (transportNetworkType == 0)
            {
                StartCoroutine(PedestrianPath());
            }
        }

        IEnumerator PedestrianPath()
        {
            yield return new WaitUntil(() => _pathInitialized);
        }

        private void InitializeObject()
        {
            if (_createObjectType == 0)
            {
                ResidentialBuilding();
            }
            else if (_createObjectType == 1)
            {
                ServiceBuilding();
            }
            else if (_createObjectType == 2)
            {
                Tree();
            }
        }

        /// <summary>
        /// CreateBuilding runs before type and subtype are set. Its coroutine waits a frame, so it
        /// reads the new values when it picks the preview mesh.
        /// </summary>
        private void StartCreateResidentialBuilding(int residentialBuildingType)
        {
            CreateBuilding();
            _createObjectType = 0;
            _createObjectSubType = residentialBuildingType;
        }

        private void StartCreateServiceBuilding(int serviceBuildingType)
        {
            CreateBuilding();
            _createObjectType = 1;
            _createObjectSubType = serviceBuildingType;
        }

        private void StartCreateTree(int treeType)
        {
            CreateBuilding();
            _createObjectType = 2;
            _createObjectSubType = treeType;
        }

        private void CreateBuilding()
        {
            _createArea = false;
            _createObject = true;

            StartCoroutine(ChangeCursorObjectMarker());
        }

        /// <summary>
        /// Residential buildings go one unit below the marker, and their sqm is added to the total.
        /// </summary>
        private void ResidentialBuilding()
        {
            if (_createObjectSubType == 0)
            {
                _object = Instantiate(_residentialBuildingPrefab01, _cursorMarker.position + Vector3.down, _cursorMarker.rotation);
                sqmCounterDelegate(_residentialBuilding01Sqm);
            }
            else if (_createObjectSubType == 1)
            {
                _object = Instantiate(_residentialBuildingPrefab02, _cursorMarker.position + Vector3.down, _cursorMarker.rotation);
                sqmCounterDelegate(_residentialBuilding02Sqm);
            }
            else if (_createObjectSubType == 2)
            {
                _object = Instantiate(_residentialBuildingPrefab03, _cursorMarker.position + Vector3.down, _cursorMarker.rotation);
                sqmCounterDelegate(_residentialBuilding03Sqm);
            }

            FinalizeBuilding();
        }

        private void ServiceBuilding()
        {
            if (_createObjectSubType == 0)
            {
                // Service buildings go two units below the marker and leave the sqm total
                // unchanged.
                _object = Instantiate(_serviceBuildingPrefab01, _cursorMarker.position + Vector3.down * 2, _cursorMarker.rotation);
            }
            else if (_createObjectSubType == 1)
            {
                _object = Instantiate(_serviceBuildingPrefab02, _cursorMarker.position + Vector3.down * 2, _cursorMarker.rotation);
            }
            else if (_createObjectSubType == 2)
            {
                _object = Instantiate(_serviceBuildingPrefab03, _cursorMarker.position + Vector3.down * 2, _cursorMarker.rotation);
            }

            FinalizeBuilding();
        }

        private void Tree()
        {
            if (_createObjectSubType == 0)
            {
                _object = Instantiate(_treePrefab01, _cursorMarker.position + Vector3.down * 2, _cursorMarker.rotation);
            }
            else if (_createObjectSubType == 1)
            {
                _object = Instantiate(_treePrefab02, _cursorMarker.position + Vector3.down * 2, _cursorMarker.rotation);
            }

            // FinalizeBuilding tags the object "Building", so the tree tag is set after it.
            FinalizeBuilding();

            // Each tree gets a random rotation about the vertical axis.
            _object.transform.rotation = Quaternion.Euler(new Vector3(0f, Random.Range(0f, 360f), 0f));
            _object.tag = "Tree";
            treesCounterDelegate(1);
        }

        /// <summary>
        /// Parents the new object under the zone's "Area" child, puts it on the Area layer and
        /// enables its collider so it can be clicked. Buildings need a BoxCollider and trees a
        /// CapsuleCollider.
        /// </summary>
        private void FinalizeBuilding()
        {
            _object.transform.parent = _parentArea.transform;
            _object.tag = "Building";
            _object.layer = LayerMask.NameToLayer("Area");
            if (_createObjectType != 2)
            {
                _object.GetComponent<BoxCollider>().enabled = true;
            }
            else
            {
                _object.GetComponent<CapsuleCollider>().enabled = true;
            }
        }

        /// <summary>
        /// Swaps the cursor's mesh and collider to the chosen prefab's root mesh at unit scale, and
        /// paints it as a white preview.
        /// </summary>
        private IEnumerator ChangeCursorObjectMarker()
        {
            yield return null;
            _cursorMarker.gameObject.SetActive(true);
            _cursorMarker.localScale = Vector3.one;
            if (_createObjectType == 0)
            {
                if (_createObjectSubType == 0)
                {
                    _cursorMarkerMeshFilter.mesh = _residentialBuildingPrefab01.GetComponent<MeshFilter>().sharedMesh;
                }
                else if (_createObjectSubType == 1)
                {
                    _cursorMarkerMeshFilter.mesh = _residentialBuildingPrefab02.GetComponent<MeshFilter>().sharedMesh;
                }
                else if (_createObjectSubType == 2)
                {
                    _cursorMarkerMeshFilter.mesh = _residentialBuildingPrefab03.GetComponent<MeshFilter>().sharedMesh;
                }
            }
            else if (_createObjectType == 1)
            {
                if (_createObjectSubType == 0)
                {
                    _cursorMarkerMeshFilter.mesh = _serviceBuildingPrefab01.GetComponent<MeshFilter>().sharedMesh;
                }
                else if (_createObjectSubType == 1)
                {
                    _cursorMarkerMeshFilter.mesh = _serviceBuildingPrefab02.GetComponent<MeshFilter>().sharedMesh;
                }
                else if (_createObjectSubType == 2)
                {
                    _cursorMarkerMeshFilter.mesh = _serviceBuildingPrefab03.GetComponent<MeshFilter>().sharedMesh;
                }
            }

            else if (_createObjectType == 2)
            {
                if (_createObjectSubType == 0)
                {
                    _cursorMarkerMeshFilter.mesh = _treePrefab01.GetComponent<MeshFilter>().sharedMesh;
                }
                else if (_createObjectSubType == 1)
                {
                    _cursorMarkerMeshFilter.mesh = _treePrefab02.GetComponent<MeshFilter>().sharedMesh;
                }
            }

            _cursorMarker.GetComponent<MeshCollider>().sharedMesh = _cursorMarkerMeshFilter.mesh;

            SetCursorMarkerMaterial(_buildingWhiteTransparentMaterial);
            _cursorObjectMarkerChanged = true;
        }

        /// <summary>
        /// The materials property returns an array, so every slot is set and the array assigned
        /// back. Multi-material previews then show one color.
        /// </summary>
        private void SetCursorMarkerMaterial(Material material)
        {
            var materials = _cursorMarkerMeshRenderer.materials;
            for (var i = 0; i < materials.Length; ++i) { materials[i] = material; }
            _cursorMarkerMeshRenderer.materials = materials;
        }

        /// <summary>
        /// Only flips the flag. Update switches cameras, the player and the cursor on the following
        /// frames.
        /// </summary>
        private void ToggleFirstPersonMode()
        {
            if (_firstPersonMode)
            {
                _firstPersonMode = false;
            }
            else
            {
                _firstPersonMode = true;
            }
        }
    }
}
