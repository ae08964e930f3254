namespace Lormera.Model
{
    /// <summary>
    /// A key and value carried by an option; "{SKIP_SURVEY}" = "1" skips the rest of a survey set.
    /// </summary>
    public class Filter
    {
        public int Id { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
