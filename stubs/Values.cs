// Stand-in for the Unity engine, not rebuilt.
namespace UnityEngine
{
    public record struct Vector2(float x, float y);

    /// <summary>
    /// == is exact here; Unity's Vector3 tolerates tiny differences.
    /// </summary>
    public record struct Vector3(float x, float y, float z);

    public record struct Quaternion(float x, float y, float z, float w);

    public struct Hash128
    {
        public ulong u64_0, u64_1;
    }

    public struct RaycastHit
    {
        public Vector3 m_Point, m_Normal;
        public uint m_FaceID;
        public float m_Distance;
        public Vector2 m_UV;
        public int m_Collider;
    }
}
