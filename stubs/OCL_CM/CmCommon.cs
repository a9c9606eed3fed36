// Stand-in for the shared types of the outside OCL_CM_Common library: the Content Manager (records
// management) connection and record interfaces, and the values they pass, as the suite uses them.
using System;
using System.Collections.Generic;

namespace OCL_CM_Common
{
    /// <summary>A connection to Content Manager (through the .NET SDK or the Service API).</summary>
    public interface ICmConnection : IDisposable
    {
        /// <summary>Copies the record's current electronic document to directory/fileName (its own file name when
        /// fileName is empty); returns that path.</summary>
        string DownloadDocument(long uri, string directory, string fileName);

        /// <summary>The record, or null when there is none with that uri.</summary>
        ICmRecord GetRecord(long uri, List<string> properties = null);

        /// <summary>The records a search finds; searches understood: "container:&lt;uri&gt;".</summary>
        List<ICmRecord> GetRecords(string query, List<string> properties = null);

        List<CmRecordType> GetRecordTypes(string status);

        /// <summary>Adds a document to a record (a new record, or a revision of an existing one); returns its uri.</summary>
        long UploadDocument(UploadDocumentParams uploadParams);

        void UpdateCustomField(ICmRecord record, string fieldName, long value);
    }

    public interface ICmRecord
    {
        long Uri { get; }
        string Number { get; }
        string Title { get; }
        string Extension { get; }
        int RevisionNumber { get; }
        CmRecordType RecordType { get; }
        bool IsContainer { get; }
        bool IsElectronic { get; }
        CmRecordRef Container { get; }
        List<CmRelationship> ChildRelationships { get; }

        /// <summary>A custom field's value as a number, or null when the record has no value for it.</summary>
        long? GetFieldValueLong(string fieldName);
    }

    public class CmRecordType
    {
        public long Uri { get; set; }
        public string Name { get; set; }
    }

    public class CmRecordRef
    {
        public long Uri { get; set; }
    }

    public class CmRelationship
    {
        public string RelationType { get; set; }
        public long RelatedRecordUri { get; set; }
    }

    public class UploadDocumentParams
    {
        public UploadDocumentParams(string filePath)
        {
            FilePath = filePath;
        }

        /// <summary>The existing record to add the document to; 0 to make a new record.</summary>
        public long Uri { get; set; }
        public bool MakeNewRevision { get; set; }
        public string Title { get; set; }
        public long RecordTypeUri { get; set; }
        public long ContainerUri { get; set; }

        internal string FilePath { get; }
    }

    public class CmConnectResult
    {
        public bool Connected { get; internal set; }
        public Exception Exception { get; internal set; }
        public string Message { get; internal set; }
    }
}
