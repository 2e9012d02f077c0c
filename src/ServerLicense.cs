/*
 * A System.ComponentModel.License carrying a key, quantity and name fixed at construction and
 * exposed read-only; nothing in the class changes them afterwards.
 */
using System.ComponentModel;

internal class ServerLicense : System.ComponentModel.License
{
    private string _licenseKey;
    private int _quantity;
    private string _licenseName;

    public ServerLicense(string licenseKey, int quantity, string licenseName)
    {
        _licenseKey = licenseKey;
        _quantity = quantity;
        _licenseName = licenseName;
    }

    public override string LicenseKey
    {
        get { return _licenseKey; }
    }

    public string LicenseName
    {
        get { return _licenseName; }
    }

    public int Quantity
    {
        get { return _quantity; }
    }

    /// <summary>
    /// Nothing is released here because the instance holds only strings and an integer.
    /// </summary>
    public override void Dispose()
    {
    }
}
