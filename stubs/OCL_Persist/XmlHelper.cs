// Stand-in for the outside persistence library OCL_Persist: XmlHelper, IElement, BaseElement, reading XML into
// element classes (each names the classes of its child elements) and typed attribute access over System.Xml.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using OCL_Logging;

namespace OCL_Persist
{
    /// <summary>
    /// An element class. XmlHelper.Read creates one for each element (by its parameterless constructor),
    /// calls Start on the element's start tag, reads the child elements named in ChildTypes, skipping others,
    /// then calls End with those children and the element's text.
    /// </summary>
    public interface IElement
    {
        Dictionary<string, Type> ChildTypes { get; }

        void Start(XmlHelper helper);

        void End(IElement[] children, string content);
    }

    /// <summary>An element with no attributes, children or text of interest; derived classes override what they need.</summary>
    public abstract class BaseElement : IElement
    {
        public virtual Dictionary<string, Type> ChildTypes => new Dictionary<string, Type>();

        public virtual void Start(XmlHelper helper)
        {
        }

        public virtual void End(IElement[] children, string content)
        {
        }
    }

    /// <summary>
    /// Reads XML into element classes. Attribute getters without a default throw XmlException if the attribute
    /// is missing; any unreadable attribute value throws XmlException. Values are written and read in the
    /// invariant culture; booleans read true/false/1/0/yes/no in any case.
    /// </summary>
    public class XmlHelper
    {
        private readonly XmlReader reader;

        public XmlHelper(TextReader textReader)
        {
            var settings = new XmlReaderSettings { IgnoreComments = true, IgnoreProcessingInstructions = true };
            reader = XmlReader.Create(textReader, settings);
        }

        /// <summary>Reads the document element, which must be called elementName, as an elementType.</summary>
        public IElement Read(string elementName, Type elementType)
        {
            reader.MoveToContent();
            if (reader.NodeType != XmlNodeType.Element || reader.Name != elementName)
            {
                throw new XmlException($"Expected a <{elementName}> element but found <{reader.Name}>.");
            }
            return ReadElement(elementType);
        }

        public string GetStringAttribute(string name) => GetStringAttribute(reader, name);

        public string GetStringAttribute(string name, string defaultValue) => reader.GetAttribute(name) ?? defaultValue;

        public int GetIntAttribute(string name) => ParseInt(reader, name, Required(reader, name));

        public int GetIntAttribute(string name, int defaultValue)
        {
            string value = reader.GetAttribute(name);
            return value == null ? defaultValue : ParseInt(reader, name, value);
        }

        public double GetDoubleAttribute(string name)
        {
            string value = Required(reader, name);
            double result;
            if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
            {
                throw BadValue(reader, name, value, "a number");
            }
            return result;
        }

        public bool GetBoolAttribute(string name) => ParseBool(reader, name, Required(reader, name));

        public Guid GetGuidAttribute(string name, Guid defaultValue) => GetGuidAttribute(reader, name, defaultValue);

        public static string GetStringAttribute(XmlReader reader, string name) => Required(reader, name);

        public static bool GetBoolAttribute(XmlReader reader, string name, bool defaultValue)
        {
            string value = reader.GetAttribute(name);
            return value == null ? defaultValue : ParseBool(reader, name, value);
        }

        public static Guid GetGuidAttribute(XmlReader reader, string name, Guid defaultValue)
        {
            string value = reader.GetAttribute(name);
            Guid result;
            if (value == null)
            {
                return defaultValue;
            }
            if (!Guid.TryParse(value, out result))
            {
                throw BadValue(reader, name, value, "a GUID");
            }
            return result;
        }

        public static void SetAttribute(XmlWriter writer, string name, string value)
        {
            writer.WriteAttributeString(name, value);
        }

        public static void SetAttribute(XmlWriter writer, string name, int value)
        {
            writer.WriteAttributeString(name, value.ToString(CultureInfo.InvariantCulture));
        }

        public static void SetAttribute(XmlWriter writer, string name, double value)
        {
            writer.WriteAttributeString(name, value.ToString("R", CultureInfo.InvariantCulture));
        }

        public static void SetAttribute(XmlWriter writer, string name, bool value)
        {
            writer.WriteAttributeString(name, value ? "true" : "false");
        }

        public static void SetAttribute(XmlWriter writer, string name, Guid value)
        {
            writer.WriteAttributeString(name, value.ToString("D"));
        }

        private IElement ReadElement(Type elementType)
        {
            var element = (IElement)Activator.CreateInstance(elementType);
            var children = new List<IElement>();
            var content = new StringBuilder();
            bool empty = reader.IsEmptyElement;
            element.Start(this);
            if (!empty)
            {
                Dictionary<string, Type> childTypes = element.ChildTypes;
                while (reader.Read() && reader.NodeType != XmlNodeType.EndElement)
                {
                    Type childType;
                    if (reader.NodeType == XmlNodeType.Element && childTypes.TryGetValue(reader.Name, out childType))
                    {
                        children.Add(ReadElement(childType));
                    }
                    else if (reader.NodeType == XmlNodeType.Element)
                    {
                        Log.Warning($"Ignoring unexpected XML element <{reader.Name}>");
                        SkipToEnd();
                    }
                    else if (reader.NodeType == XmlNodeType.Text || reader.NodeType == XmlNodeType.CDATA)
                    {
                        content.Append(reader.Value);
                    }
                }
            }
            element.End(children.ToArray(), content.ToString());
            return element;
        }

        /// <summary>Moves from an element's start tag to its end tag.</summary>
        private void SkipToEnd()
        {
            if (reader.IsEmptyElement)
            {
                return;
            }
            int depth = reader.Depth;
            while (reader.Read() && !(reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth))
            {
            }
        }

        private static string Required(XmlReader reader, string name)
        {
            string value = reader.GetAttribute(name);
            if (value == null)
            {
                throw new XmlException($"The <{reader.Name}> element has no \"{name}\" attribute.");
            }
            return value;
        }

        private static int ParseInt(XmlReader reader, string name, string value)
        {
            int result;
            if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
            {
                throw BadValue(reader, name, value, "a whole number");
            }
            return result;
        }

        private static bool ParseBool(XmlReader reader, string name, string value)
        {
            switch (value.Trim().ToLowerInvariant())
            {
                case "true":
                case "1":
                case "yes":
                    return true;
                case "false":
                case "0":
                case "no":
                    return false;
                default:
                    throw BadValue(reader, name, value, "true or false");
            }
        }

        private static XmlException BadValue(XmlReader reader, string name, string value, string expected)
        {
            return new XmlException($"The \"{name}\" attribute of <{reader.Name}> is \"{value}\", not {expected}.");
        }
    }
}
