/*
 * Copies a shared report's id, hash, name, tag combinations and billable filter type into a flat
 * transfer resource. The tag array is assigned by reference, so the source and the resource share
 * one array. Create dereferences its argument directly, so the argument must not be null.
 */
using Oblatix.CyveTor.Server.SharedReports;

namespace Oblatix.CyveTor.Server.UserDataMoving.Target
{
    public class SharedReportResource
    {
        public int Id { get; set; }
        public string? Hash { get; set; }
        public string? Name { get; set; }
        public string[]? TagCombinations { get; set; }
        public int BillableFilterType { get; set; }

        public static SharedReportResource Create(SharedReport sharedReport) 
        {
            return new SharedReportResource
            {
                Id = sharedReport.Id,
                Hash = sharedReport.Hash,
                Name = sharedReport.Name,
                TagCombinations = sharedReport.TagCombinations,
                BillableFilterType = sharedReport.BillableFilterType
            };
        }
    }
}
