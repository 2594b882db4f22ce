/*
 * Turns networked objects into spawn messages on the server and back into prefab instances on the
 * client, with subclasses supplying the mapping between identities, asset ids and prefabs. On the
 * server, OnServerSpawn first stores an asset id on the identity, and SendSpawnMessage later sends
 * that id with the net id, position, rotation and all serialized vars over the reliable channel.
 * On the client, the static HandleSpawnMessage forwards to the shared Instance, which reads the
 * fields back in the same order, ignores net ids it already has, and instantiates the matching
 * prefab.
 */
using System;
using UnityEngine;

namespace UnityEngine.Networking
{
    /// <summary>
    /// A spawner for the default prefab system in Unity networking.
    /// <para>This class is a helper class for creating networking manager spawning systems using the prefab lists in the network manager.</para>
    /// </summary>
    public abstract class DefaultPrefabSpawner : INetworkSpawner
    {
        /// <summary>
        /// Must be assigned before any spawn message arrives, because HandleSpawnMessage calls it
        /// without a null check.
        /// </summary>
        public static DefaultPrefabSpawner Instance;

        /// <summary>
        /// Appears only in log text; the message itself is started with MsgType.Spawn directly.
        /// </summary>
        const short NetMsgType = MsgType.Spawn;

        /// <summary>
        /// An invalid id returned here disables spawning for that object.
        /// </summary>
        protected abstract NetworkHash128 GetAssetId(NetworkIdentity identity);

        protected abstract NetworkIdentity GetPrefab(NetworkHash128 assetId);

        /// <summary>
        /// Looks up the asset id of the supplied NetworkIdentity and stores it on the identity, so that clients can spawn the matching Prefab.
        /// </summary>
        /// <param name="identity">NetworkIdentity for networked Prefab to be instantiated.</param>
        public void OnServerSpawn(NetworkIdentity identity)
        {
            NetworkHash128 assetId = GetAssetId(identity);
            // The id is stored at the next step even when invalid, so SendSpawnMessage later sends
            // nothing for that object.
            if (!assetId.IsValid && LogFilter.logError)
            {
                Debug.LogError("DefaultPrefabSpawner.TryGetAssetId failed, spawn disabled for " + identity.gameObject.name, identity.gameObject);
            }
            identity.spawnerAssetId = assetId;
        }

        public void SendSpawnMessage(NetworkIdentity netIdentity, NetworkConnection conn)
        {
            if (netIdentity.spawnerAssetId.IsValid)
            {
                // The writer starts on a 128-byte stack buffer; the finally block disposes it even
                // if a write throws.
                Span<byte> backingData = stackalloc byte[128];
                NetworkWriter.Data backingArray = default(NetworkWriter.Data);
                var writer = new NetworkWriter(backingData, ref backingArray);
                try
                {
                    writer.StartMessage(MsgType.Spawn);
                    writer.WriteNetworkId(netIdentity.netId);
                    writer.WriteNetworkHash128(netIdentity.spawnerAssetId);

                    // include synch vars, the important ones that are needed right away for instantiation
                    // limited to position and rotation

                    writer.WriteVector3(netIdentity.transform.position);
                    writer.WriteQuaternion(netIdentity.transform.rotation);

                    // Write order must match Handle's reads: net id, asset id, position, rotation,
                    // then the payload handed to ApplySpawnPayload.
                    netIdentity.UNetSerializeAllVars(writer);

                    writer.FinishMessage();

                    conn.SendBytes(writer.WrittenData, Channels.DefaultReliable);
                }
                finally
                {
                    writer.Dispose();
                }
            }
        }

        public void Despawn(NetworkIdentity identity)
        {
            UnityEngine.Object.Destroy(identity.gameObject);
        }

        public static void HandleSpawnMessage(NetworkMessage msg)
        {
            Instance.Handle(msg);
        }

        void Handle(NetworkMessage msg)
        {
            NetworkInstanceId netId = msg.reader.ReadNetworkId();
            if (LogFilter.logDebug) { Debug.Log("Client spawner instantiating [netId:" + netId + " msgType:" + NetMsgType + "]"); }

            NetworkIdentity localObject;
            // On a duplicate net id the message is dropped before the asset id and transform are
            // read.
            if (ClientScene.objects.TryGetValue(netId, out localObject))
            {
                // this object already exists - was it destroyed locally but not on server?
                // or is this a second spawn message for some reason?
                if (LogFilter.logError) { Debug.LogError("Networked object found in scene [netId:" + netId + " msgType:" + NetMsgType + " object:" + localObject.gameObject.name + "]"); }
                return;
            }

            NetworkHash128 assetId = msg.reader.ReadNetworkHash128();

            Vector3 pos = msg.reader.ReadVector3();
            Quaternion rot = msg.reader.ReadQuaternion();

            var prefab = GetPrefab(assetId);
            if (prefab != null)
            {
                var obj = UnityEngine.Object.Instantiate(prefab, pos, rot);

                // Sets a valid spawnerAssetId on the client copy too, the same field
                // SendSpawnMessage checks.
                obj.spawner = this;
                obj.spawnerAssetId = assetId;

                obj.ApplySpawnPayload(msg.reader, netId);

                return;
            }

            // Reached only when GetPrefab returns null for the asset id, so nothing is
            // instantiated.
            if (LogFilter.logError) { Debug.LogError("Spawner did not spawn anything [netId:" + netId + " assetId:" + assetId + " msgType:" + NetMsgType + "]"); }
        }
    }
}
