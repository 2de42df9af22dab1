// Stand-in for Unity's Addressables (UnityEngine.AddressableAssets) and the handles of its
// ResourceManager (UnityEngine.ResourceManagement.AsyncOperations). An asset is read by its key
// through the stand-in's asset loader (Data/<key>.json) at the moment it is asked for, so every
// handle comes back already finished: succeeded with its Result, or failed with the exception.
using System;
using System.Collections;
using System.Threading.Tasks;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    // The finished operation a handle points at.
    internal sealed class FinishedOperation
    {
        public object Result;
        public Exception Exception;
        public bool Released;
        public AsyncOperationStatus Status => Exception == null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
    }

    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        internal FinishedOperation op;

        internal static AsyncOperationHandle<TObject> Done(TObject result) =>
            new AsyncOperationHandle<TObject> { op = new FinishedOperation { Result = result } };

        internal static AsyncOperationHandle<TObject> Failed(Exception exception) =>
            new AsyncOperationHandle<TObject> { op = new FinishedOperation { Exception = exception } };

        public TObject Result => op != null && op.Result is TObject r ? r : default;
        public AsyncOperationStatus Status => op?.Status ?? AsyncOperationStatus.None;
        public bool IsDone => op != null;
        public Exception OperationException => op?.Exception;
        public bool IsValid() => op != null && !op.Released;

        public Task<TObject> Task => op == null || op.Exception == null
            ? System.Threading.Tasks.Task.FromResult(Result)
            : System.Threading.Tasks.Task.FromException<TObject>(op.Exception);

        // The operation has finished already, so a handler runs as soon as it is added.
        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add { value?.Invoke(this); }
            remove { }
        }

        public TObject WaitForCompletion() => Result;

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> handle) =>
            new AsyncOperationHandle { op = handle.op };

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset() { }
    }

    public struct AsyncOperationHandle : IEnumerator
    {
        internal FinishedOperation op;

        public object Result => op?.Result;
        public AsyncOperationStatus Status => op?.Status ?? AsyncOperationStatus.None;
        public bool IsDone => op != null;
        public Exception OperationException => op?.Exception;
        public bool IsValid() => op != null && !op.Released;

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset() { }
    }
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

        public static void Release(AsyncOperationHandle handle)
        {
            if (handle.op != null) handle.op.Released = true;
        }
    }
}
