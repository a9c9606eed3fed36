namespace RapidRedact
{
    /// <summary>
    /// An exemption code that a redaction cites, with its description.
    /// </summary>
    public class ExemptionCode
    {
        /// <summary>
        /// Neither value is checked. Nulls are stored as given.
        /// </summary>
        public ExemptionCode(string code, string description)
        {
            Code = code;
            Description = description;
        }

        public string Code { get; }

        public string Description { get; }
    }
}
