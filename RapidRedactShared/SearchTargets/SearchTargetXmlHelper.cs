/*
 * Converts between a list of redaction search targets and its XML form, in both directions.
 * Reading walks an XmlReader node by node. ReadNode dispatches on the element name to per-kind
 * handlers. Each handler stashes attributes in pending fields and pushes open elements on a name
 * stack to check nesting. It builds a target when its element ends, so any nested exemption codes
 * are collected first. Failures are caught and set BadXml, keeping the targets read before them.
 * Writing walks the list and emits one element per target kind, with an optional exemption code
 * list inside each.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using OCL_Logging;
using OCL_Persist;
using OCL_Trapeze;

namespace RapidRedact.SearchTargets
{
	/// <summary>
	/// The SearchTargets list is held by reference, so edits made to it show up in later GetXml and
	/// WriteToFile calls.
	/// </summary>
	public class SearchTargetXmlHelper
	{
		#region constructor

		/// <summary>
		/// Whitespace-only input yields an empty list without parsing, leaving BadXml false. Any
		/// other text goes through ReadXml, which catches parse failures itself.
		/// </summary>
		public SearchTargetXmlHelper(string xml)
		{
			if (xml == null)
			{
				throw new ArgumentNullException("xml");
			}
			if (xml.Trim().Length == 0)
			{
				_searchTargets = new List<SearchTarget>();
				return;
			}
			Log.Verbose($"Reading redaction targets from a {xml.Length}-character XML string");
			using (TextReader xmlTextReader = new StringReader(xml))
			{
				_searchTargets = ReadXml(xmlTextReader);
			}
		}

		/// <summary>
		/// The reader is not disposed here. ReadXml closes only the XmlReader wrapped around it,
		/// and default XmlReaderSettings leave the underlying TextReader open.
		/// </summary>
		public SearchTargetXmlHelper(TextReader xmlTextReader)
		{
			if (xmlTextReader == null)
			{
				throw new ArgumentNullException("xmlTextReader");
			}
			_searchTargets = ReadXml(xmlTextReader);
		}

		/// <summary>
		/// Takes the caller's list without copying it, for writing out with GetXml or WriteToFile.
		/// </summary>
		public SearchTargetXmlHelper(List<SearchTarget> searchTargets)
		{
			if (searchTargets == null)
			{
				throw new ArgumentNullException("searchTargets");
			}
			_searchTargets = searchTargets;
		}

		#endregion

		#region public methods

		/// <summary>
		/// Unindented output, suited to storing the whole list as one string value.
		/// </summary>
		public string GetXml()
		{
			StringBuilder newXml = new StringBuilder();
			MakeXmlString(newXml);
			Log.Verbose($"Wrote search targets to a {newXml.Length}-character XML string");
			return newXml.ToString();
		}

		/// <summary>
		/// The folder is created first when the path names one, and StreamWriter overwrites any
		/// existing file.
		/// </summary>
		public void WriteToFile(string filePath)
		{
			EnsureFolderExists(Path.GetDirectoryName(filePath));
			using (TextWriter destination = new StreamWriter(filePath))
			{
				// MakeXmlFile sets CloseOutput, so disposing its XmlWriter already closes
				// destination.
				MakeXmlFile(destination);
				destination.Close();
			}
		}

		#endregion

		#region public properties

		/// <summary>
		/// Returns the live list, not a copy; after a failed read it holds the targets parsed
		/// before the failure.
		/// </summary>
		public List<SearchTarget> SearchTargets
		{
			get
			{
				return _searchTargets;
			}
		}

		/// <summary>
		/// True after an exception, an unknown node name, an unexpected node type, an unresolved
		/// canned target name or elements left unclosed at the end. Targets dropped for licensing
		/// leave it false.
		/// </summary>
		public bool BadXml
		{
			get
			{
				return _badXml;
			}
		}

		#endregion

		#region private methods: read xml

		/// <summary>
		/// Any exception from the node loop stops parsing, including those thrown on purpose for
		/// missing attributes or bad nesting. The partial list is still returned and BadXml is set.
		/// </summary>
		private List<SearchTarget> ReadXml(TextReader xml)
		{
			XmlReaderSettings settings = new XmlReaderSettings();
			XmlReader xmlReader = XmlReader.Create(xml, settings);
			List<SearchTarget> searchTargets = new List<SearchTarget>();
			try
			{
				ReadXml(xmlReader, searchTargets);
			}
			catch (Exception e)
			{
				_badXml = true;
				Log.Error(e, "Failure while reading search targets XML");
			}
			finally
			{
				xmlReader.Close();
			}
			return searchTargets;
		}

		/// <summary>
		/// The stack is cleared so a parse starts at depth zero. Anything still on it after the
		/// last node means an element was opened but never closed.
		/// </summary>
		private void ReadXml(XmlReader reader, List<SearchTarget> searchTargets)
		{
			_elementNames.Clear();
			while (reader.Read())
			{
				ReadNode(reader, searchTargets);
			}
			if (_elementNames.Count > 0)
			{
				_badXml = true;
			}
		}

		/// <summary>
		/// Dispatch is by node name only, so a start tag and its end tag reach the same handler,
		/// which then switches on node type. Nameless nodes such as whitespace have an empty Name
		/// and match WhitespaceNodeName. Any other unknown name marks the XML bad, but parsing
		/// continues.
		/// </summary>
		private void ReadNode(XmlReader reader, List<SearchTarget> searchTargets)
		{
			string nodeName = reader.Name;
			XmlNodeType nodeType = reader.NodeType;
			switch (nodeName)
			{
				case SearchTargetListNodeName:
					HandleTargetListNode(reader);
					break;

				case PlainTextTargetNodeName:
					HandlePlainTextTargetNode(reader, searchTargets);
					break;

				case CannedSearchTargetNodeName:
					HandleCannedTargetNode(reader, searchTargets);
					break;

				case BracketedTextTargetNodeName:
					HandleBracketedTextTargetNode(reader, searchTargets);
					break;

				case CustomRegExTargetNodeName:
					HandleCustomRegExTargetNode(reader, searchTargets);
					break;

				case ExemptionCodeListNodeName:
					HandleExCodeListNode(reader);
					break;

				case ExemptionCodeNodeName:
					HandleExCodeNode(reader);
					break;

				//legacy tags
				case OldPlainTextSearchTargetNodeName:
					HandleOldPlainTextTargetNode(reader, searchTargets);
					break;

				case OldRegexSearchTargetNodeName:
					HandleOldRegExTargetNode(reader, searchTargets);
					break;

				case XmlDeclarationNodeName:
				case WhitespaceNodeName:
					break;

				default:
					_badXml = true;
					Log.Warning($"Discarding {nodeType} node \"{nodeName}\"");
					break;
			}
		}

		/// <summary>
		/// Only non-empty elements are pushed, because a self-closing element produces no
		/// EndElement to pop it.
		/// </summary>
		private void HandleTargetListNode(XmlReader reader)
		{
			string nodeName = reader.Name;
			XmlNodeType nodeType = reader.NodeType;
			switch (nodeType)
			{
				case XmlNodeType.Element:
					if (!reader.IsEmptyElement)
					{
						OpeningNode(nodeName);
					}
					break;

				case XmlNodeType.EndElement:
					ClosingNode(nodeName);
					break;

				default:
					UnexpectedNodeType(nodeType, nodeName);
					break;
			}
		}

		/// <summary>
		/// On the start tag the attributes are stashed in fields. A self-closing element becomes a
		/// target at once; otherwise the element is pushed, and the target is built at its end tag
		/// after any nested ExemptionCodeList has filled _exemptionCodes. Case sensitivity defaults
		/// to false here but to true for CustomRegExTarget. New-format elements carry no colour, so
		/// the display colour is reset.
		/// </summary>
		private void HandlePlainTextTargetNode(XmlReader reader, List<SearchTarget> searchTargets)
		{
			string nodeName = reader.Name;
			XmlNodeType nodeType = reader.NodeType;
			switch (nodeType)
			{
				case XmlNodeType.Element:
					CheckParentElement(SearchTargetListNodeName, nodeName);
					_searchTargetId = XmlHelper.GetGuidAttribute(reader, IdAttributeName, Guid.NewGuid());
					_targetText = XmlHelper.GetStringAttribute(reader, TargetTextAttributeName);
					_caseSensitive = XmlHelper.GetBoolAttribute(reader, CaseSensitiveAttributeName, false);
					_wholeWord = XmlHelper.GetBoolAttribute(reader, WholeWordAttributeName, false);
					_displayColour = TrapezeColour.NoColour;
					if (reader.IsEmptyElement)
					{
						AddPlainTextSearchTarget(searchTargets);
						return;
					}
					OpeningNode(nodeName);
					return;

				case XmlNodeType.EndElement:
					AddPlainTextSearchTarget(searchTargets);
					ClosingNode(nodeName);
					return;

				default:
					UnexpectedNodeType(nodeType, nodeName);
					return;
			}
		}

		/// <summary>
		/// Only the canned search name is read; the target itself is looked up by that name when it
		/// is built.
		/// </summary>
		private void HandleCannedTargetNode(XmlReader reader, List<SearchTarget> searchTargets)
		{
			string nodeName = reader.Name;
			XmlNodeType nodeType = reader.NodeType;
			switch (nodeType)
			{
				case XmlNodeType.Element:
					CheckParentElement(SearchTargetListNodeName, nodeName);
					_searchTargetId = XmlHelper.GetGuidAttribute(reader, IdAttributeName, Guid.NewGuid());
					_searchName = XmlHelper.GetStringAttribute(reader, TargetNameAttributeName);
					_displayColour = TrapezeColour.NoColour;
					if (reader.IsEmptyElement)
					{
						AddCannedSearchTarget(searchTargets);
						return;
					}
					OpeningNode(nodeName);
					return;

				case XmlNodeType.EndElement:
					AddCannedSearchTarget(searchTargets);
					ClosingNode(nodeName);
					return;

				default:
					UnexpectedNodeType(nodeType, nodeName);
					return;
			}
		}

		/// <summary>
		/// The id is passed explicitly at the end tag. Nested exemption elements never change
		/// _searchTargetId, so the start tag's value still applies.
		/// </summary>
		private void HandleBracketedTextTargetNode(XmlReader reader, List<SearchTarget> searchTargets)
		{
			string nodeName = reader.Name;
			XmlNodeType nodeType = reader.NodeType;
			switch (nodeType)
			{
				case XmlNodeType.Element:
					CheckParentElement(SearchTargetListNodeName, nodeName);
					_searchTargetId = XmlHelper.GetGuidAttribute(reader, IdAttributeName, Guid.NewGuid());
					_bracketTypeId = XmlHelper.GetStringAttribute(reader, BracketTypeAttributeName);
					_displayColour = TrapezeColour.NoColour;
					if (reader.IsEmptyElement)
					{
						AddBracketedTextTarget(_searchTargetId, searchTargets);
						return;
					}
					OpeningNode(nodeName);
					return;

				case XmlNodeType.EndElement:
					AddBracketedTextTarget(_searchTargetId, searchTargets);
					ClosingNode(nodeName);
					return;

				default:
					UnexpectedNodeType(nodeType, nodeName);
					return;
			}
		}

		/// <summary>
		/// Name and RegEx are both required, but they are checked only when the target is built: at
		/// the end tag, or at once for a self-closing element.
		/// </summary>
		private void HandleCustomRegExTargetNode(XmlReader reader, List<SearchTarget> searchTargets)
		{
			string nodeName = reader.Name;
			XmlNodeType nodeType = reader.NodeType;
			switch (nodeType)
			{
				case XmlNodeType.Element:
					CheckParentElement(SearchTargetListNodeName, nodeName);
					_searchTargetId = XmlHelper.GetGuidAttribute(reader, IdAttributeName, Guid.NewGuid());
					_searchName = XmlHelper.GetStringAttribute(reader, TargetNameAttributeName);
					_regEx = XmlHelper.GetStringAttribute(reader, RegularExpressionAttributeName);
					_caseSensitive = XmlHelper.GetBoolAttribute(reader, CaseSensitiveAttributeName, true);
					_displayColour = TrapezeColour.NoColour;
					if (reader.IsEmptyElement)
					{
						AddRegExSearchTarget(searchTargets);
						return;
					}
					OpeningNode(nodeName);
					return;

				case XmlNodeType.EndElement:
					AddRegExSearchTarget(searchTargets);
					ClosingNode(nodeName);
					return;

				default:
					UnexpectedNodeType(nodeType, nodeName);
					return;
			}
		}

		/// <summary>
		/// Only HasLine is read here, passing the current _showLine as the default, so a list
		/// without it keeps the default restored after the previous target.
		/// </summary>
		private void HandleExCodeListNode(XmlReader reader)
		{
			string nodeName = reader.Name;
			XmlNodeType nodeType = reader.NodeType;
			switch (nodeType)
			{
				case XmlNodeType.Element:

					_showLine = XmlHelper.GetBoolAttribute(reader, ShowLineAttributeName, _showLine);
					if (!reader.IsEmptyElement)
					{
						OpeningNode(nodeName);
					}
					break;

				case XmlNodeType.EndElement:
					ClosingNode(nodeName);
					break;

				default:
					UnexpectedNodeType(nodeType, nodeName);
					break;
			}
		}

		/// <summary>
		/// Each code must sit directly inside an ExemptionCodeList and is appended to the pending
		/// list for the enclosing target. Missing attributes come through as null from
		/// GetAttribute.
		/// </summary>
		private void HandleExCodeNode(XmlReader reader)
		{
			string nodeName = reader.Name;
			XmlNodeType nodeType = reader.NodeType;
			switch (nodeType)
			{
				case XmlNodeType.Element:
					CheckParentElement(ExemptionCodeListNodeName, nodeName);
					_exCodeCode = reader.GetAttribute(CodeAttributeName);
					_exCodeDesc = reader.GetAttribute(DescriptionAttributeName);
					if (reader.IsEmptyElement)
					{
						AddExemptionCode();
						return;
					}
					OpeningNode(nodeName);
					return;

				case XmlNodeType.EndElement:
					AddExemptionCode();
					ClosingNode(nodeName);
					return;

				default:
					UnexpectedNodeType(nodeType, nodeName);
					return;
			}
		}

		/// <summary>
		/// Legacy plain-text entries carry only the phrase and an optional hex colour. Case
		/// sensitivity and whole-word are not read, so they keep their current field values; in a
		/// file of only legacy entries these are true and false.
		/// </summary>
		private void HandleOldPlainTextTargetNode(XmlReader reader, List<SearchTarget> searchTargets)
		{
			string nodeName = reader.Name;
			XmlNodeType nodeType = reader.NodeType;
			switch (nodeType)
			{
				case XmlNodeType.Element:
					CheckParentElement(SearchTargetListNodeName, nodeName);
					//the old style file doesn't include this, so made a random guid
					_searchTargetId = Guid.NewGuid();
					_targetText = reader.GetAttribute(OldPhraseAttributeName);
					_displayColour = GetColourAttribute(reader, DisplayColourAttributeName, TrapezeColour.NoColour);
					if (reader.IsEmptyElement)
					{
						AddPlainTextSearchTarget(searchTargets);
						return;
					}
					OpeningNode(nodeName);
					return;

				case XmlNodeType.EndElement:
					AddPlainTextSearchTarget(searchTargets);
					ClosingNode(nodeName);
					return;

				default:
					UnexpectedNodeType(nodeType, nodeName);
					return;
			}
		}

		/// <summary>
		/// Element and attribute share the name Expression. The pattern goes into _targetText, and
		/// MakeRegexSearchTarget then decides between a canned target and a custom one.
		/// </summary>
		private void HandleOldRegExTargetNode(XmlReader reader, List<SearchTarget> searchTargets)
		{
			string nodeName = reader.Name;
			XmlNodeType nodeType = reader.NodeType;
			switch (nodeType)
			{
				case XmlNodeType.Element:
					CheckParentElement(SearchTargetListNodeName, nodeName);
					//the old style file doesn't include this, so made a random guid
					_searchTargetId = Guid.NewGuid();
					_searchName = reader.GetAttribute(TargetNameAttributeName);
					_targetText = reader.GetAttribute(OldRegexAttributeName);
					_displayColour = GetColourAttribute(reader, DisplayColourAttributeName, TrapezeColour.NoColour);
					if (reader.IsEmptyElement)
					{
						AddOldRegExSearchTarget(searchTargets);
						return;
					}
					OpeningNode(nodeName);
					return;

				case XmlNodeType.EndElement:
					AddOldRegExSearchTarget(searchTargets);
					ClosingNode(nodeName);
					return;

				default:
					UnexpectedNodeType(nodeType, nodeName);
					return;
			}
		}

		/// <summary>
		/// Empty text throws, which ends the whole parse through ReadXml's catch. The pending
		/// exemption codes and show-line go into the new target before AddSearchTarget resets them.
		/// </summary>
		private void AddPlainTextSearchTarget(List<SearchTarget> searchTargets)
		{
			if (string.IsNullOrEmpty(_targetText))
			{
				throw new ArgumentException("Cannot create a plain-text redaction target without target text");
			}
			PlainTextSearchTarget target = new PlainTextSearchTarget(_searchTargetId, _targetText, _caseSensitive, _wholeWord, _exemptionCodes, _showLine);
			AddSearchTarget(searchTargets, target);
			_targetText = null;    // stop processing blank Target elements
		}

		private void AddCannedSearchTarget(List<SearchTarget> searchTargets)
		{
			if (string.IsNullOrEmpty(_searchName))
			{
				throw new ArgumentException("Cannot create a canned expression redaction target without search name");
			}
			SearchTarget target = CannedSearchTarget.MakeSearchTarget(_searchTargetId, _searchName, _exemptionCodes, _showLine);
			// A null result is treated as an unknown name. The XML is marked bad and the pending
			// state cleared, but parsing goes on.
			if (target == null)
			{
				Log.Error($"Failed to create redaction target: cannot find canned redaction target {_searchName}");
				_badXml = true;
				_searchName = null;
				_exemptionCodes = new List<ExemptionCode>();
				_showLine = ShowLineDefault.Value;
				return;
			}
			// An unlicensed canned target is dropped without marking the XML bad. Its pending
			// codes are replaced so they do not attach to the next target.
			if (!Feature.CannedSearchTargets.Licensed)
			{
				Log.Info("Dropping canned redaction target; canned redaction targets not licensed");
				_searchName = null;
				_exemptionCodes = new List<ExemptionCode>();
				return;
			}
			AddSearchTarget(searchTargets, target);
			_searchName = null; // stop processing blank Target elements
		}

		private void AddBracketedTextTarget(Guid id, List<SearchTarget> searchTargets)
		{
			if (string.IsNullOrEmpty(_bracketTypeId))
			{
				throw new ArgumentException("Cannot create a bracketed text redaction target without bracket type");
			}
			SearchTarget target = BracketedTextSearchTarget.MakeSearchTarget(id, _bracketTypeId, _exemptionCodes, _showLine);
			// Unlicensed bracketed targets are dropped without marking the XML bad. Their pending
			// codes are replaced so they do not attach to the next target.
			if (!Feature.BracketedText.Licensed)
			{
				Log.Info("Dropping bracketed text redaction target; bracketed text redactions not licensed");
				_bracketTypeId = null;
				_exemptionCodes = new List<ExemptionCode>();
				return;
			}
			AddSearchTarget(searchTargets, target);
			_bracketTypeId = null;
		}

		private void AddRegExSearchTarget(List<SearchTarget> searchTargets)
		{
			if (string.IsNullOrEmpty(_searchName))
			{
				// XmlException here rather than ArgumentException; ReadXml catches both alike.
				throw new XmlException("Failed to create custom regular expression redaction target: please provide a name");
			}
			if (string.IsNullOrEmpty(_regEx))
			{
				throw new XmlException("Failed to create custom regular expression redaction target: please provide a regular expression");
			}
			SearchTarget target = new CustomRegexSearchTarget(_searchTargetId, _searchName, _regEx, _caseSensitive, _exemptionCodes, _showLine);
			AddSearchTarget(searchTargets, target);
		}

		private void AddOldRegExSearchTarget(List<SearchTarget> searchTargets)
		{
			if (string.IsNullOrEmpty(_targetText))
			{
				throw new ArgumentException("Cannot create a regular-expression redaction target without target text");
			}
			SearchTarget target = MakeRegexSearchTarget(_searchName, _targetText, _exemptionCodes, _showLine);
			AddSearchTarget(searchTargets, target);
		}

		/// <summary>
		/// Legacy files used one element for both named canned expressions and raw patterns. If the
		/// name resolves to a canned target, that target wins and the pattern text is unused.
		/// Otherwise a case-insensitive custom regex is built from the text.
		/// </summary>
		private SearchTarget MakeRegexSearchTarget(string searchName, string targetText, List<ExemptionCode> exemptionCodes, bool showLine)
		{
			SearchTarget result = CannedSearchTarget.MakeSearchTarget(_searchTargetId, searchName, exemptionCodes, showLine);
			if (result != null)
			{
				return result;
			}
			result = new CustomRegexSearchTarget(_searchTargetId, searchName, targetText, false, exemptionCodes, showLine);
			return result;
		}

		/// <summary>
		/// Colour is applied here because none of the target constructors in this class is passed
		/// one. Clearing the pending name, text and codes and restoring the default show-line keeps
		/// one target's values out of the next. A new code list is assigned rather than cleared,
		/// since the old instance was handed to the target's constructor.
		/// </summary>
		private void AddSearchTarget(List<SearchTarget> searchTargets, SearchTarget searchTarget)
		{
			searchTarget.DisplayColour = _displayColour;
			searchTargets.Add(searchTarget);
			Log.Verbose($"Reading redaction targets XML: read redaction target \"{searchTarget.ToString()}\"");
			_searchName = null;
			_targetText = null;
			_exemptionCodes = new List<ExemptionCode>();
			_showLine = ShowLineDefault.Value;
		}

		/// <summary>
		/// Codes accumulate here until the enclosing target is built at its end tag.
		/// </summary>
		private void AddExemptionCode()
		{
			ExemptionCode exemptionCode = new ExemptionCode(_exCodeCode, _exCodeDesc);
			_exemptionCodes.Add(exemptionCode);
			Log.Verbose($"Reading redaction targets XML: read exemption code \"{exemptionCode}\"");
			_exCodeCode = null;
			_exCodeDesc = null;
		}

		private void OpeningNode(string name)
		{
			Log.Verbose($"Reading redaction targets XML: start \"{name}\" element");
			_elementNames.Push(name);
		}

		/// <summary>
		/// End tags must match the innermost open element. For example, with RedactionTargets and
		/// then PlainTextTarget pushed, an end tag for RedactionTargets throws because
		/// PlainTextTarget is on top.
		/// </summary>
		private void ClosingNode(string name)
		{
			Log.Verbose($"Reading redaction targets XML: end \"{name}\" element");
			if (_elementNames.Count == 0)
			{
				throw new InvalidOperationException($"Found \"{name}\" closing node with no element open");
			}
			string expectedAncestor = _elementNames.Peek();
			if (name != expectedAncestor)
			{
				throw new InvalidOperationException($"Found \"{name}\" closing node while expecting \"{expectedAncestor}\"");
			}
			_elementNames.Pop();
		}

		/// <summary>
		/// Only the innermost open element counts. For example, a PlainTextTarget nested inside
		/// another PlainTextTarget throws because the top of the stack is PlainTextTarget, not
		/// RedactionTargets.
		/// </summary>
		private void CheckParentElement(string expectedParentName, string childName)
		{
			if (expectedParentName == null)
			{
				throw new ArgumentNullException("expectedParentName");
			}
			if (_elementNames.Count == 0)
			{
				throw new InvalidOperationException($"Found \"{childName}\" node with no parent");
			}
			string actualParent = _elementNames.Peek();
			if (actualParent != expectedParentName)
			{
				throw new InvalidOperationException($"Found \"{childName}\" node in {actualParent} element");
			}
			Log.Verbose($"\"{childName}\" element is child of \"{actualParent}\" element, as expected");
		}

		/// <summary>
		/// Unlike CheckParentElement and ClosingNode, this does not throw: the node is skipped and
		/// reading goes on.
		/// </summary>
		private void UnexpectedNodeType(XmlNodeType nodeType, string nodeName)
		{
			_badXml = true;
			Log.Verbose($"Reading redaction targets XML: Unexpected \"{nodeType}\" node \"{nodeName}\"");
		}

		#endregion

		#region private methods: write xml

		/// <summary>
		/// Tab-indented output for files. CloseOutput makes disposing the writer also close
		/// destination.
		/// </summary>
		private void MakeXmlFile(TextWriter destination)
		{
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			settings.IndentChars = "\t";
			settings.CloseOutput = true;
			using (XmlWriter writer = XmlWriter.Create(destination, settings))
			{
				WriteXml(writer);
			}
		}

		/// <summary>
		/// Close in finally flushes whatever was written into the StringBuilder, even when writing
		/// fails partway.
		/// </summary>
		private void MakeXmlString(StringBuilder xml)
		{
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = false;
			XmlWriter writer = XmlWriter.Create(xml, settings);
			try
			{
				WriteXml(writer);
			}
			finally
			{
				writer.Close();
			}
		}

		private void WriteXml(XmlWriter writer)
		{
			// Writes the declaration first, and ReadNode accepts that node by its name.
			writer.WriteStartDocument();
			WriteSearchTargetList(_searchTargets, writer);
			writer.WriteEndDocument();
		}

		private void WriteSearchTargetList(List<SearchTarget> searchTargets, XmlWriter writer)
		{
			writer.WriteStartElement(SearchTargetListNodeName);
			foreach (SearchTarget target in searchTargets)
			{
				WriteSearchTarget(target, writer);
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// A target of none of the four kinds is logged and left out of the output, so it is absent
		/// on the next read.
		/// </summary>
		private void WriteSearchTarget(SearchTarget searchTarget, XmlWriter writer)
		{
			PlainTextSearchTarget plainText = searchTarget as PlainTextSearchTarget;
			CannedSearchTarget canned = searchTarget as CannedSearchTarget;
			BracketedTextSearchTarget bracketed = searchTarget as BracketedTextSearchTarget;
			CustomRegexSearchTarget customRegEx = searchTarget as CustomRegexSearchTarget;
			if (plainText != null)
			{
				WriteSearchTarget(plainText, writer);
			}
			else if (canned != null)
			{
				WriteSearchTarget(canned, writer);
			}
			else if (bracketed != null)
			{
				WriteSearchTarget(bracketed, writer);
			}
			else if (customRegEx != null)
			{
				WriteSearchTarget(customRegEx, writer);
			}
			else
			{
				Log.Error($"Failed to write redaction target: unexpected redaction target type {searchTarget.GetType()}");
			}
		}

		/// <summary>
		/// Colour is not written in this format, so targets reread from it get NoColour. Booleans
		/// are written as True or False.
		/// </summary>
		private void WriteSearchTarget(PlainTextSearchTarget target, XmlWriter writer)
		{
			writer.WriteStartElement(PlainTextTargetNodeName);
			// The D format gives the hyphenated 8-4-4-4-12 hex digit form.
			writer.WriteAttributeString(IdAttributeName, target.Id.ToString("D"));
			writer.WriteAttributeString(TargetTextAttributeName, target.PlainTextTarget);
			writer.WriteAttributeString(CaseSensitiveAttributeName, target.IsCaseSensitive.ToString());
			writer.WriteAttributeString(WholeWordAttributeName, target.MatchWholeWord.ToString());
			WriteExemptionCodes(target, writer);
			writer.WriteEndElement();
		}

		private void WriteSearchTarget(CannedSearchTarget searchTarget, XmlWriter writer)
		{
			writer.WriteStartElement(CannedSearchTargetNodeName);
			writer.WriteAttributeString(IdAttributeName, searchTarget.Id.ToString("D"));
			writer.WriteAttributeString(TargetNameAttributeName, searchTarget.Name);
			WriteExemptionCodes(searchTarget, writer);
			writer.WriteEndElement();
		}

		private void WriteSearchTarget(BracketedTextSearchTarget searchTarget, XmlWriter writer)
		{
			writer.WriteStartElement(BracketedTextTargetNodeName);
			writer.WriteAttributeString(IdAttributeName, searchTarget.Id.ToString("D"));
			writer.WriteAttributeString(BracketTypeAttributeName, searchTarget.BracketTypeID);
			WriteExemptionCodes(searchTarget, writer);
			writer.WriteEndElement();
		}

		private void WriteSearchTarget(CustomRegexSearchTarget searchTarget, XmlWriter writer)
		{
			writer.WriteStartElement(CustomRegExTargetNodeName);
			writer.WriteAttributeString(IdAttributeName, searchTarget.Id.ToString("D"));
			writer.WriteAttributeString(TargetNameAttributeName, searchTarget.Name);
			writer.WriteAttributeString(RegularExpressionAttributeName, searchTarget.RegularExpression);
			writer.WriteAttributeString(CaseSensitiveAttributeName, searchTarget.IsCaseSensitive.ToString());
			WriteExemptionCodes(searchTarget, writer);
			writer.WriteEndElement();
		}

		/// <summary>
		/// An empty code list writes nothing, not even HasLine. After a round trip such a target
		/// therefore takes ShowLineDefault rather than its own ShowLine.
		/// </summary>
		private void WriteExemptionCodes(SearchTarget searchTarget, XmlWriter writer)
		{
			List<ExemptionCode> codes = searchTarget.ExemptionCodes;
			if (codes.Count == 0)
			{
				return;
			}
			writer.WriteStartElement(ExemptionCodeListNodeName);
			writer.WriteAttributeString(ShowLineAttributeName, searchTarget.ShowLine.ToString());
			foreach (ExemptionCode code in codes)
			{
				writer.WriteStartElement(ExemptionCodeNodeName);
				writer.WriteAttributeString(CodeAttributeName, code.Code);
				writer.WriteAttributeString(DescriptionAttributeName, code.Description);
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		#endregion

		#region private methods: support

		/// <summary>
		/// Parses the value as bare hexadecimal and casts it straight to the enum; for example,
		/// FF00 gives 65280. A 0x prefix or any non-hex text fails the parse and returns the
		/// default.
		/// </summary>
		private TrapezeColour GetColourAttribute(XmlReader reader, string attributeName, TrapezeColour defaultValue)
		{
			string attributeValue = reader.GetAttribute(attributeName);
			if (attributeValue == null)
			{
				return defaultValue;
			}
			int convertedResult;
			if (!int.TryParse(attributeValue, NumberStyles.HexNumber, null, out convertedResult))
			{
				return defaultValue;
			}
			return (TrapezeColour)convertedResult;
		}

		/// <summary>
		/// GetDirectoryName gives an empty string for a bare file name, so nothing is created.
		/// CreateDirectory does nothing for a folder that already exists.
		/// </summary>
		private void EnsureFolderExists(string folderPath)
		{
			if (string.IsNullOrEmpty(folderPath))
			{
				return;
			}
			Directory.CreateDirectory(folderPath);
		}

		#endregion

		#region constants

		/// <summary>
		/// Element and attribute names are shared by the reader and the writer, so changing one
		/// changes how existing stored XML is read.
		/// </summary>
		private const string SearchTargetListNodeName = "RedactionTargets";
		private const string PlainTextTargetNodeName = "PlainTextTarget";
		private const string CustomRegExTargetNodeName = "CustomRegExTarget";
		private const string CannedSearchTargetNodeName = "CannedSearchTarget";
		private const string BracketedTextTargetNodeName = "BracketedTextTarget";
		private const string IdAttributeName = "id";
		private const string TargetNameAttributeName = "Name";
		private const string TargetTextAttributeName = "TargetText";
		private const string BracketTypeAttributeName = "BracketType";
		private const string CaseSensitiveAttributeName = "CaseSensitive";
		private const string WholeWordAttributeName = "WholeWord";
		private const string RegularExpressionAttributeName = "RegEx";

		// legacy XML constants
		private const string OldPlainTextSearchTargetNodeName = "RemovePhrase";
		private const string OldPhraseAttributeName = "Phrase";
		private const string OldRegexSearchTargetNodeName = "Expression";
		private const string OldRegexAttributeName = "Expression";
		private const string DisplayColourAttributeName = "DisplayColor";
		/// <summary>
		/// These exemption code names sit under the legacy heading, but WriteExemptionCodes also
		/// writes them for every target kind.
		/// </summary>
		private const string ExemptionCodeListNodeName = "ExemptionCodeList";
		private const string ShowLineAttributeName = "HasLine";
		private const string ExemptionCodeNodeName = "Exemption";
		private const string CodeAttributeName = "ExemptionCode";
		private const string DescriptionAttributeName = "ExemptionCodeDescription";

		/// <summary>
		/// Matched against XmlReader.Name: the declaration node is named xml, and nameless nodes
		/// such as whitespace have an empty name.
		/// </summary>
		private const string XmlDeclarationNodeName = "xml";
		private const string WhitespaceNodeName = "";

		/// <summary>
		/// Supplies the starting show-line value, which is restored after each target is added.
		/// </summary>
		private static readonly StickyBool ShowLineDefault = new StickyBool("Show exemption code line", true);

		#endregion

		#region fields

		private readonly List<SearchTarget> _searchTargets;
		/// <summary>
		/// Names of the open, non-empty elements, innermost on top, used for the nesting checks.
		/// </summary>
		private readonly Stack<string> _elementNames = new Stack<string>();
		private bool _badXml;
		/// <summary>
		/// Pending values for the target being read: set at its start tag and consumed when it is
		/// built.
		/// </summary>
		private Guid _searchTargetId;
		private string _targetText;
		private string _searchName;
		private string _bracketTypeId;
		private string _regEx;
		private bool _wholeWord;
		/// <summary>
		/// Starts true. Plain-text and custom regex start tags overwrite it; legacy entries do not.
		/// </summary>
		private bool _caseSensitive = true;
		private TrapezeColour _displayColour;
		/// <summary>
		/// Exemption codes collected from the current target's nested list.
		/// </summary>
		private List<ExemptionCode> _exemptionCodes = new List<ExemptionCode>();
		private string _exCodeCode;
		private string _exCodeDesc;
		private bool _showLine = ShowLineDefault.Value;

		#endregion
	}
}
