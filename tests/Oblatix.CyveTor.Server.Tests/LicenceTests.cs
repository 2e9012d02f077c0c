/*
 * Exercises licensing against a full in-memory server: reading the licence from the global client
 * settings, storing a trial, refusing a licence key, choosing the web-categorization API key
 * provider, and hashing licence keys. Licence state lives in the global client settings JSON.
 * Tests therefore write it through a GlobalAppSettings updater and read it back through
 * LicenseInfoProvider. A second factory on the same data folder shows what survives a restart.
 */
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Server.Licensing;
using Oblatix.CyveTor.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat.ApiKeyProvider;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DocumentDb;

namespace Oblatix.CyveTor.Server.Tests;

public class LicenceTests
{
    /// <summary>
    /// Replaces the whole global client settings with the given JSON text. The change is stored
    /// only once the updater is committed, and the updater is disposed afterwards.
    /// </summary>
    private static async Task StoreGlobalClientSettingsAsync(ServerFactory factory, string global)
    {
        using var updater = await factory.Services.GetRequiredService<GlobalAppSettings>().GetUpdaterForGlobalScopeAsync(default);
        updater.SetClientSettings(new Shared.AppSettings.ClientSettings { Global = global });
        await updater.CommitAsync(default);
    }

    [Fact]
    public void SignedConfigEntryWritesItsPrivateKeyOnlyWithSecrets()
    {
        var entry = new SignedConfigEntry { Title = "t" };
        // The string looked up by that id appears in the XML only when secrets are asked for.
        Assert.Contains(StringLookup.Get(36677), entry.ToXmlString(true));
        Assert.DoesNotContain(StringLookup.Get(36677), entry.ToXmlString(false));
    }

    [Fact]
    public async Task LicenceIsReadAsNoneTrialOrUnknownKey()
    {
        using var factory = new ServerFactory();
        var reader = factory.Services.GetRequiredService<LicenseInfoProvider>();
        // A fresh data folder holds no licence, so nothing is read.
        Assert.Null(reader.GetLicenseInfo());

        // Updating with an empty pair stores a trial, which reads back as the shared Unrestricted
        // identity, not a copy of it.
        await factory.Services.GetRequiredService<LicenseSettingsUpdater>().UpdateLicenseAsync(TagPair.Empty);
        Assert.Same(CurrentIdentity.Unrestricted, reader.GetLicenseInfo());

        // A licence value that is a padded name rather than the trial marker, under that looked-up
        // key, reads as no licence.
        await StoreGlobalClientSettingsAsync(factory, new JObject { [StringLookup.Get(35677)] = new JObject { ["license"] = " host-someone@example.com " } }.ToString());
        Assert.Null(reader.GetLicenseInfo());
    }

    [Fact]
    public async Task TrialIsStoredKeepingOtherSettingsAndLastsAcrossRestarts()
    {
        using var first = new ServerFactory();
        // An unrelated key ("other": 5) is stored first to show that storing the trial keeps it.
        await StoreGlobalClientSettingsAsync(first, "{\"other\":5}");
        await first.Services.GetRequiredService<LicenseSettingsUpdater>().UpdateLicenseAsync(TagPair.Empty);

        // The second factory reuses the first one's folder but does not own it. Disposing it
        // therefore leaves the folder for the first factory to delete.
        using var second = new ServerFactory(first.DataDir);
        var global = JObject.Parse(second.Services.GetRequiredService<GlobalAppSettings>().GetSnapshotForGlobalScope().GetClientSettings().Global!);
        Assert.Equal(5, (int)global["other"]!);
        // The trial is stored as "1" under "License" inside the object named by the looked-up key.
        Assert.Equal("1", (string?)global[StringLookup.Get(35677)]!["License"]);
        Assert.Same(CurrentIdentity.Unrestricted, second.Services.GetRequiredService<LicenseInfoProvider>().GetLicenseInfo());
    }

    [Fact]
    public async Task LicenceKeyIsRefusedBeforeAnySettingIsTouched()
    {
        using var factory = new ServerFactory();
        await factory.Services.GetRequiredService<LicenseSettingsUpdater>().UpdateLicenseAsync(TagPair.Empty);
        var settings = factory.Services.GetRequiredService<GlobalAppSettings>();
        // The snapshot is taken after the trial is stored, so the later comparison shows that the
        // refused call changed nothing.
        var before = settings.GetSnapshotForGlobalScope().GetClientSettings();

        await Assert.ThrowsAsync<InvalidOperationException>(() => factory.Services.GetRequiredService<LicenseSettingsUpdater>().UpdateLicenseAsync(TagPair.Create("host", "someone@example.com")));

        Assert.Equal(before, settings.GetSnapshotForGlobalScope().GetClientSettings());
        Assert.Same(CurrentIdentity.Unrestricted, factory.Services.GetRequiredService<LicenseInfoProvider>().GetLicenseInfo());
    }

    [Fact]
    public async Task WebCatKeyComesFromTheDocumentDatesUnderTheTrial()
    {
        using var factory = new ServerFactory();
        var documents = factory.Services.GetRequiredService<DocumentDatabase>();
        await documents.SaveAsync("notes", "1", new { Text = "a" });
        var provider = factory.Services.GetRequiredService<IWebCatApiKeyProvider>();
        Assert.IsType<HashedWebCatApiKeyProvider>(provider);
        // Without a licence no key is given, even though a document exists.
        Assert.Null(await provider.GetApiKeyAsync());

        await factory.Services.GetRequiredService<LicenseSettingsUpdater>().UpdateLicenseAsync(TagPair.Empty);
        var key = await provider.GetApiKeyAsync();
        // The part before the first '.' is base64 of the four bytes of today's UTC day number, so
        // it is eight characters of the 53-character key.
        Assert.Equal(53, key!.Length);
        Assert.Equal(Convert.ToBase64String(BitConverter.GetBytes(DateOnly.FromDateTime(DateTime.UtcNow).DayNumber)), key.Split('.')[0]);
        await documents.SaveAsync("notes", "2", new { Text = "b" });
        // A document saved after the key was first read leaves the key unchanged.
        Assert.Equal(key, await provider.GetApiKeyAsync());

        using var empty = new ServerFactory();
        await empty.Services.GetRequiredService<LicenseSettingsUpdater>().UpdateLicenseAsync(TagPair.Empty);
        // A trial on a store with no documents gives no key.
        Assert.Null(await empty.Services.GetRequiredService<IWebCatApiKeyProvider>().GetApiKeyAsync());
    }

    [Fact]
    public async Task WebCatKeyComesFromTheSettingsWithMultitenancy()
    {
        // With multitenancy on, the key comes from settings instead. The null first argument gives
        // this factory a fresh folder of its own.
        using var factory = new ServerFactory(null, ("Settings:multitenancy:enabled", "true"), ("Settings:automaticCategoryAssignment:apiKey", "first"));
        var provider = factory.Services.GetRequiredService<IWebCatApiKeyProvider>();
        Assert.Equal("first", await provider.GetApiKeyAsync());

        using (var updater = await factory.Services.GetRequiredService<GlobalAppSettings>().GetUpdaterForGlobalScopeAsync(default))
        {
            updater.Set("automaticCategoryAssignment.apiKey", "second");
            // A value set on an updater that has not been committed is not seen by the provider.
            Assert.Equal("first", await provider.GetApiKeyAsync());
            await updater.CommitAsync(default);
        }

        Assert.Equal("second", await provider.GetApiKeyAsync());
    }

    [Fact]
    public void LicenceKeyHashIsStable()
    {
        var hash = LicenseKeyHashGenerator.GenerateHash("key");
        // Hashing is deterministic and depends on the input; the result is 24 characters.
        Assert.Equal(24, hash.Length);
        Assert.Equal(hash, LicenseKeyHashGenerator.GenerateHash("key"));
        Assert.NotEqual(hash, LicenseKeyHashGenerator.GenerateHash("other"));
    }
}
