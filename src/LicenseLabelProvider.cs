/// <summary>
/// Returns a fixed label string fetched from StringLookup by its id.
/// </summary>
internal class LicenseLabelProvider
{
	public string GetLabel()
	{
		return StringLookup.Get(35655);
	}
}
