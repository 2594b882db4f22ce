/*
 * Checks the Internals helpers against the stub engine: Hash128 halves and folding, instance-id
 * lookup before and after Destroy, CreateRaycastHit with all fields and with optional ones left
 * out, and resolving persistent UnityEvent calls with their arguments. Parallel runs are turned
 * off because the stub keeps every object in one static registry. The networking tests also
 * replace static state such as DefaultPrefabSpawner.Instance and Console.Error.
 */
using Internals;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class InternalsTests
{
    [Fact]
    public void Hash128GivesItsHalvesAndFoldsThem()
    {
        var hash = new Hash128 { u64_0 = 0xF0, u64_1 = 0x0F };
        hash.GetValues(out ulong a, out ulong b);
        Assert.Equal((0xF0ul, 0x0Ful, 0xFFul), (a, b, hash.GetHashLong()));
        // Equal halves must fold to zero.
        Assert.Equal(0ul, new Hash128 { u64_0 = 5, u64_1 = 5 }.GetHashLong());
    }

    [Fact]
    public void ObjectsAreFoundByInstanceIdOnlyWhileAlive()
    {
        var obj = new GameObject("Live");
        int id = obj.GetInstanceID();
        Assert.Same(obj, UnityEngineUtility.FindObjectByInstanceId(id));
        Assert.True(UnityEngineUtility.DoesObjectWithInstanceIDExist(id));
        // The stub numbers ids from 1 upward, so -1 is never registered.
        Assert.Null(UnityEngineUtility.FindObjectByInstanceId(-1));
        Object.Destroy(obj);
        Assert.Null(UnityEngineUtility.FindObjectByInstanceId(id));
        Assert.False(UnityEngineUtility.DoesObjectWithInstanceIDExist(id));
    }

    [Fact]
    public void CreateRaycastHitSetsEveryField()
    {
        var collider = new GameObject("Wall").AddComponent<Collider>();
        var hit = UnityEngineUtility.CreateRaycastHit(collider, new Vector3(1, 2, 3), new Vector3(0, 1, 0), 4f, 5u, new Vector2(6, 7));
        Assert.Equal((new Vector3(1, 2, 3), new Vector3(0, 1, 0), 4f, 5u, new Vector2(6, 7), collider.GetInstanceID()), (hit.m_Point, hit.m_Normal, hit.m_Distance, hit.m_FaceID, hit.m_UV, hit.m_Collider));
        // Without face id and UV arguments, both stay zero.
        hit = UnityEngineUtility.CreateRaycastHit(collider, default, default, 0f);
        Assert.Equal((0u, default(Vector2)), (hit.m_FaceID, hit.m_UV));
    }

    public class Target : Component
    {
        public void A() { }
        public void B(Object value) { }
        public void C(int value) { }
        public void D(float value) { }
        public void E(string value) { }
        public void F(bool value) { }
    }

    [Fact]
    public void PersistentCallsAreListedResolvedAndTheirArgumentsRead()
    {
        var target = new GameObject("Target").AddComponent<Target>();
        var unityEvent = new UnityEvent();
        var arguments = new ArgumentCache { boolArgument = true, floatArgument = 1.5f, intArgument = 3, unityObjectArgument = target, stringArgument = "E" };
        object[] expected = { null, target, 3, 1.5f, "E", true };
        // Call i names the i-th letter and uses mode i + 1, from Void through Bool. All calls
        // share one ArgumentCache, so each picks its argument by mode, and Void expects null.
        for (int i = 0; i < 6; i++) unityEvent.AddPersistentCall(new PersistentCall { target = target, methodName = "ABCDEF"[i..(i + 1)], mode = (PersistentListenerMode)(i + 1), arguments = arguments });
        Assert.Equal(6, unityEvent.GetPersistentCalls().Count);
        for (int i = 0; i < 6; i++) Assert.Equal(("ABCDEF"[i..(i + 1)], expected[i]), (unityEvent.FindMethod(i).Name, unityEvent.GetArgument(i)));
    }
}
