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
        Standard = File + Email + Printer + Trim + Ecm,

        /// <summary>Tablet device destination</summary>
        TabletDevice = 0x40,

        /// <summary>Remote client (the scanning tool's caller)</summary>
        RemoteClient = 0x80,

        /// <summary>Hosted client</summary>
        HostedClient = 0x100,

        /// <summary>Embedded client</summary>
        Embedded     = 0x200,

        /// <summary>Logging destination</summary>
        Logging      = 0x400,

        /// <summary>Him destination</summary>
        Him          = 0x800,

        /// <summary>Documents held by the viewer (Trapeze)</summary>
        TRAPEZE      = 0x1000,

        /// <summary>Every destination</summary>
        All          = 0x1FFF
    }
}
