/*
 * Exercises a DefaultPrefabSpawner subclass along the full spawn path. OnServerSpawn stores the
 * asset id, SendSpawnMessage frames the object into a MemoryStream, and HandleSpawnMessage builds
 * a client copy registered in ClientScene.objects. xUnit builds a new instance for each test, so
 * the constructor sets up a fresh spawner, prefab and server copy every time while static state
 * carries over. Errors logged through Console.Error are captured for the assertions.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using Object = UnityEngine.Object;

public class NetworkingTests
{
    class Var : NetworkBehaviour
    {
        public ulong value;
        public override void OnSerialize(NetworkWriter writer) => writer.Write(value);
        public override void OnDeserialize(NetworkReader reader) => value = reader.Read<ulong>();
    }

    class Spawner : DefaultPrefabSpawner
    {
        public NetworkIdentity prefab = new GameObject("Prefab").AddComponent<NetworkIdentity>();
        public NetworkHash128 assetId = new(1, 2);
        protected override NetworkHash128 GetAssetId(NetworkIdentity identity) => assetId;
        protected override NetworkIdentity GetPrefab(NetworkHash128 id) => id == assetId ? prefab : null;
    }

    /// <summary>
    /// Static so that each test's server gets a netId no earlier test has put in the shared
    /// ClientScene.objects.
    /// </summary>
    static uint lastNetId;
    readonly Spawner spawner = new();
    readonly NetworkIdentity server;
    readonly StringWriter errors = new();

    // 10 vars of 8 bytes take the message past 128.
    public NetworkingTests()
    {
        DefaultPrefabSpawner.Instance = spawner;
        // The stub's Debug.LogError writes to Console.Error, so logged errors land in errors.
        Console.SetError(errors);
        // Header 4 + netId 4 + hash 16 + position 12 + rotation 16 + vars 80 makes 132 bytes.
        for (int i = 0; i < 10; i++) spawner.prefab.gameObject.AddComponent<Var>();
        server = Object.Instantiate(spawner.prefab, new Vector3(1, 2, 3), new Quaternion(0, 0, 0, 1));
        server.netId = new NetworkInstanceId(++lastNetId);
        ulong n = 0;
        // Values 1 to 10 go on the server copy only; the prefab's stay 0.
        foreach (var var in server.gameObject.GetComponents<Var>()) var.value = ++n;
    }

    NetworkConnection Send(int times = 1)
    {
        var stream = new MemoryStream();
        // The asset id is set before sending, and every message goes into the same stream, one
        // after another.
        spawner.OnServerSpawn(server);
        for (int i = 0; i < times; i++) spawner.SendSpawnMessage(server, new NetworkConnection(stream));
        stream.Position = 0;
        return new NetworkConnection(stream);
    }

    [Fact]
    public void OnServerSpawnStoresTheAssetIdAndLogsAnInvalidOne()
    {
        spawner.OnServerSpawn(server);
        Assert.Equal(spawner.assetId, server.spawnerAssetId);
        Assert.Empty(errors.ToString());
        spawner.assetId = default;
        spawner.OnServerSpawn(server);
        Assert.Equal(default, server.spawnerAssetId);
        Assert.Contains("spawn disabled", errors.ToString());
    }

    [Fact]
    public void SendSpawnMessageSendsOneWholeMessageOrNothingForAnInvalidAssetId()
    {
        var message = Send().ReceiveMessage();
        var reader = message.reader;
        Assert.Equal((MsgType.Spawn, server.netId, spawner.assetId), (message.msgType, reader.ReadNetworkId(), reader.ReadNetworkHash128()));
        Assert.Equal((new Vector3(1, 2, 3), new Quaternion(0, 0, 0, 1)), (reader.ReadVector3(), reader.ReadQuaternion()));
        for (ulong i = 1; i <= 10; i++) Assert.Equal(i, reader.Read<ulong>());
        // After the ten ulongs the body is used up, which shows the length field matches the
        // payload.
        Assert.Throws<ArgumentOutOfRangeException>(() => reader.Read<uint>());
        spawner.assetId = default;
        // With an invalid asset id nothing is written, so reading the empty stream fails.
        Assert.Throws<EndOfStreamException>(() => Send().ReceiveMessage());
    }

    [Fact]
    public void HandleSpawnMessageInstantiatesThePrefabOnceAndNothingForAnUnknownAssetId()
    {
        var connection = Send(2);
        DefaultPrefabSpawner.HandleSpawnMessage(connection.ReceiveMessage());
        var client = ClientScene.objects[server.netId];
        Assert.NotSame(server, client);
        Assert.Equal((spawner, spawner.assetId, server.netId), (client.spawner, client.spawnerAssetId, client.netId));
        Assert.Equal((new Vector3(1, 2, 3), new Quaternion(0, 0, 0, 1)), (client.transform.position, client.transform.rotation));
        Assert.Equal((10ul, 0ul), (client.gameObject.GetComponents<Var>()[9].value, spawner.prefab.gameObject.GetComponents<Var>()[9].value));
        // The second, identical message must leave the first client object in place and log an
        // error.
        DefaultPrefabSpawner.HandleSpawnMessage(connection.ReceiveMessage());
        Assert.Same(client, ClientScene.objects[server.netId]);
        Assert.Contains("object found", errors.ToString());
        server.netId = new NetworkInstanceId(++lastNetId);
        connection = Send();
        // Changed after sending, so the message still carries (1, 2) and GetPrefab returns null
        // for it.
        spawner.assetId = new(3, 4);
        DefaultPrefabSpawner.HandleSpawnMessage(connection.ReceiveMessage());
        Assert.False(ClientScene.objects.ContainsKey(server.netId));
        Assert.Contains("did not spawn", errors.ToString());
    }

    [Fact]
    public void DespawnDestroysTheObject()
    {
        spawner.Despawn(server);
        Assert.False(Object.DoesObjectWithInstanceIDExist(server.GetInstanceID()));
    }
}
