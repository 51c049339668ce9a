// Stand-in for Unity's Addressables, not Unity's: assets come from the stand-in game's content by key, and
// a load finishes at the host's next frame step.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    internal class LoadOperation<T>
    {
        internal AsyncOperationStatus status;
        internal T result;
        internal bool released;
        internal Action<AsyncOperationHandle<T>> completed;
    }

    public struct AsyncOperationHandle<T>
    {
        internal LoadOperation<T> operation;

        public event Action<AsyncOperationHandle<T>> Completed
        {
            add
            {
                if (operation.status == AsyncOperationStatus.None)
                    operation.completed += value;
                else
                    value(this);
            }
            remove => operation.completed -= value;
        }

        public AsyncOperationStatus Status => operation.status;
        public T Result => operation.result;
        public bool IsValid() => operation != null && !operation.released;
    }
}

namespace UnityEngine.AddressableAssets
{
    public class AssetReference
    {
        public AssetReference(string key) => RuntimeKey = key;

        public object RuntimeKey { get; }

        public bool RuntimeKeyIsValid() => !string.IsNullOrEmpty(RuntimeKey as string);
    }

    public static class Addressables
    {
        private static readonly List<Action> pending = new List<Action>();

        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object
        {
            var handle = new AsyncOperationHandle<T> { operation = new LoadOperation<T>() };
            pending.Add(() =>
            {
                var operation = handle.operation;
                operation.result = RoR2.GameContent.Find(key as string) as T;
                operation.status = operation.result ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
                operation.completed?.Invoke(handle);
            });
            return handle;
        }

        /// <summary>
        /// In this stub, Release only marks the handle invalid and keeps the asset in Result.
        /// Addressables instead lowers the asset's reference count and can unload it.
        /// </summary>
        public static void Release<T>(AsyncOperationHandle<T> handle) => handle.operation.released = true;

        internal static void FinishLoads()
        {
            var loads = pending.ToArray();
            pending.Clear();
            foreach (var load in loads)
                load();
        }
    }
}
