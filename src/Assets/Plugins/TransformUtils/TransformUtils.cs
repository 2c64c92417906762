/*
 * Snapshots a Transform's world and local position and rotation, local scale and parent into a
 * plain struct, so the values survive later changes to the Transform.
 */
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

public static class TransformUtils
{
    public struct TransformData
    {
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 localPosition;
        public Vector3 localScale;
        public Quaternion localRotation;

        public Transform parent;
    }
    // Static class with Clone functions
    public static TransformData Clone(this Transform transform)
    {
        return new TransformData
        {
            position = transform.position,
            localPosition = transform.localPosition,
            rotation = transform.rotation,
            localRotation = transform.localRotation,
            localScale = transform.localScale,
            parent = transform.parent
        };
    }
}
