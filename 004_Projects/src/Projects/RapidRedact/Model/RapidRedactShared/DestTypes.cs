using System;

namespace RapidRedact
{
    /// <summary>
    /// Where redacted files can go (flags)
    /// </summary>
    [Flags]
    public enum DestTypes
    {
        /// <summary>
        /// No destinations
        /// </summary>
        None         = 0,

        /// <summary>
        /// File system destination
        /// </summary>
        File         = 0x01,

        /// <summary>
        /// Email destination
        /// </summary>
        Email        = 0x02,

        /// <summary>
        /// Printer destination
        /// </summary>
        Printer      = 0x04,

        /// <summary>
        /// Trim (content manager) destination
        /// </summary>
        Trim         = 0x08,

        /// <summary>
        /// SharePoint (content manager) destination
        /// </summary>
        SharePoint   = 0x10,

        /// <summary>
        /// Nuxeo (content manager) destination
        /// </summary>
        Ecm          = 0x20,

        /// <summary>
        /// All possible content managers 
        /// </summary>
        AllDocumentSystems = Trim + SharePoint + Ecm,

        /// <summary>
        /// Typical destinations (file system, e-mail, printer, Trim and Nuxeo)
        /// </summary>
        Standard = File + Email + Printer + Trim + Ecm
    }
}
