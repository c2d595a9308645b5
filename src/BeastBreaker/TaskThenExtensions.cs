using System;
using System.Threading.Tasks;

namespace BeastBreaker
{
    public static class TaskThenExtensions
    {
        /// <summary>
        /// Hands the task's result to the continuation once it completes. The await resumes on the
        /// caller's context (the frame loop).
        /// </summary>
        public static async void Then<T>(this Task<T> task, Action<T> continuation)
        {
            continuation(await task);
        }
    }
}
