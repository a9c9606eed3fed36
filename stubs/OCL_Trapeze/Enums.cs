// Stand-in for OCL_Trapeze's small enums (ColourType, CompressionMethod, Units, DocumentTypes,
// CopyTiffFlags, MeasurementUnits, PDFFileOpenType). Members are the ones the suite names; where the suite
// spells one thing two ways the spellings are aliases with equal values, and values stay distinct
// wherever the suite uses them together as dictionary keys or switch labels.
using System;

namespace OCL_Trapeze
{
    /// <summary>Colour depth of a page image.</summary>
    public enum ColourType
    {
        /// <summary>Let the engine keep whatever the page has.</summary>
        Selectable = 0,
        Bitonal = 1,
        BW = Bitonal,
        BlackOrWhite1Bit = Bitonal,
        /// <summary>1 bit, dithered to white where unsure.</summary>
        White1Bit = 2,
        /// <summary>4 grey levels (2 bits).</summary>
        Gray4 = 3,
        /// <summary>4-bit grey (16 levels).</summary>
        Grey4 = 4,
        Gray16 = Grey4,
        /// <summary>8-bit grey (256 levels).</summary>
        Grey8 = 5,
        Gray256 = Grey8,
        Greyscale = Grey8,
        Colour4 = 6,
        Colour8 = 7,
        Colour64K = 8,
        Colour24 = 9,
        Colour16M = Colour24,
        Color = Colour24,
        JPEG_Colour64K = 10,
        JPEG_Colour16M = 11
    }

    /// <summary>Compression asked for when writing a TIFF page. The stand-in writes every page with lossless Deflate.</summary>
    public enum CompressionMethod
    {
        CcittGroup4 = 1,
        CCITT4 = CcittGroup4,
        Flate = 2,
        FlateSmall = 3,
        JpegOwn = 4,
        Defined = 5
    }

    /// <summary>Units of measurement (the "generic" units; TiffDocument.Units is the engine's own set).</summary>
    public enum Units : short
    {
        None = 0,
        Unknown = 1,
        Pixels = 2,
        Point = 3,
        Micrometre = 4,
        Millimetre = 5,
        Millimetres = Millimetre,
        Centimetre = 6,
        Centimetres = Centimetre,
        Decimetre = 7,
        Metre = 8,
        Decametre = 9,
        Kilometre = 10,
        Inch = 11,
        Inches = Inch,
        Link = 12,
        Foot = 13,
        Yard = 14,
        Rod = 15,
        Chain = 16,
        Furlong = 17,
        Mile = 18
    }

    /// <summary>Kinds of document TrapezeFile.GetDocumentType recognises.</summary>
    public enum DocumentTypes
    {
        Unknown = 0,
        Tiff = 1,
        TIF = Tiff,
        Pdf = 2,
        PDF = Pdf,
        Cvg = 3,
        Cvg3 = 4,
        RXF = 5,
        RRPDF = 6,
        /// <summary>Word, Excel, PowerPoint, RTF, OpenDocument. The suite sends these (and Pdf30) to its convert-to-PDF path.</summary>
        OfficeDocument = 7,
        Pdf30 = OfficeDocument,
        /// <summary>A single plain image (PNG, JPEG, BMP, GIF).</summary>
        Image = 8
    }

    /// <summary>Options for copying a TIFF page into another document.</summary>
    [Flags]
    public enum CopyTiffFlags
    {
        None = 0
    }

    /// <summary>Units shown in the engine's measuring UI (stored as a byte in the registry).</summary>
    public enum MeasurementUnits : byte
    {
    }

    /// <summary>How the viewer opens a PDF: as it is, or converted to TIFF pages for preview.</summary>
    public enum PDFFileOpenType
    {
        PDFFileOpenTypeNative = 0,
        PDFFileOpenTypePreview = 1
    }
}
