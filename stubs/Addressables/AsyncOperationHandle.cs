// Stand-in for Unity's ResourceManagement (namespace UnityEngine.ResourceManagement.AsyncOperations): the handle
// of an Addressables load, completed on a later frame by the frame loop.
using System;
using System.Threading.Tasks;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    internal interface IOperation
    {
        Task Task { get; }
        object Result { get; }
        bool IsDone { get; }
        AsyncOperationStatus Status { get; }
        Exception Error { get; }
        bool Released { get; }
        void Release();
    }

    /// <summary>One load: runs its work once on a later frame, then completes its task (with default on failure).</summary>
    internal sealed class Operation<T> : IOperation
    {
        public readonly TaskCompletionSource<T> source = new TaskCompletionSource<T>();
        public Action<AsyncOperationHandle<T>> completed;
        public T result;
        public AsyncOperationStatus status;
        public Exception error;
        public bool released;

        public Operation(Func<T> work)
        {
            UnityAsync.FrameLoop.Run(() => { Finish(work); return true; });
        }

        private void Finish(Func<T> work)
        {
            try { result = work(); status = AsyncOperationStatus.Succeeded; }
            catch (Exception e) {
                error = e;
                status = AsyncOperationStatus.Failed;
                Debug.LogError(e.GetType().Name + ": " + e.Message);
            }
            try { completed?.Invoke(new AsyncOperationHandle<T>(this)); }
            finally { source.SetResult(result); }
        }

        public Task Task => source.Task;
        object IOperation.Result => result;
        public bool IsDone => status != AsyncOperationStatus.None;
        public AsyncOperationStatus Status => status;
        public Exception Error => error;
        public bool Released => released;

        public void Release()
        {
            if (released) throw new InvalidOperationException("Attempting to use an invalid operation handle");
            released = true;
        }
    }

    public struct AsyncOperationHandle<TObject>
    {
        internal readonly Operation<TObject> op;

        internal AsyncOperationHandle(Operation<TObject> op) { this.op = op; }

        public Task<TObject> Task => op.source.Task;
        public TObject Result => op.result;
        public bool IsDone => op.IsDone;
        public AsyncOperationStatus Status => op.status;
        public Exception OperationException => op.error;
        public bool IsValid() => op != null && !op.released;

        /// <summary>Raised when the load finishes; a handler added after that is called at once.</summary>
        public event Action<AsyncOperationHandle<TObject>> Completed {
            add { if (op.IsDone) value(this); else op.completed += value; }
            remove { op.completed -= value; }
        }

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> handle) => new AsyncOperationHandle(handle.op);
    }

    /// <summary>An untyped handle (any load), e.g. for keeping handles of several types to release together.</summary>
    public struct AsyncOperationHandle
    {
        internal readonly IOperation op;

        internal AsyncOperationHandle(IOperation op) { this.op = op; }

        public Task Task => op.Task;
        public object Result => op.Result;
        public bool IsDone => op.IsDone;
        public AsyncOperationStatus Status => op.Status;
        public Exception OperationException => op.Error;
        public bool IsValid() => op != null && !op.Released;
    }
}
