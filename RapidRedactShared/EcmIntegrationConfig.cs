/*
 * Plain configuration objects with no behaviour: a top-level integration settings object holds
 * four instances of the same per-output document settings, for the redacted, audit, working and
 * reports outputs, alongside client, project and originals strings.
 */
namespace RapidRedact
{
    public class EcmIntegrationConfig
    {
        public int Version { get; set; }
        public string ClientId { get; set; }
        public EcmRedactDocumentConfig Redacted { get; set; }
        public EcmRedactDocumentConfig Audit { get; set; }
        public EcmRedactDocumentConfig Working { get; set; }
        public EcmRedactDocumentConfig Reports { get; set; }
        public string ProcessedOriginals { get; set; }
        public string ProjectDocumentId { get; set; }
    }

    public class EcmRedactDocumentConfig
    {
        public bool CorporateValue { get; set; }
        public bool Publish { get; set; }
        public bool UseFileNamePrefixesSetting { get; set; }
        public string NamePrefix { get; set; }
        public string NameSuffix { get; set; }
        public string VersionReason { get; set; }
        public string OutputFolder { get; set; }
    }
}
