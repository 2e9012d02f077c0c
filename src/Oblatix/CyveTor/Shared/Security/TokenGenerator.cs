using System.Security.Cryptography;

namespace Oblatix.CyveTor.Shared.Security;

public class TokenGenerator
{
    public string? Generate() => Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
}
