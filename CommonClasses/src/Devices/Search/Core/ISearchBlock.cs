/*
 * Declares a cancellable asynchronous device search that reports integer progress and returns a
 * FindDevices result.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace CommonClasses.Devices.Search.Core
{
    public interface ISearchBlock<T>
    {
        Task<FindDevices<T>> StartAsync(CancellationToken cancellationToken, IProgress<int> progress = null);
    }
}
