/// <summary>
/// Derives the key blobs of a <see cref="SignedConfigEntry"/> from its signing provider.
/// </summary>
internal static class KeyLoader
{
    public static void LoadKeyBlobs(SignedConfigEntry entry)
    {
        entry.PublicKeyBlob = entry.SigningProvider.ExportRSAPublicKey();
        entry.PrivateKeyBlob = entry.SigningProvider.ExportRSAPrivateKey();
    }
}
