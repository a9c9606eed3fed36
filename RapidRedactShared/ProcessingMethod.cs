namespace RapidRedact
{
    /// <summary>
    /// Enum for the two ways for processing redactions in the original redaction gateway
    /// </summary>
    public enum ProcessingMethod 
    {
        /// <summary>The way Redaction Gateway worked before version 9.</summary>
        File        = 0, 
        
        /// <summary>The way Redaction Gateway works now.</summary>
        Printer     = 1,   

        /// <summary>The way Rapid Redact works - both raster and prtdrv files</summary>
        Hybrid      = 2
    }
}
