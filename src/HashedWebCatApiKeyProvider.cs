/*
 * Supplies an API key from license data. It returns nothing when there is no license or the
 * license is disabled. When the database type is its default value, it returns the
 * document-derived tag. Otherwise it returns a Base64 MD5 digest of the connection string, so a
 * given connection string always maps to the same key.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat.ApiKeyProvider;
using Microsoft.Extensions.DependencyInjection;

internal class HashedWebCatApiKeyProvider : IWebCatApiKeyProvider
{
    private readonly LicenseInfoProvider _licenseInfoProvider;
    private readonly DocumentTagProvider _documentTagProvider;
    private readonly HashAlgorithm _hashAlgorithm = MD5.Create();

    public HashedWebCatApiKeyProvider(IServiceProvider sp)
    {
        _licenseInfoProvider = sp.GetRequiredService<LicenseInfoProvider>();
        _documentTagProvider = sp.GetRequiredService<DocumentTagProvider>();
    }

    public async Task<string?> GetApiKeyAsync()
    {
        var identity = _licenseInfoProvider.GetLicenseInfo();
        if (identity is null || identity.Settings.IsDisabled)
        {
            return null;
        }

        // `default` is the zero value of the database type.
        if (identity.Database.Type == default)
        {
            return await _documentTagProvider.GetVersionTagAsync();
        }

        return Convert.ToBase64String(_hashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(identity.Database.ConnectionString)));
    }
}
