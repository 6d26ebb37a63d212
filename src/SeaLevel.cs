using UnityEngine;

namespace VirtualGreenPlanner
{
    /// <summary>
    /// Raises or lowers this object from its Start height whenever UIControllerUI reports a sea
    /// level.
    /// </summary>
    public class SeaLevel : MonoBehaviour
    {
        private Vector3 _startPosition;
        private Vector3 _floodVector;
        
        // Start is called before the first frame update
        void Start()
        {
            UI.UIControllerUI.changeSeaLevelDelegate += ChangeSeaLevel;
            _startPosition = transform.position;
        }

        void OnDestroy()
        {
            UI.UIControllerUI.changeSeaLevelDelegate -= ChangeSeaLevel;
        }

        private void ChangeSeaLevel(float meters)
        {
            // Offset is from the start height, not cumulative: start y 2 with 3 meters gives y 5.
            // x and z are set to 0.
            _floodVector = new Vector3(0, _startPosition.y + meters, 0);
            transform.position = _floodVector;
        }
    }
}
