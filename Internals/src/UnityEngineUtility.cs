/*
 * Wraps the engine's lookups of objects by instance id, and builds RaycastHit values from given
 * data without running any physics query.
 */
using UnityEngine;
using Object = UnityEngine.Object;

namespace Internals;

public static class UnityEngineUtility
{
    public static Object FindObjectByInstanceId(int instanceId)
    {
        return Object.FindObjectFromInstanceID(instanceId);
    }

    public static bool DoesObjectWithInstanceIDExist(int instanceId)
    {
        return Object.DoesObjectWithInstanceIDExist(instanceId);
    }

    public static RaycastHit CreateRaycastHit(Collider collider, Vector3 hitPosition, Vector3 hitNormal, float hitDistance, uint faceId = 0u, Vector2 uv = default(Vector2))
    {
        return new RaycastHit
        {
            m_Point = hitPosition,
            m_Normal = hitNormal,
            m_FaceID = faceId,
            m_Distance = hitDistance,
            m_UV = uv,
            m_Collider = collider.GetInstanceID()
        };
    }
}
