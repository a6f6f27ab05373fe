/*
 * Plain value struct pairing start and end ground position, rotation and zoom, with tweenTime and
 * tweenPosition.
 */
using UnityEngine;

namespace RalsaNo
{
    public struct TweenData
    {
        public bool tweenPosition;
        public Vector3 startGroundPos;
        public Vector3 endGroundPos;
        public Vector3 startRotation;
        public Vector3 endRotation;
        public float startZoom;
        public float endZoom;
        public float tweenTime;
    }
}
