using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace BeastBreaker.AssetManagement
{
    /// <summary>
    /// Loads and instantiates Addressables assets, keeping the handles of each AssetGroup so a
    /// group can be waited on and released as a whole. `name` only labels the load in messages.
    /// </summary>
    public class AssetManager : VoSingleton<AssetManager>
    {
        private class Group
        {
            public readonly List<Task> loads = new List<Task>();      // started since the last WaitUntilLoaded
            public readonly List<Action> releases = new List<Action>(); // one per loaded handle
        }

        private readonly Dictionary<AssetGroup, Group> groups = new Dictionary<AssetGroup, Group>();

        private Group GetGroup(AssetGroup group)
        {
            if (!groups.TryGetValue(group, out var entry)) groups[group] = entry = new Group();
            return entry;
        }

        public Task<T> Load<T>(AssetReference reference, AssetGroup group = AssetGroup.Tracking, string name = null)
        {
            return Track(group, LoadAsset<T>(reference, group, name));
        }

        /// <summary>
        /// The callback runs before the load counts as finished, so WaitUntilLoaded also waits
        /// for it.
        /// </summary>
        public void Load<T>(AssetReference reference, Action<T> onLoaded, AssetGroup group = AssetGroup.Tracking, string name = null)
        {
            Track(group, Callback(LoadAsset<T>(reference, group, name), onLoaded, name));
        }

        /// <summary>
        /// Instantiates the loaded prefab; for a Component type the clone's component is returned.
        /// </summary>
        public Task<T> Instantiate<T>(AssetReference reference, AssetGroup group = AssetGroup.Tracking, string name = null)
        {
            return Track(group, InstantiateAsset<T>(reference, group, name));
        }

        public void Instantiate<T>(AssetReference reference, Action<T> onInstantiated, AssetGroup group = AssetGroup.Tracking, string name = null)
        {
            Track(group, Callback(InstantiateAsset<T>(reference, group, name), onInstantiated, name));
        }

        /// <summary>
        /// Waits for every pending load of the group, including loads started while waiting, and
        /// returns how many of its loads finished since the last call for this group.
        /// </summary>
        public async Task<int> WaitUntilLoaded(AssetGroup group)
        {
            var loads = GetGroup(group).loads;
            await WhenSettled(loads);
            int finished = loads.Count(load => load.IsCompletedSuccessfully);
            loads.Clear();
            return finished;
        }

        public async Task WaitUntilAllLoaded()
        {
            while (groups.Values.Any(g => g.loads.Any(load => !load.IsCompleted)))
            {
                foreach (var group in groups.Values.ToArray()) await WhenSettled(group.loads);
            }
        }

        /// <summary>
        /// Releases every handle loaded into the group. Instances already made stay in the scene.
        /// </summary>
        public void Unload(AssetGroup group)
        {
            var entry = GetGroup(group);
            foreach (var release in entry.releases) release();
            entry.releases.Clear();
            entry.loads.Clear();
        }

        private static async Task WhenSettled(List<Task> loads)
        {
            while (loads.Any(load => !load.IsCompleted))
            {
                try { await Task.WhenAll(loads.ToArray()); }
                catch (Exception) { } // failures were reported by whoever awaits or by Callback
            }
        }

        private Task<T> Track<T>(AssetGroup group, Task<T> load)
        {
            GetGroup(group).loads.Add(load);
            return load;
        }

        private async Task<T> LoadAsset<T>(AssetReference reference, AssetGroup group, string name)
        {
            var handle = Addressables.LoadAssetAsync<T>(reference);
            GetGroup(group).releases.Add(() => Addressables.Release(handle));
            T asset = await handle.Task;
            if (asset == null) throw new InvalidOperationException($"Failed to load {name ?? typeof(T).Name} ({reference.RuntimeKey})");
            return asset;
        }

        private async Task<T> InstantiateAsset<T>(AssetReference reference, AssetGroup group, string name)
        {
            var clone = UnityEngine.Object.Instantiate(await LoadAsset<GameObject>(reference, group, name));
            return clone is T asT ? asT : clone.GetComponent<T>();
        }

        private static async Task<T> Callback<T>(Task<T> load, Action<T> callback, string name)
        {
            try
            {
                T asset = await load;
                callback(asset);
                return asset;
            }
            catch (Exception exception)
            {
                Debug.LogError($"Loading {name ?? typeof(T).Name} failed: {exception.Message}");
                throw;
            }
        }
    }
}
