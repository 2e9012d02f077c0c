/*
 * Streams an async sequence as newline-delimited JSON: each item is serialized with the shared
 * non-indented UI options, then a newline is written and the stream flushed so readers get items
 * as they arrive.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.Ui
{
    public static class AsyncEnumerableUiRequestExtensions
    {
        private static readonly byte[] NewLine = "\n"u8.ToArray();

        public static async Task WriteToNdJsonStreamAsync<T>(this IAsyncEnumerable<T> items, Stream stream, CancellationToken cancellationToken = default)
        {
            await foreach (var item in items.WithCancellation(cancellationToken))
            {
                // Serialization ignores the token, so cancellation cannot stop an object partway
                // through being written.
                await JsonSerializer.SerializeAsync(stream, item, typeof(T), UiRequestJsonOptions.DefaultNotIndented, CancellationToken.None);
                await stream.WriteAsync(NewLine, cancellationToken);
                await stream.FlushAsync(cancellationToken);
            }
        }
    }
}
