/*
 * Each frame, turns this object so its forward axis points straight away from the assigned camera.
 */
using UnityEngine;
 
namespace VirtualGreenPlanner
{
    public class FaceToCamera : MonoBehaviour
    {
        [SerializeField] private Transform cameraTransform;
 
        private void Update()
        {
            transform.rotation = Quaternion.LookRotation(transform.position - cameraTransform.position);
        }
    }
}
