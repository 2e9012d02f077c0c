namespace Oblatix.CyveTor.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat.ApiKeyProvider;

public interface IWebCatApiKeyProvider
{
    Task<string?> GetApiKeyAsync();
}
