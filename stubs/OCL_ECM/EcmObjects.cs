// Stand-in for the object types of the outside OCL_ECM client library (documents, folders, files, aliases,
// electronic objects, definitions, fields, links, renditions, catalogue values) as the suite reads them.
using System.Collections.Generic;

namespace OCL_ECM
{
    /// <summary>Id and type of an ECM object, as listed in folders, files and links.</summary>
    public class EcmObjectRef
    {
        public string Id { get; set; }
        public string Type { get; set; }
    }

    public class EcmDocument
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Extension { get; set; }
        public EcmObjectRef Parent { get; set; }
        public EcmObjectRef Definition { get; set; }
        public EcmObjectRef LatestOpenableVersion { get; set; }
        public int CurrentVersionNumber { get; set; }
    }

    public class EcmFolder
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public EcmObjectRef Parent { get; set; }

        public override string ToString() => Name;
    }

    /// <summary>An ECM file: a container of documents (its spine) with a definition and catalogue values.</summary>
    public class EcmFile
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public EcmObjectRef Definition { get; set; }

        public override string ToString() => Name;
    }

    public class EcmAlias
    {
        public EcmObjectRef Original { get; set; }
    }

    public class EcmElectronicObject
    {
        public string Id { get; set; }
        public EcmObjectRef Parent { get; set; }
    }

    public class EcmDefinition
    {
        public string Id { get; set; }
        public string InternalName { get; set; }
    }

    public class EcmField
    {
        public string Id { get; set; }
        public string InternalName { get; set; }
    }

    public class EcmLinkType
    {
        public string Id { get; set; }
    }

    public class EcmLink
    {
        public EcmLinkType LinkType { get; set; }
        public EcmObjectRef Target { get; set; }
    }

    public class EcmRendition
    {
        public EcmObjectRef Version { get; set; }
        public string FileType { get; set; }
        public string Format { get; set; }

        internal string DocumentId { get; set; }
        internal string FileName { get; set; }
    }

    public class EcmCatalogueValues
    {
        public List<EcmFieldValues> FieldValues { get; set; } = new List<EcmFieldValues>();
    }

    public class EcmFieldValues
    {
        public EcmObjectRef Field { get; set; }
        public List<EcmValue> Values { get; set; } = new List<EcmValue>();
    }

    public class EcmValue
    {
        public string Value { get; set; }
    }
}
