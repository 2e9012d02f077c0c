/*
 * Derives a cached tag from the document store. It finds the smallest UpdatedUtcTime across the
 * document metadata and reduces it to a day number. It then signs those bytes with HMAC-SHA256
 * under a fixed UTF-8 key. The first GetVersionTagAsync call computes the result, and every later
 * call reuses it, including a null result.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.DocumentDb;

internal class DocumentTagProvider
{
    private readonly DocumentDatabase _documentDatabase;
    private string? _apiKeySeed;
    private bool _isApiKeySeedCalculated;
    private readonly string _hashKeyUtf8;
    
    public DocumentTagProvider(DocumentDatabase documentDatabase)
    {
        _documentDatabase = documentDatabase;
        _hashKeyUtf8 = "<webcat-hmac-key>";
    }

    /// <summary>
    /// The result has the form "base64(input).base64(HMAC of input)", so the signed bytes travel
    /// alongside their signature.
    /// </summary>
    private string? ComputeApiKeySeed(byte[] hashKey)
    {
        using var hmacSha256 = new HMACSHA256(Encoding.UTF8.GetBytes(_hashKeyUtf8));
        var generationHash = hmacSha256.ComputeHash(hashKey);
        return Convert.ToBase64String(hashKey) + "." + Convert.ToBase64String(generationHash);
    }

    public async Task<string?> GetVersionTagAsync()
    {
        if (!_isApiKeySeedCalculated)
        {
            var metadataArray = await _documentDatabase.GetMetadataAsync("*", DocumentQuery.All).ToArrayAsync();
            var oldestDocument = metadataArray.MinBy(a => a.UpdatedUtcTime);
            var lastUpdated = oldestDocument?.UpdatedUtcTime;
            // Only the date part is kept, so any two timestamps on the same UTC day give the same
            // tag.
            var lastUpdatedDate = lastUpdated != null ? DateOnly.FromDateTime(lastUpdated.Value) : (DateOnly?)null;
            if (lastUpdatedDate == null)
            {
                _apiKeySeed = null;
            }
            else
            {
                // DayNumber counts days since 0001-01-01, and BitConverter lays the int out in the
                // machine's byte order.
                var dateBuff = BitConverter.GetBytes(lastUpdatedDate.Value.DayNumber);
                _apiKeySeed = ComputeApiKeySeed(dateBuff);
            }
            // The flag is set even when the seed is null, so an empty store is not queried again.
            _isApiKeySeedCalculated = true;
        }

        return _apiKeySeed;
    }
}
