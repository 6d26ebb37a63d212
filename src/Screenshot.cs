using System;
using UnityEngine;

namespace VirtualGreenPlanner
{
    /// <summary>
    /// Pressing Print renders each camera in _screenshotCameras once and saves the result as a JPEG
    /// under a Screenshots folder relative to the working directory. Each camera's GameObject is
    /// switched on for its capture and off afterwards.
    /// </summary>
    public class Screenshot : MonoBehaviour
    {
        [SerializeField] float _screenshotInterval = 300f; // The interval of 5 minutes between screenshots in seconds

        /// <summary>
        /// The array of cameras to be Screenshotted
        /// </summary>
        [SerializeField]
        Camera[] _screenshotCameras;

        private int _screenshotNumber = 0;

        void Start()
        {
        }

        /// <summary>
        /// Print takes a screenshot of every camera
        /// </summary>
        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Print))
            {
                TakeScreenshot();
            }
        }

        private void TakeScreenshot()
        {
            if (!System.IO.Directory.Exists("Screenshots"))
            {
                System.IO.Directory.CreateDirectory("Screenshots");
            }

            // The counter restarts on every key press, so the number in a file name is the
            // camera's index in the array and the timestamp separates presses.
            _screenshotNumber = 0;

            foreach (var c in _screenshotCameras)
            {
                c.gameObject.SetActive(true);
                int resWidth = 1920;
                int resHeight = 1080;
                var outputTexture = new Texture2D(resWidth, resHeight, TextureFormat.RGB24, false);
                c.Render();
                // Reads back from the camera's targetTexture, so each camera needs one at least
                // 1920×1080 for ReadPixels to cover the rectangle.
                RenderTexture.active = c.targetTexture;
                outputTexture.ReadPixels(new Rect(0, 0, resWidth, resHeight), 0, 0);
                byte[] bytes = outputTexture.EncodeToJPG();
                System.IO.File.WriteAllBytes("Screenshots/" + "Screenshot" + _screenshotNumber + ' ' +
                                             System.DateTime.Now.ToString("HH.mm.ss ddMyyyy") + ".jpg", bytes);
                Destroy(outputTexture);
                _screenshotNumber += 1;
                c.gameObject.SetActive(false);
            }
        }
    }
}
