/*
 * Holds tunable input thresholds for gestures, pinches, drags and swipes as a Unity asset, so
 * their values can be edited in the inspector and shared by any code that reads them.
 */
using UnityEngine;

namespace InputSystem
{
    [CreateAssetMenu(fileName = "NewConfig", menuName = "Input/Sensibility")]
    public class SensibilityConfig : ScriptableObject
    {
        [Header("Gesture Sensibility")]
        public float GestureDeltaTime = 0.225f;
        public float GestureDeltaDistance = 15;

        [Header("Pinch Sensibility")]
        public float PinchMinumumDiff = 0.05f;
        public float PinchMinFingerSpeed = 5f;

        [Header("Drag Sensibility")]
        public int DragThreshold = 30;
        public float DragTimerReset = 0.6f;

        [Tooltip("In Centimeters")]
        public float VerticalSwipeDistance = 0.3f; //In Centimeters
        [Tooltip("In Centimeters")]
        public float HorizontalSwipeDistance = 0.6f; //In Centimeters
    }
}
