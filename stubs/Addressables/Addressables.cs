// Stand-in for Unity Addressables (namespace UnityEngine.AddressableAssets): asset references by key and loading
// by key or label. Assets come from the content files read by ContentLoader; loads finish on a later frame.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    /// <summary>A serialized reference to an asset by its key.</summary>
    [Serializable]
    public class AssetReference
    {
        private string m_AssetGUID;

        public AssetReference() { }

        public AssetReference(string guid) { m_AssetGUID = guid; }

        public virtual object RuntimeKey => m_AssetGUID;

        public virtual bool RuntimeKeyIsValid() => !string.IsNullOrEmpty(m_AssetGUID);

        public override string ToString() => "[" + m_AssetGUID + "]";
    }

    [Serializable]
    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT(string guid) : base(guid) { }
    }

    [Serializable]
    public class AssetReferenceGameObject : AssetReferenceT<GameObject>
    {
        public AssetReferenceGameObject(string guid) : base(guid) { }
    }

    [Serializable]
    public class AssetReferenceSprite : AssetReferenceT<Sprite>
    {
        public AssetReferenceSprite(string guid) : base(guid) { }
    }

    /// <summary>No asset (of the requested type) has this key or label.</summary>
    public class InvalidKeyException : Exception
    {
        public InvalidKeyException(object key, Type type)
            : base("No asset found for key '" + key + "' of type " + type.Name) { }
    }

    public static class Addressables
    {
        /// <summary>
        /// Loads the asset with this key (a string or an AssetReference). For a prefab key, TObject GameObject
        /// gives the root, a component type gives the root's component. Completes on a later frame; on failure
        /// the error is logged and the result is default.
        /// </summary>
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
            => new AsyncOperationHandle<TObject>(new Operation<TObject>(
                () => (TObject)ContentLoader.Load(ContentLoader.KeyOf(key), typeof(TObject))));

        /// <summary>
        /// Loads every asset of type TObject that has this label (or this key), in content order, calling
        /// callback (may be null) for each. Fails if there is none.
        /// </summary>
        public static AsyncOperationHandle<IList<TObject>> LoadAssetsAsync<TObject>(object key, Action<TObject> callback)
            => new AsyncOperationHandle<IList<TObject>>(new Operation<IList<TObject>>(() => {
                string label = ContentLoader.KeyOf(key);
                var assets = new List<TObject>();
                foreach (object asset in ContentLoader.LoadLabel(label, typeof(TObject))) {
                    callback?.Invoke((TObject)asset);
                    assets.Add((TObject)asset);
                }
                if (assets.Count == 0) throw new InvalidKeyException(label, typeof(TObject));
                return assets;
            }));

        /// <summary>Ends the handle (loaded assets stay cached). Releasing a handle twice throws, as in Unity.</summary>
        public static void Release<TObject>(AsyncOperationHandle<TObject> handle)
        {
            if (handle.op == null) throw new InvalidOperationException("Attempting to use an invalid operation handle");
            handle.op.Release();
        }
    }
}
