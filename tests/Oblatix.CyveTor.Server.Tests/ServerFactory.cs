/*
 * Hosts the real program in memory with configuration overrides, pointing it at a data folder
 * through Settings:DataDir. It serves as its own logger provider, so every formatted log message
 * ends up in Logs. A factory given no folder creates a temporary one and deletes it on dispose. A
 * factory given another factory's folder reuses it without deleting it, which lets tests see what
 * survives a restart.
 */
using System.Collections.Concurrent;
using System.Net.Http.Headers;
using System.Text;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Oblatix.CyveTor.Server.Tests;

/// <summary>
/// Starts the real program on a data folder of its own (a fresh temporary one unless given) and
/// keeps what it logs.
/// </summary>
public sealed class ServerFactory : WebApplicationFactory<Program>, ILoggerProvider
{
    private readonly Dictionary<string, string?> _settings;
    private readonly bool _ownsDataDir;

    public ServerFactory(string? dataDir = null, params (string Key, string? Value)[] settings)
    {
        // Only a factory that created its folder deletes it.
        _ownsDataDir = dataDir is null;
        DataDir = dataDir ?? Directory.CreateTempSubdirectory("cyvetor-test-").FullName;
        // Duplicate keys make ToDictionary throw. Settings:DataDir is always overwritten by this
        // factory's folder.
        _settings = settings.ToDictionary(a => a.Key, a => a.Value);
        _settings["Settings:DataDir"] = DataDir;
    }

    public string DataDir { get; }

    public ConcurrentQueue<string> Logs { get; } = new();

    /// <summary>
    /// A client that signs in with HTTP Basic credentials as the user.
    /// </summary>
    public HttpClient CreateClient(string username)
    {
        var client = CreateClient();
        // The password is always "x"; the header carries base64 of "username:x".
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":x")));
        return client;
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        // The tests rely on these in-memory keys replacing the same keys from the program's own
        // configuration.
        builder.ConfigureAppConfiguration(a => a.AddInMemoryCollection(_settings));
        builder.ConfigureLogging(a => a.AddProvider(this));
    }

    protected override void Dispose(bool disposing)
    {
        // The base dispose shuts the server down first, so the folder is deleted only after the
        // program has stopped with it.
        base.Dispose(disposing);
        if (disposing && _ownsDataDir && Directory.Exists(DataDir))
        {
            Directory.Delete(DataDir, true);
        }
    }

    /// <summary>
    /// Every logger category writes to the same queue.
    /// </summary>
    ILogger ILoggerProvider.CreateLogger(string categoryName) => new Logger(Logs);

    /// <summary>
    /// The factory and ILoggerProvider share one IDisposable, and this maps it to the factory's
    /// Dispose.
    /// </summary>
    void IDisposable.Dispose() => Dispose();

    private sealed class Logger(ConcurrentQueue<string> logs) : ILogger
    {
        /// <summary>
        /// Scopes are not supported; callers get no scope object.
        /// </summary>
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        public bool IsEnabled(LogLevel logLevel) => true;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            // Only the formatted message is kept. A concurrent queue is used because log calls can
            // come from several threads at once.
            logs.Enqueue(formatter(state, exception));
        }
    }
}
