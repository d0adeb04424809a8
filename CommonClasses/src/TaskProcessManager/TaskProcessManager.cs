using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace CommonClasses.TaskProcessManager
{
    static class TaskProcessManager
    {
        private static readonly ConcurrentDictionary<string, CancellationTokenSource> _tasks = new ConcurrentDictionary<string, CancellationTokenSource>();

        /// <summary>
        /// Creates and registers a new token source for the specified processId.
        /// </summary>
        public static CancellationToken Register(string processId)
        {
            if (string.IsNullOrWhiteSpace(processId))
                throw new ArgumentException("ProcessId is required");

            var cts = new CancellationTokenSource();
            // Ids are unique: a second Register with the same id throws until Cancel or Remove
            // frees it.
            if (!_tasks.TryAdd(processId, cts))
                throw new InvalidOperationException($"ProcessId '{processId}' is already registered.");

            // The source stays only in the dictionary, so Cancel or Remove must be called to
            // dispose it.
            return cts.Token;
        }

        /// <summary>
        /// Creates and registers a new CancellationTokenSource for the specified processId.
        /// Optionally links to an external CancellationToken (e.g., from a client).
        /// </summary>
        public static CancellationTokenSource Register(string processId, CancellationToken externalToken)
        {
            if (string.IsNullOrWhiteSpace(processId))
                throw new ArgumentException("ProcessId is required");

            // Link to the external token
            var cts = CancellationTokenSource.CreateLinkedTokenSource(externalToken);

            // The linked source also cancels when the external token does, but it stays registered
            // until Cancel or Remove.
            if (!_tasks.TryAdd(processId, cts))
                throw new InvalidOperationException($"ProcessId '{processId}' is already registered.");

            return cts;
        }

        /// <summary>
        /// Cancel task by processId
        /// </summary>
        public static bool Cancel(string processId)
        {
            // Removing before cancelling means a repeated Cancel returns false, so one source is
            // never cancelled or disposed twice.
            if (_tasks.TryRemove(processId, out var cts))
            {
                try
                {
                    cts?.Cancel();
                }
                finally
                {
                    // Dispose runs even if a registered callback throws during Cancel.
                    cts?.Dispose();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Remove task by processId
        /// </summary>
        public static void Remove(string processId)
        {
            // This disposes without cancelling, so tokens already handed out are never signalled.
            if (_tasks.TryRemove(processId, out var cts))
            {
                cts?.Dispose();
            }
        }

        /// <summary>
        /// Get list of all processIds
        /// </summary>
        public static IReadOnlyCollection<string> TaskIds => (IReadOnlyCollection<string>)_tasks.Keys;

        /// <summary>
        /// Get cancellation token by processId (allows passing into long-running operations)
        /// </summary>
        public static bool TryGetCancellationToken(string processId, out CancellationToken token)
        {
            if (_tasks.TryGetValue(processId, out var cts))
            {
                token = cts.Token;
                return true;
            }

            token = default;
            return false;
        }
    }
}
