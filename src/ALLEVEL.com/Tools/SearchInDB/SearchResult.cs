/*
 * Holds one match: the table as schema.name, the column, the key values and the matched text.
 */
namespace SearchInDB
{
    public class SearchResult
    {
        public string Table { get; set; }
        public string Column { get; set; }
        public string PrimaryKey { get; set; }
        public string Value { get; set; }
    }
}
