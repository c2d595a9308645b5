// Stand-in for Unity's ResourceManagement (namespace UnityEngine.ResourceManagement.AsyncOperations): the handle
// of an Addressables load, completed on a later frame by the frame loop.
using System;
using System.Threading.Tasks;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    /// <summary>One load: runs its work once on a later frame, then completes its task (with default on failure).</summary>
    internal sealed class Operation<T>
    {
        public readonly TaskCompletionSource<T> source = new TaskCompletionSource<T>();
        public T result;
        public AsyncOperationStatus status;
        public bool released;

        public Operation(Func<T> work)
        {
            UnityAsync.FrameLoop.Run(() => { Finish(work); return true; });
        }

        private void Finish(Func<T> work)
        {
            try { result = work(); status = AsyncOperationStatus.Succeeded; }
            catch (Exception e) {
                status = AsyncOperationStatus.Failed;
                Debug.LogError(e.GetType().Name + ": " + e.Message);
            }
            source.SetResult(result);
        }

        public bool IsDone => status != AsyncOperationStatus.None;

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
    }
}
