/*
 * Three event types, for no, one or two arguments, share the handler list kept by
 * AsyncCallbackList and differ only in how Invoke calls each handler. The + operator creates the
 * instance on first use, so an event field may start out null, and - on a null field leaves it
 * null. Invoke needs an instance, so a field that may still be null has to be checked or called
 * with ?. first. The returned task completes only after every handler's task has completed, and
 * the first exception stops the remaining handlers.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace BeastBreaker
{
    /// <summary>
    /// Ordered async multicast shared by the AsyncCallback types: handlers return a Task (awaited)
    /// or nothing, and Invoke runs them one after another in the order they were added. Invoke
    /// runs over a copy, so handlers may add or remove handlers while it runs.
    /// </summary>
    public abstract class AsyncCallbackList
    {
        /// <summary>
        /// Duplicates are kept: a handler added twice runs twice on each Invoke.
        /// </summary>
        private readonly List<Delegate> handlers = new List<Delegate>();

        protected void Add(Delegate handler)
        {
            // A null handler is ignored, so adding null never puts an entry in the list.
            if (handler != null) handlers.Add(handler);
        }

        protected void Remove(Delegate handler)
        {
            // Removes only the most recently added copy, as removing from a C# multicast delegate
            // does. Delegates compare by target and method, so a new lambda never matches an
            // earlier one, and removing a handler that is absent does nothing.
            int index = handlers.LastIndexOf(handler);
            if (index >= 0) handlers.RemoveAt(index);
        }

        protected async Task InvokeAll(Func<Delegate, Task> run)
        {
            // Because the loop walks a copy, a handler removed by an earlier handler still runs in
            // this pass, and one added during the pass waits for the next Invoke.
            foreach (Delegate handler in handlers.ToArray())
            {
                try
                {
                    // Synchronous handlers give null, which becomes a completed task so the loop
                    // goes straight on to the next handler.
                    await (run(handler) ?? Task.CompletedTask);
                }
                catch (Exception exception)
                {
                    // Logged here too, since many callers fire and forget the returned task.
                    Debug.LogError($"Exception in callback handler {handler.Method.DeclaringType?.Name}.{handler.Method.Name}: {exception}");
                    // Rethrowing ends the loop, so later handlers in this Invoke don't run, and
                    // the returned task faults with the same exception.
                    throw;
                }
            }
        }
    }

    public class AsyncCallback : AsyncCallbackList
    {
        public Task Invoke() => InvokeAll(handler =>
        {
            // The operators only ever add a Func<Task> or an Action, so a handler that is not the
            // async form can always be cast to Action here.
            if (handler is Func<Task> asyncHandler) return asyncHandler();
            ((Action)handler)();
            return null;
        });

        public static AsyncCallback operator +(AsyncCallback callback, Func<Task> handler) => Added(callback, handler);
        public static AsyncCallback operator +(AsyncCallback callback, Action handler) => Added(callback, handler);
        public static AsyncCallback operator -(AsyncCallback callback, Func<Task> handler) => Removed(callback, handler);
        public static AsyncCallback operator -(AsyncCallback callback, Action handler) => Removed(callback, handler);

        private static AsyncCallback Added(AsyncCallback callback, Delegate handler)
        {
            // Returning the instance is what lets `field += handler` store a new list in a field
            // that was null.
            callback ??= new AsyncCallback();
            callback.Add(handler);
            return callback;
        }

        private static AsyncCallback Removed(AsyncCallback callback, Delegate handler)
        {
            callback?.Remove(handler);
            return callback;
        }
    }

    public class AsyncCallback<T> : AsyncCallbackList
    {
        /// <summary>
        /// Same dispatch as the parameterless version, passing arg to every handler.
        /// </summary>
        public Task Invoke(T arg) => InvokeAll(handler =>
        {
            if (handler is Func<T, Task> asyncHandler) return asyncHandler(arg);
            ((Action<T>)handler)(arg);
            return null;
        });

        public static AsyncCallback<T> operator +(AsyncCallback<T> callback, Func<T, Task> handler) => Added(callback, handler);
        public static AsyncCallback<T> operator +(AsyncCallback<T> callback, Action<T> handler) => Added(callback, handler);
        public static AsyncCallback<T> operator -(AsyncCallback<T> callback, Func<T, Task> handler) => Removed(callback, handler);
        public static AsyncCallback<T> operator -(AsyncCallback<T> callback, Action<T> handler) => Removed(callback, handler);

        private static AsyncCallback<T> Added(AsyncCallback<T> callback, Delegate handler)
        {
            callback ??= new AsyncCallback<T>();
            callback.Add(handler);
            return callback;
        }

        private static AsyncCallback<T> Removed(AsyncCallback<T> callback, Delegate handler)
        {
            callback?.Remove(handler);
            return callback;
        }
    }

    public class AsyncCallback<T1, T2> : AsyncCallbackList
    {
        /// <summary>
        /// Same dispatch again, passing both arguments to every handler.
        /// </summary>
        public Task Invoke(T1 arg1, T2 arg2) => InvokeAll(handler =>
        {
            if (handler is Func<T1, T2, Task> asyncHandler) return asyncHandler(arg1, arg2);
            ((Action<T1, T2>)handler)(arg1, arg2);
            return null;
        });

        public static AsyncCallback<T1, T2> operator +(AsyncCallback<T1, T2> callback, Func<T1, T2, Task> handler) => Added(callback, handler);
        public static AsyncCallback<T1, T2> operator +(AsyncCallback<T1, T2> callback, Action<T1, T2> handler) => Added(callback, handler);
        public static AsyncCallback<T1, T2> operator -(AsyncCallback<T1, T2> callback, Func<T1, T2, Task> handler) => Removed(callback, handler);
        public static AsyncCallback<T1, T2> operator -(AsyncCallback<T1, T2> callback, Action<T1, T2> handler) => Removed(callback, handler);

        private static AsyncCallback<T1, T2> Added(AsyncCallback<T1, T2> callback, Delegate handler)
        {
            callback ??= new AsyncCallback<T1, T2>();
            callback.Add(handler);
            return callback;
        }

        private static AsyncCallback<T1, T2> Removed(AsyncCallback<T1, T2> callback, Delegate handler)
        {
            callback?.Remove(handler);
            return callback;
        }
    }
}
