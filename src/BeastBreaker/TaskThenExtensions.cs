using System;
using System.Threading.Tasks;
using UnityEngine;

namespace BeastBreaker
{
    public static class TaskThenExtensions
    {
        /// <summary>
        /// Hands the task's result to the continuation once it completes. The await resumes on the
        /// caller's context (the frame loop), and exceptions are logged instead of lost.
        /// </summary>
        public static async void Then<T>(this Task<T> task, Action<T> continuation)
        {
            T result;
            try
            {
                result = await task;
            }
            catch (Exception exception)
            {
                Debug.LogError($"Task failed before Then: {exception}");
                return;
            }

            try
            {
                continuation?.Invoke(result);
            }
            catch (Exception exception)
            {
                Debug.LogError($"Exception in Then continuation: {exception}");
            }
        }
    }
}
