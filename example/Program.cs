/*
 * Runs the Internals helpers on a small scene and prints their results, then does one spawn round
 * trip. A server copy of the Player prefab gets an asset id, and its spawn message is written into
 * a MemoryStream. The rewound stream is read and passed to
 * DefaultPrefabSpawner.HandleSpawnMessage. The client copy is then looked up in
 * ClientScene.objects by netId and despawned.
 */
using System;
using System.IO;
using Internals;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

var hash = new Hash128 { u64_0 = 0xF0, u64_1 = 0x0F };
hash.GetValues(out ulong a, out ulong b);
Console.WriteLine($"Hash128 {a:x} {b:x}, folded {hash.GetHashLong():x}");
var prefab = new GameObject("Player").AddComponent<NetworkIdentity>();
var health = prefab.gameObject.AddComponent<Health>();
Console.WriteLine($"Found: {UnityEngineUtility.FindObjectByInstanceId(health.GetInstanceID()) == health}");
var hit = UnityEngineUtility.CreateRaycastHit(prefab.gameObject.AddComponent<Collider>(), new Vector3(1, 2, 3), default, 4f);
Console.WriteLine($"Hit {hit.m_Point}, {hit.m_Distance}, collider {hit.m_Collider}");
var onSpawn = new UnityEvent();
onSpawn.AddPersistentCall(new PersistentCall { target = health, methodName = "Set", mode = PersistentListenerMode.Int, arguments = { intArgument = 42 } });
Console.WriteLine($"Call {onSpawn.FindMethod(0).Name}({onSpawn.GetArgument(0)})");

var spawner = new ListSpawner { prefabs = [prefab] };
DefaultPrefabSpawner.Instance = spawner;
// The copy keeps the name Player, so ListSpawner maps it to index 0 and asset id (0, 1).
var server = Object.Instantiate(prefab, new Vector3(1, 2, 3), default);
server.netId = new NetworkInstanceId(7);
// Only the server copy gets 42; the prefab's Health keeps 0.
server.gameObject.GetComponents<Health>()[0].Set(42);
spawner.OnServerSpawn(server);
var stream = new MemoryStream();
spawner.SendSpawnMessage(server, new NetworkConnection(stream));
// Rewinds so the receiving connection reads the message from its start.
stream.Position = 0;
DefaultPrefabSpawner.HandleSpawnMessage(new NetworkConnection(stream).ReceiveMessage());
var client = ClientScene.objects[server.netId];
Console.WriteLine($"Sent {stream.Length} bytes; client: netId {client.netId}, {client.transform.position}, points {client.gameObject.GetComponents<Health>()[0].points}");
spawner.Despawn(client);
Console.WriteLine($"Despawned, exists: {Object.DoesObjectWithInstanceIDExist(client.GetInstanceID())}");

class Health : NetworkBehaviour
{
    public uint points;
    public void Set(int value) => points = (uint)value;
    public override void OnSerialize(NetworkWriter writer) => writer.Write(points);
    public override void OnDeserialize(NetworkReader reader) => points = reader.Read<uint>();
}

class ListSpawner : DefaultPrefabSpawner
{
    public NetworkIdentity[] prefabs;
    /// <summary>
    /// Adds one to the index, so a found prefab never yields an all-zero id. An unknown name gives
    /// -1, which as a ulong plus one wraps to 0.
    /// </summary>
    protected override NetworkHash128 GetAssetId(NetworkIdentity identity) => new(0, (ulong)Array.FindIndex(prefabs, p => p.name == identity.name) + 1);
    protected override NetworkIdentity GetPrefab(NetworkHash128 assetId) => prefabs[assetId.Low - 1];
}
