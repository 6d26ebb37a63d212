using UnityEngine;
using VirtualGreenPlanner.UI;

namespace VirtualGreenPlanner
{
    /// <summary>
    /// Aerial camera rig. Keys and mouse pan it over the ground, turn it about the vertical axis and
    /// zoom its child camera, at the speeds saved in PlayerPrefs.
    /// </summary>
    public class CameraController : MonoBehaviour
    {
        [SerializeField] private Transform _cameraTransform;

        private float _mousePanSpeed;
        private float _keyboardPanSpeed;
        private float _mouseRotateSpeed;
        private bool _invertMouseRotate;
        private float _keyboardRotateSpeed;
        private float _mouseZoomSpeed;
        private float _keyboardZoomSpeed;

        private bool _paused;

        private Vector3 _startPosition;
        private Quaternion _startRotation;
        private Vector3 _startCameraLocalPosition;

        // Start is called before the first frame update
        void Start()
        {
            _startPosition = transform.position;
            _startRotation = transform.rotation;
            _startCameraLocalPosition = _cameraTransform.localPosition;

            _mousePanSpeed = PlayerPrefs.GetFloat("MousePanSpeed");
            _keyboardPanSpeed = PlayerPrefs.GetFloat("KeyboardPanSpeed");
            _mouseRotateSpeed = PlayerPrefs.GetFloat("MouseRotateSpeed");
            _invertMouseRotate = PlayerPrefs.GetInt("InvertMouseRotate") != 0;
            _keyboardRotateSpeed = PlayerPrefs.GetFloat("KeyboardRotateSpeed");
            _mouseZoomSpeed = PlayerPrefs.GetFloat("MouseZoomSpeed");
            _keyboardZoomSpeed = PlayerPrefs.GetFloat("KeyboardZoomSpeed");
            AudioListener.volume = PlayerPrefs.GetFloat("SoundVolume");

            UIControllerSettingsMenu.applySettings += ApplySettings;
            UIControllerSettingsMenu.pauseApplication += PauseApplication;
            UIControllerUI.resetLocation += ResetLocation;
            LargeMap.resetLocation += ResetLocation;
        }

        void OnDestroy()
        {
            UIControllerSettingsMenu.applySettings -= ApplySettings;
            UIControllerSettingsMenu.pauseApplication -= PauseApplication;
            UIControllerUI.resetLocation -= ResetLocation;
            LargeMap.resetLocation -= ResetLocation;
        }

        // Update is called once per frame
        void Update()
        {
            if (_paused)
            {
                return;
            }

            // Panning follows the rig's own heading, flattened so it never climbs or dives.
            Vector3 forward = new Vector3(transform.forward.x, 0, transform.forward.z).normalized;
            Vector3 right = new Vector3(transform.right.x, 0, transform.right.z).normalized;

            float pan = _keyboardPanSpeed * Time.deltaTime;
            if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow)) transform.position += forward * pan;
            if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow)) transform.position -= forward * pan;
            if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow)) transform.position += right * pan;
            if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow)) transform.position -= right * pan;

            if (Input.GetKey(KeyCode.E)) Turn(_keyboardRotateSpeed * Time.deltaTime);
            if (Input.GetKey(KeyCode.Q)) Turn(-_keyboardRotateSpeed * Time.deltaTime);

            if (Input.GetKey(KeyCode.R)) Zoom(_keyboardZoomSpeed * Time.deltaTime);
            if (Input.GetKey(KeyCode.F)) Zoom(-_keyboardZoomSpeed * Time.deltaTime);

            if (UIControllerUI.cursorOverUI)
            {
                return;
            }

            // The mouse axes are the pointer's movement since the last frame, so a still click
            // moves nothing. A left drag pulls the ground along with the pointer.
            float mouseX = Input.GetAxis("Mouse X");
            float mouseY = Input.GetAxis("Mouse Y");
            if (Input.GetMouseButton(0))
            {
                transform.position -= (right * mouseX + forward * mouseY) * _mousePanSpeed;
            }
            if (Input.GetMouseButton(1))
            {
                Turn((_invertMouseRotate ? -mouseX : mouseX) * _mouseRotateSpeed * Time.deltaTime);
            }
            Zoom(Input.mouseScrollDelta.y * _mouseZoomSpeed);
        }

        private void Turn(float degrees)
        {
            transform.rotation = Quaternion.AngleAxis(degrees, Vector3.up) * transform.rotation;
        }

        /// <summary>
        /// Positive distances move the camera forward, toward what it looks at.
        /// </summary>
        private void Zoom(float distance)
        {
            _cameraTransform.position += _cameraTransform.forward * distance;
        }

        /// <summary>
        /// The event carries every value but the keyboard pan speed, which OK saved just before.
        /// </summary>
        private void ApplySettings(float mousePanSpeed, float mouseRotateSpeed, bool invertMouseRotate, float keyboardRotateSpeed, float mouseZoomSpeed, float keyboardZoomSpeed, float soundVolume)
        {
            _mousePanSpeed = mousePanSpeed;
            _keyboardPanSpeed = PlayerPrefs.GetFloat("KeyboardPanSpeed");
            _mouseRotateSpeed = mouseRotateSpeed;
            _invertMouseRotate = invertMouseRotate;
            _keyboardRotateSpeed = keyboardRotateSpeed;
            _mouseZoomSpeed = mouseZoomSpeed;
            _keyboardZoomSpeed = keyboardZoomSpeed;
            AudioListener.volume = soundVolume;
        }

        private void PauseApplication(bool paused)
        {
            _paused = paused;
        }

        private void ResetLocation()
        {
            transform.position = _startPosition;
            transform.rotation = _startRotation;
            _cameraTransform.localPosition = _startCameraLocalPosition;
        }
    }
}
