/*
 * Builds and runs the planner's UI Toolkit screen. On enable it instantiates the Browse, Plan,
 * Analyze and Properties templates from serialized VisualTreeAssets, puts each into a named
 * placeholder in the UIDocument root, and wires up their tabs, collapse toggles, sliders and
 * create buttons. User actions leave the class only through the static events declared at the
 * bottom, and MainController delegates flow back in to update the Properties labels and the
 * zoom-closer popup. Page and card switching adds and removes USS classes on scheduled callbacks.
 * The last sub-tab chosen under each top tab is remembered and restored when that tab is reopened,
 * and the setup methods must run in the order OnEnable calls them because later ones read fields
 * that earlier ones fill.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.UIElements;

namespace VirtualGreenPlanner.UI
{
    /// <summary>
    /// A component that sits next to a UIDocument, whose root it reads in OnEnable. It inherits
    /// AddTooltipManipulators, which it uses on the top-level tabs and two collapse toggles.
    /// </summary>
    public class UIControllerUI : UIController
    {
        /// <summary>
        /// Static flag that Update rewrites every frame. It is true while the EventSystem reports
        /// the pointer over a UI object, so any code can read it without a reference to this
        /// component.
        /// </summary>
        public static bool cursorOverUI;

        /// <summary>
        /// Root of the UIDocument. The top-level tabs, the map buttons, the tooltip and the four
        /// page placeholders are all queried from here, and MaximizeMap hides this element as a
        /// whole.
        /// </summary>
        private VisualElement _rootVisualElement;
        /// <summary>
        /// Template instances, each created once and added as a child of its placeholder. Each
        /// setup method queries inside its own instance, so repeated names such as Tab1, Content1
        /// or CollapseToggle in different templates resolve to the right element.
        /// </summary>
        private TemplateContainer _browseLeftContainer;
        private TemplateContainer _planContainer;
        private TemplateContainer _analyzeLeftContainer;
        private TemplateContainer _propertiesTabContainer;
        /// <summary>
        /// Building and tree card instances, found by name among the Plan scroll views' children
        /// after their assets are added. Each holds a Button named Button that raises a create
        /// event with a fixed index.
        /// </summary>
        private TemplateContainer _planResidentialBuilding01Container;
        private TemplateContainer _planResidentialBuilding02Container;
        private TemplateContainer _planResidentialBuilding03Container;
        private TemplateContainer _planServiceBuilding01Container;
        private TemplateContainer _planServiceBuilding02Container;
        private TemplateContainer _planServiceBuilding03Container;
        private TemplateContainer _planTree01Container;
        private TemplateContainer _planTree02Container;
        private TemplateContainer _planTreeAesculusHippocastanumContainer;

        /// <summary>
        /// One controller per tab strip. _rootTabbedMenuController is assigned in both
        /// InstantiateLeftMenu and InstantiateRightMenu, so it ends up holding the instance the
        /// latter creates.
        /// </summary>
        private TabbedMenuController _rootTabbedMenuController;
        private TabbedMenuController _browseLeftTabbedMenuController;
        private TabbedMenuController _planLeftTabbedMenuController;
        private TabbedMenuController _analyzeLeftTabbedMenuController;
        private TabbedMenuController _rightTabbedMenuController;

        /// <summary>
        /// Setup flags. Each Instantiate* method sets its flag as its last step, and OnEnable
        /// checks them, so a disable and re-enable of the same component doesn't instantiate and
        /// insert the templates a second time.
        /// </summary>
        private bool _leftMenuInstantiated = false;
        private bool _rightMenuInstantiated = false;

        //LEFT MENU
        private Label browseTab;
        /// <summary>
        /// TabClicked also reads this flag and ignores a click on the Browse tab while it is false.
        /// planTabInstantiated and analyzeTabInstantiated guard their tabs the same way.
        /// </summary>
        private bool browseTabInstantiated = false;
        
        private Label planTab;
        private bool planTabInstantiated = false;
        
        private Label analyzeTab;
        private bool analyzeTabInstantiated = false;

        //RIGHT MENU
        private bool propertiesTabInstantiated = false;

        //Collapse
        private VisualElement browseLeftElement;
        /// <summary>
        /// Header and body elements of each card, found as LeftElement or RightElement and
        /// BodyElement. The Collapse* handlers add and remove the 'closing' and 'closed' classes on
        /// them.
        /// </summary>
        private VisualElement planElement;
        private VisualElement analyzeLeftElement;
        private VisualElement browseBodyElement;
        private VisualElement planBodyElement;
        private VisualElement analyzeBodyElement;
        private VisualElement propertiesRightElement;
        private VisualElement propertiesRightBodyElement;
        
        //BROWSE
        //Tabs
        private Label yourTab;
        private Label othersTab;
        private Label tab2Tab;
        /// <summary>
        /// tab3Tab and tab4Tab are shared by several setup methods. Each one overwrites them with
        /// its own template's Tab3 and Tab4 only to hide them, so after setup they point at
        /// whichever template assigned them last.
        /// </summary>
        private Label tab3Tab;
        private Label tab4Tab;
        
        //PLAN
        private Label residentialTab;
        private Label servicesTab;
        private Label vegetationTab;
        private Label transportationTab;
        
        //ANALYZE
        private Label seaLevelTab;
        private Label shadowsTab;
        
        //PROPERTIES
        private Label selectionTab;
        private Label sceneTab;
        
        /// <summary>
        /// The sub-tab last clicked under each top tab. The *TabClicked handlers set it, and each
        /// setup method first defaults it to its template's first tab. TabClicked reads it to
        /// decide which content to show when the top tab is opened again.
        /// </summary>
        private Label lastActiveBrowseTab;
        private Label lastActivePlanTab;
        private Label lastActiveAnalyzeTab;

        //Content
        //Browse
        private VisualElement yourContent;
        private VisualElement othersContent;
        //Plan
        private VisualElement residentialContent;
        private VisualElement servicesContent;
        private VisualElement vegetationContent;
        private VisualElement transportationContent;
        //Analyze
        private VisualElement seaLevelContent;
        private VisualElement shadowsContent;
        //Browse
        private VisualElement browseContent;
        private VisualElement planContent;
        private VisualElement analyzeContent;
        //Properties
        private VisualElement selectionContent;
        private VisualElement sceneContent;
        private VisualElement propertiesContent;
        
        //Collapse toggles
        private Toggle browseCollapseToggle;
        private Toggle planCollapseToggle;
        private Toggle analyzeCollapseToggle;
        private Toggle propertiesCollapseToggle;

        //SCROLL VIEWS
        private ScrollView yourPlansScrollView;
        private ScrollView planResidentialScrollView;
        private ScrollView planServicesScrollView;
        private ScrollView planParksScrollView;
        private ScrollView seaLevelScrollView;
        /// <summary>
        /// Float slider from the sea-level item template. Each change whose new value differs from
        /// the previous one is forwarded as metres through changeSeaLevelDelegate.
        /// </summary>
        private Slider seaLevelSlider;
        private ScrollView shadowsScrollView;
        /// <summary>
        /// Int slider from the shadows item template. OnEnable sends its starting value once, and
        /// each later change is sent through ChangeTime.
        /// </summary>
        private SliderInt timeSlider;
        private ScrollView propertiesScrollView;

        //BUTTONS
        //Plan
        private Button createPlanButton;
        private Button createPlanButton02;
        private Button createResidentialAreaButton;
        private Button createServicesAreaButton;
        private Button createGreenAreaButton;
        private Button createTransportNetworkButton;
        //Residential buildings
        private Button createResidentialBuilding01Button;
        private Button createResidentialBuilding02Button;
        private Button createResidentialBuilding03Button;
        //Services buildings
        private Button createServiceBuilding01Button;
        private Button createServiceBuilding02Button;
        private Button createServiceBuilding03Button;
        //Vegetation
        private Button createTree01Button;
        private Button createTree02Button;
        //Analyze
        private Button changeSeaLevelButton;
        private Button changeShadowsButton;
        //Properties
        //Tabs
        private Button propertiesSelectionButton;
        private Button propertiesPlanButton;
        //Map
        private Button _resetLocationButton;
        private Button _firstPersonButton;
        
        //General Info
        private Label propertiesTreesPlantedNumberLabel;
        private Label propertiesSquareMetersBuiltNumberLabel;
        private Label propertiesSelectedObjectNameLabel;
        private Label propertiesSelectedObjectSqmNumberLabel;
        private Label propertiesSelectedAreaSqmLabel;
        private Label propertiesSelectedAreaSqmNumberLabel;
        private Label propertiesSelectedAreaTreesNumberLabel;

        
        /// <summary>
        /// Templates assigned in the Inspector. Each Instantiate() call returns a new
        /// TemplateContainer, so an asset added several times yields independent copies, as
        /// _planItemAsset does on every create click.
        /// </summary>
        [SerializeField] private VisualTreeAsset _browseTabAsset;
        [SerializeField] private VisualTreeAsset _planTabAsset;
        [SerializeField] private VisualTreeAsset _analyzeTabAsset;
        [SerializeField] private VisualTreeAsset _layersTabAsset;
        [SerializeField] private VisualTreeAsset _propertiesTabAsset;
        [SerializeField] private VisualTreeAsset _planItemAsset;
        [SerializeField] private VisualTreeAsset _planResidentialBuilding01Asset;
        [SerializeField] private VisualTreeAsset _planResidentialBuilding02Asset;
        [SerializeField] private VisualTreeAsset _planResidentialBuilding03Asset;
        [SerializeField] private VisualTreeAsset _planServiceBuilding01Asset;
        [SerializeField] private VisualTreeAsset _planServiceBuilding02Asset;
        [SerializeField] private VisualTreeAsset _planServiceBuilding03Asset;
        [SerializeField] private VisualTreeAsset _planTree01Asset;
        [SerializeField] private VisualTreeAsset _planTree02Asset;
        [SerializeField] private VisualTreeAsset _seaLevelItemAsset;
        [SerializeField] private VisualTreeAsset _shadowsItemAsset;

        //Map maximize
        [SerializeField] private GameObject _largeMap;
        private Button _enlargeMapButton;
        /// <summary>
        /// Static copy of the map state: MaximizeMap sets it to true and MinimizeMap to false.
        /// </summary>
        public static bool largeMapMode = false;
    
        //Zoom Closer Popup
        [SerializeField] GameObject _zoomCloserPopup;

        /// <summary>
        /// Runs on every enable. It re-queries and hooks the map buttons and top-level tabs, then
        /// runs each template setup only while its flag is false. The order matters.
        /// InstantiateLeftMenu reads the browse and plan collapse toggles, InstantiatePropertiesTab
        /// registers callbacks on yourTab and othersTab from the Browse template, and the final
        /// ChangeTime call reads timeSlider from the Analyze template. Moving any of these calls
        /// earlier therefore dereferences a null field and throws NullReferenceException.
        /// </summary>
        private void OnEnable() {

            // Requires a UIDocument on the same GameObject; every later query starts from its
            // root.
            _rootVisualElement = GetComponent<UIDocument>().rootVisualElement;
            
            _enlargeMapButton = _rootVisualElement.Q<Button>("EnlargeMapButton");
            _enlargeMapButton.clicked += MaximizeMap;
            
            _resetLocationButton = _rootVisualElement.Q<Button>("ResetLocationButton");
            _resetLocationButton.clicked += ResetLocationMap;
            
            _firstPersonButton = _rootVisualElement.Q<Button>("FirstPersonButton");
            _firstPersonButton.clicked += ToggleFirstPersonFunction;

            browseTab = _rootVisualElement.Q<Label>("BrowseTab");
            planTab = _rootVisualElement.Q<Label>("PlanTab");
            analyzeTab = _rootVisualElement.Q<Label>("AnalyzeTab");
            // The lambdas pass the label itself, so TabClicked can tell the three tabs apart by
            // reference.
            browseTab.RegisterCallback<ClickEvent>(evt => TabClicked(browseTab));
            planTab.RegisterCallback<ClickEvent>(evt => TabClicked(planTab));
            analyzeTab.RegisterCallback<ClickEvent>(evt => TabClicked(analyzeTab));
            
            if (!browseTabInstantiated)
            {
                InstantiateBrowseTab();
            }
            if (!planTabInstantiated)
            {
                InstantiatePlanTab();
            }
            if (!analyzeTabInstantiated)
            {
                InstantiateAnalyzeTab();
            }
            if (!_leftMenuInstantiated)
            {
                InstantiateLeftMenu();
            }
            if (!propertiesTabInstantiated)
            {
                InstantiatePropertiesTab();
            }
            if (!_rightMenuInstantiated)
            {
                InstantiateRightMenu();
            }

            // Hooks MainController's static delegates so counter, popup and selection updates from
            // the scene reach this component. OnDisable removes the same six handlers.
            MainController.treesCounterDelegate += TreesCounter;
            MainController.sqmCounterDelegate += SqmCounter;
            MainController.zoomCloserDelegate += ZoomCloserPopup;
            //PROPERTIES
            MainController.selectObjectDelegate += SelectObject;
            MainController.selectAreaDelegate += SelectArea;
            MainController.selectAreaTreesNumberDelegate += SelectAreaTreesNumber;
            
            // Sends the slider's starting hour once so the scene matches the UI before the user
            // touches the slider. The coroutine delays the event by one frame.
            StartCoroutine(ChangeTime(timeSlider.value));
        }

        private void OnDisable() {
            // Removes the button and MainController handlers that OnEnable adds, so a re-enable
            // holds one of each.
            if (_enlargeMapButton != null)
            {
                _enlargeMapButton.clicked -= MaximizeMap;
                _resetLocationButton.clicked -= ResetLocationMap;
                _firstPersonButton.clicked -= ToggleFirstPersonFunction;
            }

            MainController.treesCounterDelegate -= TreesCounter;
            MainController.sqmCounterDelegate -= SqmCounter;
            MainController.zoomCloserDelegate -= ZoomCloserPopup;
            MainController.selectObjectDelegate -= SelectObject;
            MainController.selectAreaDelegate -= SelectArea;
            MainController.selectAreaTreesNumberDelegate -= SelectAreaTreesNumber;
            
            if (createPlanButton != null)
            {
                createPlanButton.clicked -= () => AddPlanItem();
            }
        }

        /// <summary>
        /// Recomputes cursorOverUI every frame from EventSystem.current, so an EventSystem must
        /// exist in the scene while this component is enabled.
        /// </summary>
        private void Update() {
            if (EventSystem.current.IsPointerOverGameObject())
            {
                cursorOverUI = true;
            }
            else
            {
                cursorOverUI = false;
            }
        }

        /// <summary>
        /// Swaps the whole UI for the large map. Setting display to None takes the root out of
        /// layout and input, the map GameObject is activated, subscribers are told to switch the
        /// map camera to its large render texture, and largeMapMode becomes true.
        /// </summary>
        private void MaximizeMap()
        {
            _rootVisualElement.style.display = DisplayStyle.None;
            _largeMap.SetActive(true);
            switchMapCameraRenderTexture(true);
            largeMapMode = true;
        }
        
        /// <summary>
        /// Public counterpart of the private MaximizeMap, which is reached only through
        /// EnlargeMapButton. It reverses each step, restoring the root with Flex display and
        /// passing false to switchMapCameraRenderTexture.
        /// </summary>
        public void MinimizeMap()
        {
            _largeMap.SetActive(false);
            _rootVisualElement.style.display = DisplayStyle.Flex;
            switchMapCameraRenderTexture(false);
            largeMapMode = false;
        }
        
        /// <summary>
        /// Sets up the top-level tab strip and the tooltip. The uiTooltip element is looked up in
        /// the root, the three top tabs and the browse and plan collapse toggles are appended to
        /// _tooltipList, and the list goes to AddTooltipManipulators. It must run after
        /// InstantiateBrowseTab and InstantiatePlanTab, or the two toggles added here are still
        /// null. Because the flag stops it from running again, the list is filled only once.
        /// </summary>
        private void InstantiateLeftMenu()
        {
            _rootTabbedMenuController = new TabbedMenuController(_rootVisualElement);
            _rootTabbedMenuController.RegisterTabCallbacks();
            
            _tooltip = _rootVisualElement.Q<Tooltip>("uiTooltip");
            _tooltipList.Add(browseTab);
            _tooltipList.Add(planTab);
            _tooltipList.Add(analyzeTab);
            _tooltipList.Add(browseCollapseToggle);
            _tooltipList.Add(planCollapseToggle);
            AddTooltipManipulators(_tooltip, _tooltipList);
            
            _leftMenuInstantiated = true;
        }
        
        /// <summary>
        /// Creates the Browse template, inserts it into BrowseContent, and wires its two visible
        /// sub-tabs, its collapse toggle, its create button and its list's wheel handling.
        /// </summary>
        private void InstantiateBrowseTab()
        {
            _browseLeftContainer = _browseTabAsset.Instantiate();
            // flexGrow 1 lets the instance fill its placeholder instead of shrinking to its
            // content. Every template instance gets the same setting.
            _browseLeftContainer.style.flexGrow = 1;
            _browseLeftTabbedMenuController = new TabbedMenuController(_browseLeftContainer);
            _browseLeftTabbedMenuController.RegisterTabCallbacks();
            
            //BROWSE
            yourTab = _browseLeftContainer.Q<Label>("Tab1");
            yourContent = _browseLeftContainer.Q<VisualElement>("Content1");
            othersTab = _browseLeftContainer.Q<Label>("Tab2");
            othersContent = _browseLeftContainer.Q<VisualElement>("Content2");
            tab3Tab = _browseLeftContainer.Q<Label>("Tab3");
            tab4Tab = _browseLeftContainer.Q<Label>("Tab4");
            // Your plans starts as the remembered sub-tab, so it is what TabClicked shows the
            // first time Browse is opened.
            lastActiveBrowseTab = yourTab;

            
            browseLeftElement = _browseLeftContainer.Q<VisualElement>("LeftElement");
            browseBodyElement = _browseLeftContainer.Q<VisualElement>("BodyElement");
            
            browseContent = _rootVisualElement.Q<VisualElement>("BrowseContent");
            // Adding the instance to BrowseContent is what puts it on screen. The queries above
            // work on the detached instance, but the root-level page switching acts only after
            // this step.
            browseContent.Add(_browseLeftContainer);
            
            //Collapse toggle for browse menu
            browseCollapseToggle = _browseLeftContainer.Q<Toggle>("CollapseToggle");
            browseCollapseToggle.RegisterValueChangedCallback(CollapseBrowseMenu);

            // These handlers only store the choice in lastActiveBrowseTab; BrowseTabClicked
            // changes no classes itself.
            yourTab.RegisterCallback<ClickEvent>(evt => BrowseTabClicked(yourTab));
            othersTab.RegisterCallback<ClickEvent>(evt => BrowseTabClicked(othersTab));
            
            //remove unused tabs
            tab3Tab.style.display = DisplayStyle.None;
            tab4Tab.style.display = DisplayStyle.None;

            
            //Plan
            yourPlansScrollView = _browseLeftContainer.Q<ScrollView>("ScrollView01");
            
            //create button
            createPlanButton = _browseLeftContainer.Q<Button>("CreateButton01");
            // Each click adds one more plan item card to the list.
            createPlanButton.clicked += AddPlanItem;
            createPlanButton02 = _browseLeftContainer.Q<Button>("CreateButton02");
            createPlanButton02.style.display = DisplayStyle.None;

            //limit scroll view scroll behavior
            yourPlansScrollView.RegisterCallback<WheelEvent>((evt) => {
                // Replaces the wheel step with 500 units of vertical offset per unit of wheel
                // delta and pins the horizontal offset to 0. A delta.y of 1 moves the view down
                // 500, and -0.5 moves it up 250. StopPropagation keeps the wheel event from
                // bubbling on to ancestor elements.
                yourPlansScrollView.scrollOffset = new Vector2(0.0f, yourPlansScrollView.scrollOffset.y + (500 * evt.delta.y));
                evt.StopPropagation();
            });

            browseTabInstantiated = true;
        }

        /// <summary>
        /// Creates the Plan template with four sub-tabs and fills its three scroll views with the
        /// residential, service and tree cards. It then finds each card by name and binds its
        /// Button to a create event with a zero-based index. The cards must be added before the
        /// Q&lt;TemplateContainer&gt; lookups, because those lookups search the scroll views'
        /// children.
        /// </summary>
        private void InstantiatePlanTab()
        {
            _planContainer = _planTabAsset.Instantiate();
            _planContainer.style.flexGrow = 1;
            _planLeftTabbedMenuController = new TabbedMenuController(_planContainer);
            _planLeftTabbedMenuController.RegisterTabCallbacks();
            
            //PLAN
            residentialTab = _planContainer.Q<Label>("Tab1");
            residentialContent = _planContainer.Q<VisualElement>("Content1");
            servicesTab = _planContainer.Q<Label>("Tab2");
            servicesContent = _planContainer.Q<VisualElement>("Content2");
            vegetationTab = _planContainer.Q<Label>("Tab3");
            vegetationContent = _planContainer.Q<VisualElement>("Content3");
            transportationTab = _planContainer.Q<Label>("Tab4");
            transportationContent = _planContainer.Q<VisualElement>("Content4");
            // Residential is the default remembered sub-tab for the Plan page.
            lastActivePlanTab = residentialTab;

            planElement = _planContainer.Q<VisualElement>("LeftElement");
            planBodyElement = _planContainer.Q<VisualElement>("BodyElement");
            
            planContent = _rootVisualElement.Q<VisualElement>("PlanContent");
            planContent.Add(_planContainer);
            
            //Collapse toggle for plan menu
            planCollapseToggle = _planContainer.Q<Toggle>("CollapseToggle");
            planCollapseToggle.RegisterValueChangedCallback(CollapsePlanMenu);
            
            residentialTab.RegisterCallback<ClickEvent>(evt => PlanTabClicked(residentialTab));
            servicesTab.RegisterCallback<ClickEvent>(evt => PlanTabClicked(servicesTab));
            vegetationTab.RegisterCallback<ClickEvent>(evt => PlanTabClicked(vegetationTab));
            transportationTab.RegisterCallback<ClickEvent>(evt => PlanTabClicked(transportationTab));
            
            //Plan Elements lists
            planResidentialScrollView = _planContainer.Q<ScrollView>("ScrollView01");
            // The residential cards go in as 01, 02, 03, and the service and tree lists are filled
            // the same way. The lookups below rely on these names existing in the instantiated
            // cards.
            planResidentialScrollView.Add(_planResidentialBuilding01Asset.Instantiate());
            planResidentialScrollView.Add(_planResidentialBuilding02Asset.Instantiate());
            planResidentialScrollView.Add(_planResidentialBuilding03Asset.Instantiate());
            
            
            planServicesScrollView = _planContainer.Q<ScrollView>("ScrollView02");
            planServicesScrollView.Add(_planServiceBuilding01Asset.Instantiate());
            planServicesScrollView.Add(_planServiceBuilding02Asset.Instantiate());
            planServicesScrollView.Add(_planServiceBuilding03Asset.Instantiate());
            
            planParksScrollView = _planContainer.Q<ScrollView>("ScrollView03");
            planParksScrollView.Add(_planTree01Asset.Instantiate());
            planParksScrollView.Add(_planTree02Asset.Instantiate());
            
            //Plan create buttons
            createResidentialAreaButton = _planContainer.Q<Button>("CreateButton01");
            // The area buttons pass fixed codes through the Create*Area methods: residential 0,
            // services 1, green 2.
            createResidentialAreaButton.clicked += CreateResidentialArea;
            createServicesAreaButton = _planContainer.Q<Button>("CreateButton02");
            createServicesAreaButton.clicked += CreateServicesArea;
            createGreenAreaButton = _planContainer.Q<Button>("CreateButton03");
            createGreenAreaButton.clicked += CreateGreenArea;
            createTransportNetworkButton = _planContainer.Q<Button>("CreateButton04");
            // The transport network button is hidden and gets no click handler here.
            createTransportNetworkButton.style.display = DisplayStyle.None;
            
            //Plan create trees & buildings buttons
            //Residential
            _planResidentialBuilding01Container = planResidentialScrollView.Q<TemplateContainer>("PlanResidentialBuilding01");
            createResidentialBuilding01Button = _planResidentialBuilding01Container.Q<Button>("Button");
            // Each lambda captures a constant index: building 01 sends 0, 02 sends 1, 03 sends 2.
            // Service buildings follow the same scheme, and trees use 0 and 1.
            createResidentialBuilding01Button.clicked += () => CreateResidentialBuilding(0);
            
            _planResidentialBuilding02Container =
                planResidentialScrollView.Q<TemplateContainer>("PlanResidentialBuilding02");
            createResidentialBuilding02Button = _planResidentialBuilding02Container.Q<Button>("Button");
            createResidentialBuilding02Button.clicked += () => CreateResidentialBuilding(1);
            
            _planResidentialBuilding03Container =
                planResidentialScrollView.Q<TemplateContainer>("PlanResidentialBuilding03");
            createResidentialBuilding03Button = _planResidentialBuilding03Container.Q<Button>("Button");
            createResidentialBuilding03Button.clicked += () => CreateResidentialBuilding(2);
            
            //Services
            _planServiceBuilding01Container = planServicesScrollView.Q<TemplateContainer>("PlanServiceBuilding01");
            createServiceBuilding01Button = _planServiceBuilding01Container.Q<Button>("Button");
            createServiceBuilding01Button.clicked += () => CreateServiceBuilding(0);
            
            _planServiceBuilding02Container =
                planServicesScrollView.Q<TemplateContainer>("PlanServiceBuilding02");
            createServiceBuilding02Button = _planServiceBuilding02Container.Q<Button>("Button");
            createServiceBuilding02Button.clicked += () => CreateServiceBuilding(1);

            _planServiceBuilding03Container =
                planServicesScrollView.Q<TemplateContainer>("PlanServiceBuilding03");
            createServiceBuilding03Button = _planServiceBuilding03Container.Q<Button>("Button");
            createServiceBuilding03Button.clicked += () => CreateServiceBuilding(2);

            //Vegetation
            _planTree01Container = planParksScrollView.Q<TemplateContainer>("PlanTree01");
            createTree01Button = _planTree01Container.Q<Button>("Button");
            createTree01Button.clicked += () => CreateTree(0);
            
            _planTree02Container = planParksScrollView.Q<TemplateContainer>("PlanTree02");
            createTree02Button = _planTree02Container.Q<Button>("Button");
            createTree02Button.clicked += () => CreateTree(1);
            
            //limit scroll view scroll behavior
            planResidentialScrollView.RegisterCallback<WheelEvent>((evt) => {
                // Same 500-units-per-delta wheel handling as the Browse list, applied only to the
                // residential list. The services and trees lists keep the ScrollView's default
                // wheel behaviour.
                planResidentialScrollView.scrollOffset = new Vector2(0.0f, planResidentialScrollView.scrollOffset.y + (500 * evt.delta.y));
                evt.StopPropagation();
            });
            
            planTabInstantiated = true;
        }

        /// <summary>
        /// Creates the Analyze template with sea-level and shadows sub-tabs and hides its extra
        /// tabs and both create buttons. It adds one item template to each scroll view, then
        /// queries the sliders from those items, so the Add calls must come first.
        /// </summary>
        private void InstantiateAnalyzeTab()
        {
            _analyzeLeftContainer = _analyzeTabAsset.Instantiate();
            _analyzeLeftContainer.style.flexGrow = 1;
            _analyzeLeftTabbedMenuController = new TabbedMenuController(_analyzeLeftContainer);
            _analyzeLeftTabbedMenuController.RegisterTabCallbacks();
            
            //ANALYZE
            seaLevelTab = _analyzeLeftContainer.Q<Label>("Tab1");
            seaLevelContent = _analyzeLeftContainer.Q<VisualElement>("Content1");
            shadowsTab = _analyzeLeftContainer.Q<Label>("Tab2");
            shadowsContent = _analyzeLeftContainer.Q<VisualElement>("Content2");
            tab3Tab = _analyzeLeftContainer.Q<Label>("Tab3");
            tab4Tab = _analyzeLeftContainer.Q<Label>("Tab4");
            // Sea level is the default remembered sub-tab for the Analyze page.
            lastActiveAnalyzeTab = seaLevelTab;

            analyzeLeftElement = _analyzeLeftContainer.Q<VisualElement>("LeftElement");
            analyzeBodyElement = _analyzeLeftContainer.Q<VisualElement>("BodyElement");
            
            analyzeContent = _rootVisualElement.Q<VisualElement>("AnalyzeContent");
            analyzeContent.Add(_analyzeLeftContainer);
            
            //Collapse toggle for analyze menu
            analyzeCollapseToggle = _analyzeLeftContainer.Q<Toggle>("CollapseToggle");
            analyzeCollapseToggle.RegisterValueChangedCallback(CollapseAnalyzeMenu);
            
            seaLevelTab.RegisterCallback<ClickEvent>(evt => AnalyzeTabClicked(seaLevelTab));
            shadowsTab.RegisterCallback<ClickEvent>(evt => AnalyzeTabClicked(shadowsTab));
            
            //remove unused tabs
            tab3Tab.style.display = DisplayStyle.None;
            tab4Tab.style.display = DisplayStyle.None;
            
            //Analyze & Properties
            seaLevelScrollView = _analyzeLeftContainer.Q<ScrollView>("ScrollView01");
            shadowsScrollView = _analyzeLeftContainer.Q<ScrollView>("ScrollView02");

            changeSeaLevelButton = _analyzeLeftContainer.Q<Button>("CreateButton01");
            changeSeaLevelButton.style.display = DisplayStyle.None;
            
            changeShadowsButton = _analyzeLeftContainer.Q<Button>("CreateButton02");
            changeShadowsButton.style.display = DisplayStyle.None;

            // Must come before the SeaLevelSlider query below, which searches this item's elements
            // inside the scroll view.
            seaLevelScrollView.Add(_seaLevelItemAsset.Instantiate());
            
            seaLevelSlider = seaLevelScrollView.Q<Slider>("SeaLevelSlider");
            // The equality check drops change events whose new and previous values are the same,
            // so only real moves reach ChangeSeaLevel.
            seaLevelSlider.RegisterValueChangedCallback(v => {
                if (v.newValue != v.previousValue)
                {
                    ChangeSeaLevel(v.newValue);
                }
            });
            
            shadowsScrollView.Add(_shadowsItemAsset.Instantiate());
            
            timeSlider = shadowsScrollView.Q<SliderInt>("TimeSlider");
            timeSlider.RegisterValueChangedCallback(v => {
                if (v.newValue != v.previousValue)
                {
                    // Each change starts its own coroutine, so several quick moves produce several
                    // events, each delayed by one frame.
                    StartCoroutine(ChangeTime(v.newValue));
                }
            });

            analyzeTabInstantiated = true;
        }
        
        /// <summary>
        /// Builds a TabbedMenuController over the whole document root, registers its callbacks and
        /// marks the right menu as set up. It assigns the same field that InstantiateLeftMenu set.
        /// </summary>
        private void InstantiateRightMenu()
        {
            _rootTabbedMenuController = new TabbedMenuController(_rootVisualElement);
            _rootTabbedMenuController.RegisterTabCallbacks();
            
            _rightMenuInstantiated = true;
        }

        /// <summary>
        /// Creates the Properties template inside PropertiesContent, hides its third tab and both
        /// create buttons, and caches the labels that the MainController callbacks write to. Its
        /// registrations on yourTab and othersTab need InstantiateBrowseTab to have run first;
        /// otherwise those fields are null.
        /// </summary>
        private void InstantiatePropertiesTab()
        {
            _propertiesTabContainer = _propertiesTabAsset.Instantiate();
            _propertiesTabContainer.style.flexGrow = 1;
            _rightTabbedMenuController = new TabbedMenuController(_propertiesTabContainer);
            _rightTabbedMenuController.RegisterTabCallbacks();

            //Properties
            selectionTab = _propertiesTabContainer.Q<Label>("Tab1");
            selectionContent = _propertiesTabContainer.Q<VisualElement>("Content1");
            sceneTab = _propertiesTabContainer.Q<Label>("Tab2");
            sceneContent = _propertiesTabContainer.Q<VisualElement>("Content2");
            
            tab3Tab = _propertiesTabContainer.Q<Label>("Tab3");
            
            propertiesRightElement = _propertiesTabContainer.Q<VisualElement>("RightElement");
            // The Properties card uses RightElement as its header, where the left-side templates
            // use LeftElement. CollapsePropertiesMenu acts on this element.
            propertiesRightBodyElement = _propertiesTabContainer.Q<VisualElement>("BodyElement");
            
            propertiesContent = _rootVisualElement.Q<VisualElement>("PropertiesContent");
            propertiesContent.Add(_propertiesTabContainer);
            
            //Collapse toggle for properties menu
            propertiesCollapseToggle = _propertiesTabContainer.Q<Toggle>("CollapseToggle");
            propertiesCollapseToggle.RegisterValueChangedCallback(CollapsePropertiesMenu);
            
            yourTab.RegisterCallback<ClickEvent>(evt => BrowseTabClicked(yourTab));
            othersTab.RegisterCallback<ClickEvent>(evt => BrowseTabClicked(othersTab));
            
            //remove unused tabs
            tab3Tab.style.display = DisplayStyle.None;
            
            //Properties general tab
            propertiesSelectionButton = _propertiesTabContainer.Q<Button>("CreateButton01");
            propertiesSelectionButton.style.display = DisplayStyle.None;

            propertiesPlanButton = _propertiesTabContainer.Q<Button>("CreateButton02");
            propertiesPlanButton.style.display = DisplayStyle.None;

            // TreesCounter and SqmCounter read these two labels' current text as their running
            // totals, so the text in the template is the starting value. Text that isn't an
            // integer makes the counters log a message and change nothing.
            propertiesTreesPlantedNumberLabel = _propertiesTabContainer.Q<Label>("TreesPlantedNumberLabel");
            propertiesSquareMetersBuiltNumberLabel = _propertiesTabContainer.Q<Label>("SquareMetersBuiltNumberLabel");
            propertiesSelectedObjectNameLabel = _propertiesTabContainer.Q<Label>("SelectedObjectNameLabel");
            propertiesSelectedObjectSqmNumberLabel = _propertiesTabContainer.Q<Label>("SelectedObjectSqmNumberLabel");
            propertiesSelectedAreaSqmLabel = _propertiesTabContainer.Q<Label>("SelectedAreaSqmLabel");
            propertiesSelectedAreaSqmNumberLabel = _propertiesTabContainer.Q<Label>("SelectedAreaSqmNumberLabel");
            propertiesSelectedAreaTreesNumberLabel = _propertiesTabContainer.Q<Label>("SelectedAreaTreesNumberLabel");
            
            propertiesTabInstantiated = true;
        }

        /// <summary>
        /// Switches the top-level page. It marks the clicked tab with 'vgp-currentlySelectedTab'
        /// and clears that class from the other two, shows the tab's page by removing
        /// 'vgp-unselectedContent' and hides the other two pages by adding it. It then restores the
        /// remembered sub-tab the same way. For example, with lastActivePlanTab equal to
        /// vegetationTab, clicking Plan shows vegetationContent and hides residential, services and
        /// transportation. Every change is scheduled 100 ms later on the element's own scheduler,
        /// so the changes apply at about the same time after the delay. A click on a page whose
        /// setup flag is false does nothing.
        /// </summary>
        private void TabClicked(Label tab)
        {
            if (tab == browseTab&&browseTabInstantiated)
            {
                browseContent.schedule.Execute(() =>
                {
                    browseContent.RemoveFromClassList("vgp-unselectedContent");
                }).StartingIn(100);
                
                planTab.schedule.Execute(() => {
                    planTab.RemoveFromClassList("vgp-currentlySelectedTab");
                }).StartingIn(100);
                browseTab.schedule.Execute(() => {
                    browseTab.AddToClassList("vgp-currentlySelectedTab");
                }).StartingIn(100);
                analyzeTab.schedule.Execute(() => {
                    analyzeTab.RemoveFromClassList("vgp-currentlySelectedTab");
                }).StartingIn(100);
                
                planContent.schedule.Execute(() =>
                {
                    planContent.AddToClassList("vgp-unselectedContent");
                }).StartingIn(100);
                analyzeContent.schedule.Execute(() =>
                {
                    analyzeContent.AddToClassList("vgp-unselectedContent");
                }).StartingIn(100);
                
                // Only yourTab and othersTab are checked, matching the two Browse sub-tabs left
                // visible.
                if (lastActiveBrowseTab == yourTab)
                {
                    yourContent.schedule.Execute(() =>
                    {
                        yourContent.RemoveFromClassList("vgp-unselectedContent");
                    }).StartingIn(100);
                    
                    othersTab.schedule.Execute(() => {
                        othersTab.RemoveFromClassList("vgp-currentlySelectedTab");
                    }).StartingIn(100);
                    yourTab.schedule.Execute(() => {
                        yourTab.AddToClassList("vgp-currentlySelectedTab");
                    }).StartingIn(100);
                    
                    othersContent.schedule.Execute(() =>
                    {
                        othersContent.AddToClassList("vgp-unselectedContent");
                    }).StartingIn(100);
                } 
                else if (lastActiveBrowseTab == othersTab)
                {
                    othersContent.schedule.Execute(() =>
                    {
                        othersContent.RemoveFromClassList("vgp-unselectedContent");
                    }).StartingIn(100);
                    
                    yourTab.schedule.Execute(() => {
                        yourTab.RemoveFromClassList("vgp-currentlySelectedTab");
                    }).StartingIn(100);
                    othersTab.schedule.Execute(() => {
                        othersTab.AddToClassList("vgp-currentlySelectedTab");
                    }).StartingIn(100);
                    
                    yourContent.schedule.Execute(() =>
                    {
                        yourContent.AddToClassList("vgp-unselectedContent");
                    }).StartingIn(100);
                }
            } 
            else if (tab == planTab&&planTabInstantiated)
            {
                
                planContent.schedule.Execute(() =>
                {
                    planContent.RemoveFromClassList("vgp-unselectedContent");
                }).StartingIn(100);
                
                browseTab.schedule.Execute(() => {
                    browseTab.RemoveFromClassList("vgp-currentlySelectedTab");
                }).StartingIn(100);
                planTab.schedule.Execute(() => {
                    planTab.AddToClassList("vgp-currentlySelectedTab");
                }).StartingIn(100);
                analyzeTab.schedule.Execute(() => {
                    analyzeTab.RemoveFromClassList("vgp-currentlySelectedTab");
                }).StartingIn(100);
                
                browseContent.schedule.Execute(() =>
                {
                    browseContent.AddToClassList("vgp-unselectedContent");
                }).StartingIn(100);
                analyzeContent.schedule.Execute(() =>
                {
                    analyzeContent.AddToClassList("vgp-unselectedContent");
                }).StartingIn(100);
                
                // Each branch sets all four sub-tabs and all four contents, so the result doesn't
                // depend on the classes the page had before.
                if (lastActivePlanTab == residentialTab)
                {
                    residentialContent.schedule.Execute(() =>
                    {
                        residentialContent.RemoveFromClassList("vgp-unselectedContent");
                    }).StartingIn(100);
                    
                    servicesTab.schedule.Execute(() => {
                        servicesTab.RemoveFromClassList("vgp-currentlySelectedTab");
                    }).StartingIn(100);
                    
                    vegetationTab.schedule.Execute(() => {
                        vegetationTab.RemoveFromClassList("vgp-currentlySelectedTab");
                    }).StartingIn(100);
                    transportationTab.schedule.Execute(() => {
                        transportationTab.RemoveFromClassList("vgp-currentlySelectedTab");
                    }).StartingIn(100);
                    residentialTab.schedule.Execute(() => {
                        residentialTab.AddToClassList("vgp-currentlySelectedTab");
                    }).StartingIn(100);
                    
                    vegetationContent.schedule.Execute(() =>
                    {
                        vegetationContent.AddToClassList("vgp-unselectedContent");
                    }).StartingIn(100);
                    servicesContent.schedule.Execute(() =>
                    {
                        servicesContent.AddToClassList("vgp-unselectedContent");
                    }).StartingIn(100);
                    transportationContent.schedule.Execute(() =>
                    {
                        transportationContent.AddToClassList("vgp-unselectedContent");
                    }).StartingIn(100);
                } 
                else if (lastActivePlanTab == vegetationTab)
                {
                    vegetationContent.schedule.Execute(() =>
                    {
                        vegetationContent.RemoveFromClassList("vgp-unselectedContent");
                    }).StartingIn(100);
                    
                    residentialTab.schedule.Execute(() => {
                        residentialTab.RemoveFromClassList("vgp-currentlySelectedTab");
                    }).StartingIn(100);
                    servicesTab.schedule.Execute(() => {
                        servicesTab.RemoveFromClassList("vgp-currentlySelectedTab");
                    }).StartingIn(100);
                    vegetationTab.schedule.Execute(() => {
                        vegetationTab.AddToClassList("vgp-currentlySelectedTab");
                    }).StartingIn(100);
                    transportationTab.schedule.Execute(() => {
                        transportationTab.RemoveFromClassList("vgp-currentlySelectedTab");
                    }).StartingIn(100);
                    
                    residentialContent.schedule.Execute(() =>
                    {
                        residentialContent.AddToClassList("vgp-unselectedContent");
                    }).StartingIn(100);
                    servicesContent.schedule.Execute(() =>
                    {
                        servicesContent.AddToClassList("vgp-unselectedContent");
                    }).StartingIn(100);
                    transportationContent.schedule.Execute(() =>
                    {
                        transportationContent.AddToClassList("vgp-unselectedContent");
                    }).StartingIn(100);
                }
                else if (lastActivePlanTab == servicesTab)
                {
                    servicesContent.schedule.Execute(() =>
                    {
                        servicesContent.RemoveFromClassList("vgp-unselectedContent");
                    }).StartingIn(100);
                    
                    residentialTab.schedule.Execute(() => {
                        residentialTab.RemoveFromClassList("vgp-currentlySelectedTab");
                    }).StartingIn(100);
                    servicesTab.schedule.Execute(() => {
                        servicesTab.AddToClassList("vgp-currentlySelectedTab");
                    }).StartingIn(100);
                    vegetationTab.schedule.Execute(() => {
                        vegetationTab.RemoveFromClassList("vgp-currentlySelectedTab");
                    }).StartingIn(100);
                    transportationTab.schedule.Execute(() => {
                        transportationTab.RemoveFromClassList("vgp-currentlySelectedTab");
                    }).StartingIn(100);
                    
                    residentialContent.schedule.Execute(() =>
                    {
                        residentialContent.AddToClassList("vgp-unselectedContent");
                    }).StartingIn(100);
                    vegetationContent.schedule.Execute(() =>
                    {
                        vegetationContent.AddToClassList("vgp-unselectedContent");
                    }).StartingIn(100);
                    transportationContent.schedule.Execute(() =>
                    {
                        transportationContent.AddToClassList("vgp-unselectedContent");
                    }).StartingIn(100);
                }
                else if (lastActivePlanTab == transportationTab)
                {
                    transportationContent.schedule.Execute(() =>
                    {
                        transportationContent.RemoveFromClassList("vgp-unselectedContent");
                    }).StartingIn(100);
                    
                    residentialTab.schedule.Execute(() => {
                        residentialTab.RemoveFromClassList("vgp-currentlySelectedTab");
                    }).StartingIn(100);
                    servicesTab.schedule.Execute(() => {
                        servicesTab.RemoveFromClassList("vgp-currentlySelectedTab");
                    }).StartingIn(100);
                    vegetationTab.schedule.Execute(() => {
                        vegetationTab.RemoveFromClassList("vgp-currentlySelectedTab");
                    }).StartingIn(100);
                    transportationTab.schedule.Execute(() => {
                        transportationTab.AddToClassList("vgp-currentlySelectedTab");
                    }).StartingIn(100);
                    
                    residentialContent.schedule.Execute(() =>
                    {
                        residentialContent.AddToClassList("vgp-unselectedContent");
                    }).StartingIn(100);
                    servicesContent.schedule.Execute(() =>
                    {
                        servicesContent.AddToClassList("vgp-unselectedContent");
                    }).StartingIn(100);
                    vegetationContent.schedule.Execute(() =>
                    {
                        vegetationContent.AddToClassList("vgp-unselectedContent");
                    }).StartingIn(100);
                }
            }
            else if (tab == analyzeTab&&analyzeTabInstantiated)
            {
                analyzeContent.schedule.Execute(() =>
                {
                    analyzeContent.RemoveFromClassList("vgp-unselectedContent");
                }).StartingIn(100);
                
                browseContent.schedule.Execute(() =>
                {
                    browseContent.AddToClassList("vgp-unselectedContent");
                }).StartingIn(100);
                planContent.schedule.Execute(() =>
                {
                    planContent.AddToClassList("vgp-unselectedContent");
                }).StartingIn(100);
                
                analyzeTab.schedule.Execute(() => {
                    analyzeTab.AddToClassList("vgp-currentlySelectedTab");
                }).StartingIn(100);
                browseTab.schedule.Execute(() => {
                    browseTab.RemoveFromClassList("vgp-currentlySelectedTab");
                }).StartingIn(100);
                planTab.schedule.Execute(() => {
                    planTab.RemoveFromClassList("vgp-currentlySelectedTab");
                }).StartingIn(100);
                
                // Only the two Analyze sub-tabs that stay visible are handled, as on the Browse
                // page.
                if (lastActiveAnalyzeTab == seaLevelTab)
                {
                    seaLevelContent.schedule.Execute(() =>
                    {
                        seaLevelContent.RemoveFromClassList("vgp-unselectedContent");
                    }).StartingIn(100);
                    
                    shadowsTab.schedule.Execute(() => {
                        shadowsTab.RemoveFromClassList("vgp-currentlySelectedTab");
                    }).StartingIn(100);
                    seaLevelTab.schedule.Execute(() => {
                        seaLevelTab.AddToClassList("vgp-currentlySelectedTab");
                    }).StartingIn(100);
                    
                    shadowsContent.schedule.Execute(() =>
                    {
                        shadowsContent.AddToClassList("vgp-unselectedContent");
                    }).StartingIn(100);
                } 
                else if (lastActiveAnalyzeTab == shadowsTab)
                {
                    shadowsContent.schedule.Execute(() =>
                    {
                        shadowsContent.RemoveFromClassList("vgp-unselectedContent");
                    }).StartingIn(100);
                    
                    seaLevelTab.schedule.Execute(() => {
                        seaLevelTab.RemoveFromClassList("vgp-currentlySelectedTab");
                    }).StartingIn(100);
                    shadowsTab.schedule.Execute(() => {
                        shadowsTab.AddToClassList("vgp-currentlySelectedTab");
                    }).StartingIn(100);
                    
                    seaLevelContent.schedule.Execute(() =>
                    {
                        seaLevelContent.AddToClassList("vgp-unselectedContent");
                    }).StartingIn(100);
                }
            }
        }

        /// <summary>
        /// Records the chosen sub-tab for TabClicked. A label that is neither yourTab nor othersTab
        /// leaves the previous choice in place.
        /// </summary>
        private void BrowseTabClicked(Label tab)
        {
            if (tab == yourTab)
            {
                lastActiveBrowseTab = yourTab;
            } 
            else if (tab == othersTab)
            {
                lastActiveBrowseTab = othersTab;
            }
        }

        /// <summary>
        /// Records which of the four Plan sub-tabs was clicked, for TabClicked to restore. Any
        /// other label leaves lastActivePlanTab unchanged.
        /// </summary>
        private void PlanTabClicked(Label tab)
        {
            if (tab == residentialTab)
            {
                lastActivePlanTab = residentialTab;
            } 
            else if (tab == servicesTab)
            {
                lastActivePlanTab = servicesTab;
            } 
            else if (tab == vegetationTab)
            {
                lastActivePlanTab = vegetationTab;
            } 
            else if (tab == transportationTab)
            {
                lastActivePlanTab = transportationTab;
            }
        }
        
        /// <summary>
        /// Records the Analyze sub-tab choice the same way; any other label keeps the previous one.
        /// </summary>
        private void AnalyzeTabClicked(Label tab)
        {
            if (tab == seaLevelTab)
            {
                lastActiveAnalyzeTab = seaLevelTab;
            }
            else if (tab == shadowsTab)
            {
                lastActiveAnalyzeTab = shadowsTab;
            }
        }

        /// <summary>
        /// Instantiates a new plan item card and appends it at the end of yourPlansScrollView.
        /// Nothing is stored or sent to other code.
        /// </summary>
        private void AddPlanItem()
        {
            yourPlansScrollView.Add(_planItemAsset.Instantiate());
        }
        
        private void CreateResidentialArea()
        {
            // Sends area code 0. CreateServicesArea sends 1 and CreateGreenArea sends 2 through
            // the same event.
            createAreaDelegate(0);
        }
        
        private void CreateServicesArea()
        {
            createAreaDelegate(1);
        }
        
        private void CreateGreenArea()
        {
            createAreaDelegate(2);
        }

        private void CreateTransportNetwork()
        {
            // Sends transport network type 0 through createTransportNetworkDelegate.
            createTransportNetworkDelegate(0);
        }

        private void CreateResidentialBuilding(int residentialBuildingType)
        {
            // Passes the index bound to the clicked card's button straight to the static event.
            // Service buildings and trees do the same below.
            createResidentialBuildingDelegate(residentialBuildingType);
        }
        
        private void CreateServiceBuilding(int serviceBuildingType)
        {
            createServiceBuildingDelegate(serviceBuildingType);
        }
        
        private void CreateTree(int treeType)
        {
            createTreeDelegate(treeType);
        }

        private void ChangeSeaLevel(float meters)
        {
            // Forwards the slider value unchanged as metres.
            changeSeaLevelDelegate(meters);
        }

        /// <summary>
        /// yield return null suspends the coroutine until the next frame, so changeTimeDelegate
        /// fires one frame after the call. For the call in OnEnable, this means the first event
        /// goes out after the rest of that frame's startup callbacks have run.
        /// </summary>
        private IEnumerator ChangeTime(int hours)
        {
            yield return null;
            changeTimeDelegate(hours);
        }

        /// <summary>
        /// Keeps the running total only in the label's text: it parses the text, adds the delta and
        /// writes the sum back. For example, text 12 with trees 3 gives 15, and a later trees -2
        /// gives 13. If the text doesn't parse as an int, the label stays as it was and a message
        /// is logged.
        /// </summary>
        private void TreesCounter(int trees)
        {
            int result;
            bool parsed = int.TryParse(propertiesTreesPlantedNumberLabel.text, out result);
        
            if (parsed)
            {
                propertiesTreesPlantedNumberLabel.text = (result + trees).ToString();
            } else
            {
                Debug.Log("Not a valid int");
            }
        }
        
        /// <summary>
        /// Same parse, add and write-back scheme as TreesCounter, for square metres built. For
        /// example, 2400 followed by a call with 5200 shows 7600.
        /// </summary>
        private void SqmCounter(int sqm)
        {
            int result;
            bool parsed = int.TryParse(propertiesSquareMetersBuiltNumberLabel.text, out result);
        
            if (parsed)
            {
                propertiesSquareMetersBuiltNumberLabel.text = (result + sqm).ToString();
            } else
            {
                Debug.Log("Not a valid int");
            }
        }

        /// <summary>
        /// Shows the popup when MainController sends true and hides it when it sends false.
        /// </summary>
        private void ZoomCloserPopup(bool isActive)
        {
            _zoomCloserPopup.SetActive(isActive);
        }
        
        //Collapse Card Menus
        private void CollapseBrowseMenu(ChangeEvent<bool> evt)
        {
            // Collapsing happens in two stages. On the header, 'closing' is added on the next
            // scheduler tick; after 50 ms it is removed and 'closed' is added to the header, and
            // 'closed' is also added to the body, giving a 50 ms window in which the 'closing'
            // styles apply. The else branch runs when the toggle goes from true to false and
            // removes 'closed' from both elements at once, with no intermediate stage.
            if (evt.newValue == true)
            {
                browseLeftElement.schedule.Execute(() =>
                {
                    browseLeftElement.AddToClassList("closing");
                });

                browseLeftElement.schedule.Execute(() =>
                {
                    browseLeftElement.RemoveFromClassList("closing");
                }).StartingIn(50);
                browseLeftElement.schedule.Execute(() =>
                {
                    browseLeftElement.AddToClassList("closed");
                }).StartingIn(50);

                
                browseBodyElement.schedule.Execute(() =>
                {
                    browseBodyElement.AddToClassList("closed");
                }).StartingIn(50);            
            } else if (evt.previousValue == true)
            {
                browseLeftElement.schedule.Execute(() =>
                {
                    browseLeftElement.RemoveFromClassList("closed");
                });
                browseBodyElement.schedule.Execute(() =>
                {
                    browseBodyElement.RemoveFromClassList("closed");
                });
            }
        }
        
        /// <summary>
        /// Same two-stage collapse and one-step expand as CollapseBrowseMenu, applied to the Plan
        /// card's header and body.
        /// </summary>
        private void CollapsePlanMenu(ChangeEvent<bool> evt)
        {
            if (evt.newValue == true)
            {
                planElement.schedule.Execute(() =>
                {
                    planElement.AddToClassList("closing");
                });

                planElement.schedule.Execute(() =>
                {
                    planElement.RemoveFromClassList("closing");
                }).StartingIn(50);
                planElement.schedule.Execute(() =>
                {
                    planElement.AddToClassList("closed");
                }).StartingIn(50);

                planBodyElement.schedule.Execute(() =>
                {
                    planBodyElement.AddToClassList("closed");
                }).StartingIn(50);
            } else if (evt.previousValue == true)
            {
                planElement.schedule.Execute(() =>
                {
                    planElement.RemoveFromClassList("closed");
                });
                
                planBodyElement.schedule.Execute(() =>
                {
                    planBodyElement.RemoveFromClassList("closed");
                });
            }
        }
        
        /// <summary>
        /// Same collapse and expand sequence, applied to the Analyze card's header and body.
        /// </summary>
        private void CollapseAnalyzeMenu(ChangeEvent<bool> evt)
        {
            if (evt.newValue == true)
            {
                analyzeLeftElement.schedule.Execute(() =>
                {
                    analyzeLeftElement.AddToClassList("closing");
                });

                analyzeLeftElement.schedule.Execute(() =>
                {
                    analyzeLeftElement.RemoveFromClassList("closing");
                }).StartingIn(50);
                analyzeLeftElement.schedule.Execute(() =>
                {
                    analyzeLeftElement.AddToClassList("closed");
                }).StartingIn(50);

                analyzeBodyElement.schedule.Execute(() =>
                {
                    analyzeBodyElement.AddToClassList("closed");
                }).StartingIn(50);      
            } else if (evt.previousValue == true)
            {
                analyzeLeftElement.schedule.Execute(() =>
                {
                    analyzeLeftElement.RemoveFromClassList("closed");
                });
                
                analyzeBodyElement.schedule.Execute(() =>
                {
                    analyzeBodyElement.RemoveFromClassList("closed");
                });
            }
        }
        
        /// <summary>
        /// Same sequence for the Properties card, which uses its RightElement header together with
        /// its body.
        /// </summary>
        private void CollapsePropertiesMenu(ChangeEvent<bool> evt)
        {
            if (evt.newValue == true)
            {
                propertiesRightElement.schedule.Execute(() =>
                {
                    propertiesRightElement.AddToClassList("closing");
                });
                propertiesRightElement.schedule.Execute(() =>
                {
                    propertiesRightElement.RemoveFromClassList("closing");
                }).StartingIn(50);
                propertiesRightElement.schedule.Execute(() =>
                {
                    propertiesRightElement.AddToClassList("closed");
                }).StartingIn(50);
                propertiesRightBodyElement.schedule.Execute(() =>
                {
                    propertiesRightBodyElement.AddToClassList("closed");
                }).StartingIn(50);
            } else if (evt.previousValue == true)
            {
                propertiesRightElement.schedule.Execute(() =>
                {
                    propertiesRightElement.RemoveFromClassList("closed");
                });
                propertiesRightBodyElement.schedule.Execute(() =>
                {
                    propertiesRightBodyElement.RemoveFromClassList("closed");
                });
            }
        }


        /// <summary>
        /// Relays the ResetLocationButton click to resetLocation subscribers; this class keeps no
        /// map position itself.
        /// </summary>
        private void ResetLocationMap()
        {
            resetLocation();
        }
        
        /// <summary>
        /// Relays the FirstPersonButton click to toggleFirstPerson subscribers. Whether
        /// first-person mode is on is tracked by whatever handles the event, not here.
        /// </summary>
        private void ToggleFirstPersonFunction()
        {
            toggleFirstPerson();
        }

        /// <summary>
        /// Maps the selected object's name to a display name and a square-metre figure. These names
        /// carry the '(Clone)' suffix that Unity gives to Instantiate copies, so only names ending
        /// that way match a branch. Residential buildings get a fixed area, for example
        /// BuildingPrefab02 gives 5200, trees get 0, and the three service buildings get 'unknown'.
        /// Any other name is shown as it is, with 'unknown' as the area.
        /// </summary>
        private void SelectObject(string selectedObject)
        {
            if (selectedObject == "BuildingPrefab01(Clone)")
            {
                propertiesSelectedObjectNameLabel.text = "Small apartment building, 6 storeys";
                propertiesSelectedObjectSqmNumberLabel.text = "2400";
            }
            else if (selectedObject == "BuildingPrefab02(Clone)")
            {
                    propertiesSelectedObjectNameLabel.text = "Tower building, 13 storeys";
                    propertiesSelectedObjectSqmNumberLabel.text = "5200";
            }
            else if (selectedObject == "BuildingPrefab03(Clone)")
            {
                propertiesSelectedObjectNameLabel.text = "Large apartment building, 6 storeys";
                propertiesSelectedObjectSqmNumberLabel.text = "4320";
            }
            else if (selectedObject == "KindergartenPrefab01(Clone)")
            {
                propertiesSelectedObjectNameLabel.text = "Kindergarten";
                propertiesSelectedObjectSqmNumberLabel.text = "unknown";
            }
            else if (selectedObject == "ParkingBuilding01(Clone)")
            {
                propertiesSelectedObjectNameLabel.text = "Parking garage";
                propertiesSelectedObjectSqmNumberLabel.text = "unknown";
            }
            else if (selectedObject == "SchoolPrefab01(Clone)")
            {
                propertiesSelectedObjectNameLabel.text = "School";
                propertiesSelectedObjectSqmNumberLabel.text = "unknown";
            }
            else if (selectedObject == "V_Pinus sylvestris(Clone)")
            {
                propertiesSelectedObjectNameLabel.text = "Pine tree";
                propertiesSelectedObjectSqmNumberLabel.text = "0";
            }
            else if (selectedObject == "V_Tilia x europaea(Clone)")
            {
                propertiesSelectedObjectNameLabel.text = "Linden tree";
                propertiesSelectedObjectSqmNumberLabel.text = "0";
            }
            else
            {
                propertiesSelectedObjectNameLabel.text = selectedObject;
                propertiesSelectedObjectSqmNumberLabel.text = "unknown";
            }
        }
        
        /// <summary>
        /// Overwrites rather than adds, so the label shows only the latest selected area, unlike
        /// the running totals.
        /// </summary>
        private void SelectArea(int sqm)
        {
            propertiesSelectedAreaSqmNumberLabel.text = sqm.ToString();
        }
        
        /// <summary>
        /// Overwrites the label with the tree count of the latest selected area.
        /// </summary>
        private void SelectAreaTreesNumber(int treesNumber)
        {
            propertiesSelectedAreaTreesNumberLabel.text = treesNumber.ToString();
        }

        /// <summary>
        /// Static events through which this UI asks the rest of the program to act. Handlers
        /// elsewhere subscribe to them. Each one is invoked directly with no null check, so raising
        /// an event that has no subscriber throws NullReferenceException.
        /// </summary>
        public delegate void CreateAreaDelegate(int areaType);
        /// <summary>
        /// areaType is 0 for residential, 1 for services and 2 for green, as sent by the
        /// Create*Area methods.
        /// </summary>
        public static event CreateAreaDelegate createAreaDelegate;
        public delegate void CreateTransportNetworkDelegate(int transportNetworkType);
        public static event CreateTransportNetworkDelegate createTransportNetworkDelegate;
        public delegate void CreateResidentialBuildingDelegate(int residentialBuildingType);
        /// <summary>
        /// residentialBuildingType is 0 to 2, one per card in the residential list. Service
        /// buildings use the same range, and trees use 0 and 1.
        /// </summary>
        public static event CreateResidentialBuildingDelegate createResidentialBuildingDelegate;
        public delegate void CreateServiceBuildingDelegate(int serviceBuildingType);
        public static event CreateServiceBuildingDelegate createServiceBuildingDelegate;
        public delegate void CreateTreeDelegate(int treeType);
        public static event CreateTreeDelegate createTreeDelegate;
        public delegate void ChangeSeaLevelDelegate(float meters);
        /// <summary>
        /// Carries the sea-level slider value unchanged, as a float.
        /// </summary>
        public static event ChangeSeaLevelDelegate changeSeaLevelDelegate;
        public delegate void ChangeTimeDelegate(int hours);
        /// <summary>
        /// Carries the time slider's integer value, once at enable and then once per change, each
        /// time one frame after the call.
        /// </summary>
        public static event ChangeTimeDelegate changeTimeDelegate;
        public delegate void SwitchMapCameraRenderTexture(bool large);
        /// <summary>
        /// Receives true from MaximizeMap and false from MinimizeMap.
        /// </summary>
        public static event SwitchMapCameraRenderTexture switchMapCameraRenderTexture;
        public delegate void ResetLocation();
        public static event ResetLocation resetLocation;
        public delegate void ToggleFirstPerson();
        public static event ToggleFirstPerson toggleFirstPerson;

        /// <summary>
        /// Filled once in InstantiateLeftMenu with the elements that get tooltips, then passed with
        /// _tooltip to AddTooltipManipulators.
        /// </summary>
        public  List<VisualElement> _tooltipList = new List<VisualElement>();
        /// <summary>
        /// The root's uiTooltip element, looked up in InstantiateLeftMenu.
        /// </summary>
        public Tooltip _tooltip;
    }
}
