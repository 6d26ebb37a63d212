using System;
using UnityEngine;

namespace VirtualGreenPlanner
{
    /// <summary>
    /// Turns the directional light to the sun's position for the hour chosen on the time slider.
    /// </summary>
    public class SunLight : MonoBehaviour
    {
        [SerializeField] private double _latitude = 60.17;
        [SerializeField] private double _longitude = 24.94;

        // Start is called before the first frame update
        void Start()
        {
            UI.UIControllerUI.changeTimeDelegate += ChangeTime;
        }

        void OnDestroy()
        {
            UI.UIControllerUI.changeTimeDelegate -= ChangeTime;
        }

        /// <summary>
        /// The hour is local time today. The light shines away from the sun, so its yaw is the
        /// azimuth (clockwise from north, +z) plus 180 and its pitch down is the altitude.
        /// </summary>
        private void ChangeTime(int hours)
        {
            DateTime today = DateTime.Today;
            SunPosition.CalculateSunPosition(new DateTime(today.Year, today.Month, today.Day, hours, 0, 0, DateTimeKind.Local),
                _latitude, _longitude, out double azimuth, out double altitude);
            transform.rotation = Quaternion.Euler((float)(altitude * Mathf.Rad2Deg), (float)(azimuth * Mathf.Rad2Deg) + 180f, 0);
        }
    }
}
