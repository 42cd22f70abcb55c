/*
 * Holds a copy of a transform's position, rotation and scale. BackupLocal fills it with local
 * values, while BackupWorld takes world position and rotation but still local scale.
 */
using UnityEngine;

public class StoreTransform
{
    public Vector3 position;
    public Quaternion rotation;
    public Vector3 localScale;
}
public static class TransformSerializationExtension
{
    public static StoreTransform BackupLocal(this Transform aTransform)
    {
        return new StoreTransform()
        {
            position = aTransform.localPosition,
            rotation = aTransform.localRotation,
            localScale = aTransform.localScale
        };
    }
    public static StoreTransform BackupWorld(this Transform aTransform)
    {
        return new StoreTransform()
        {
            position = aTransform.position,
            rotation = aTransform.rotation,
            localScale = aTransform.localScale
        };
    }
}
