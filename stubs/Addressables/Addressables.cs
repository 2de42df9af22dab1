// Stand-in for Unity's Addressables (UnityEngine.AddressableAssets) and the handles of its
// ResourceManager (UnityEngine.ResourceManagement.AsyncOperations). An asset is read by its key
// through the stand-in's asset loader (Data/<key>.json) at the moment it is asked for, so every
// handle comes back already finished: succeeded with its Result, or failed with the exception.
using System;
using System.Threading.Tasks;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<TObject>
    {
        internal TObject result;
        internal Exception exception;

        internal static AsyncOperationHandle<TObject> Done(TObject result) =>
            new AsyncOperationHandle<TObject> { result = result };

        internal static AsyncOperationHandle<TObject> Failed(Exception exception) =>
            new AsyncOperationHandle<TObject> { exception = exception };

        public TObject Result => result;

        public Task<TObject> Task => exception == null
            ? System.Threading.Tasks.Task.FromResult(result)
            : System.Threading.Tasks.Task.FromException<TObject>(exception);

        // The operation has finished already, so a handler runs as soon as it is added.
        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add { value?.Invoke(this); }
            remove { }
        }

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> handle) => default;
    }

    // What GameDBModel keeps to release; nothing is read from it.
    public struct AsyncOperationHandle { }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            try
            {
                return AsyncOperationHandle<TObject>.Done(AssetLoader.Load<TObject>(key?.ToString()));
            }
            catch (Exception e)
            {
                Debug.LogError("Addressables: could not load '" + key + "': " + e.Message);
                return AsyncOperationHandle<TObject>.Failed(e);
            }
        }

        // A loaded asset is held by nothing here, so releasing it frees nothing.
        public static void Release(AsyncOperationHandle handle) { }
    }
}
