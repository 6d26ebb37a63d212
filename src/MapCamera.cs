using UnityEngine;

namespace VirtualGreenPlanner
{
    namespace UI
    {
        /// <summary>
        /// Keeps an overhead map camera above the transform it follows and picks which render
        /// texture the map draws into. Each frame it copies the followed transform's x and z and
        /// fixes the height at 500. UIControllerUI events, subscribed in Start and removed in
        /// OnDestroy, switch both the map camera and the map-area camera between the small and
        /// large textures, and swap the followed transform between the aerial and first-person
        /// targets.
        /// </summary>
        public class MapCamera : MonoBehaviour
        {
            [SerializeField] private Transform _cameraTransform;
            [SerializeField] private Transform _aerialCameraTransform;
            [SerializeField] private Transform _firstPersonCameraTransform;
            
            private Camera _mapCamera;
            [SerializeField] private Camera _mapAreaCamera;
            [SerializeField] private RenderTexture _mapSmallTexture;
            [SerializeField] private RenderTexture _mapLargeTexture;

            /// <summary>
            /// Tracks which of the two follow targets _cameraTransform points at; starts in aerial
            /// mode.
            /// </summary>
            private bool _firstPersonMode = false;
            
            // Start is called before the first frame update
            void Start()
            {
                _mapCamera = GetComponent<Camera>();
                UIControllerUI.switchMapCameraRenderTexture += SetRenderTexture;
                UIControllerUI.toggleFirstPerson += ToggleFirstPersonMode;
            }

            void OnDestroy()
            {
                UIControllerUI.switchMapCameraRenderTexture -= SetRenderTexture;
                UIControllerUI.toggleFirstPerson -= ToggleFirstPersonMode;
            }
            
            // Update is called once per frame
            void Update()
            {
                // Only x and z follow the target; y is fixed, so height changes of the target do
                // not move the map camera.
                transform.position = new Vector3(_cameraTransform.position.x, 500, _cameraTransform.position.z);

                //have to remain the SmallTexture unchanged, otherwise, graph will be wired
                if (Input.GetKeyDown(KeyCode.H))
                {
                    // H always selects the large texture. The small one returns only through
                    // SetRenderTexture(false).
                    _mapCamera.targetTexture = _mapLargeTexture;
                    _mapAreaCamera.targetTexture = _mapLargeTexture;
                }

                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    // Escape only leaves first-person mode; in aerial mode it does nothing.
                    if (_firstPersonMode)
                    {
                        _cameraTransform = _aerialCameraTransform;
                        _firstPersonMode = false;
                    }
                }
            }

            /// <summary>
            /// true sends both cameras to the large texture, false to the small one; both cameras
            /// always share one target.
            /// </summary>
            private void SetRenderTexture(bool large)
            {
                if (large)
                {
                    _mapCamera.targetTexture = _mapLargeTexture;
                    _mapAreaCamera.targetTexture = _mapLargeTexture;
                }
                else
                {
                    _mapCamera.targetTexture = _mapSmallTexture;
                    _mapAreaCamera.targetTexture = _mapSmallTexture;
                }
            }

            /// <summary>
            /// Flips between the two targets; the next Update moves the camera over the new one.
            /// </summary>
            private void ToggleFirstPersonMode()
            {
                if (_firstPersonMode)
                {
                    _cameraTransform = _aerialCameraTransform;
                    _firstPersonMode = false;
                }
                else 
                {
                    _cameraTransform = _firstPersonCameraTransform;
                    _firstPersonMode = true;
                }
            }
        }
    }
}
