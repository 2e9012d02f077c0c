/*
 * Serves the API key stored under "automaticCategoryAssignment.apiKey" in global app settings and
 * reads it lazily. The settings-change callback only raises a refresh flag, and the next
 * GetApiKeyAsync reads a fresh snapshot. Both paths share one lock, so a change that arrives
 * during a read simply forces another read on the next call. The settings subscription stays
 * active until Dispose.
 */
using System;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.AppSettings;
using Microsoft.Extensions.Logging;

namespace Oblatix.CyveTor.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat.ApiKeyProvider;

public class CloudWebCatApiKeyProvider : IWebCatApiKeyProvider, IDisposable
{
    private readonly GlobalAppSettings _appSettings;
    private readonly ILogger<CloudWebCatApiKeyProvider> _logger;
    private readonly IDisposable _appSettingsSubscription;
    private string? _apiKey;
    private readonly object _syncRoot = new();
    /// <summary>
    /// Starts true so that the first call reads the setting.
    /// </summary>
    private bool _refreshApiKey = true;
    
    public CloudWebCatApiKeyProvider(GlobalAppSettings appSettings, ILogger<CloudWebCatApiKeyProvider> logger)
    {
        _appSettings = appSettings;
        _logger = logger;
        _appSettingsSubscription = appSettings.Subscribe(OnAppSettingsChanged);
    }
    
    public Task<string?> GetApiKeyAsync()
    {
        lock (_syncRoot)
        {
            if (_refreshApiKey)
            {
                var prev = _apiKey;
                _apiKey = _appSettings.GetSnapshot().Get<string>("automaticCategoryAssignment.apiKey");
            
                // Logging happens only when the value changes, so repeated refreshes that return
                // the same key produce no log entries.
                if (_apiKey != prev)
                {
                    _logger.LogInformation(_apiKey == "" ? "WebCat API key is not set" : "WebCat API key has been set");
                }
            
                _refreshApiKey = false;
            }

            return Task.FromResult(_apiKey);
        }
    }

    public void Dispose()
    {
        _appSettingsSubscription.Dispose();
    }

    private void OnAppSettingsChanged(IGlobalAppSettingsSnapshot _)
    {
        lock (_syncRoot)
        {
            _refreshApiKey = true;
        }
    }
}
