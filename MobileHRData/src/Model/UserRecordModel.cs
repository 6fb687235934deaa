/*
 * Pairs a name with a count of records.
 */
namespace MobileHR.Data.Model
{
    public class UserRecordModel
    {
        public string Name { get; set; }
        public int RecordCount { get; set; }
    }
}
