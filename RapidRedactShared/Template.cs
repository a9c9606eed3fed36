using System;
using System.Collections.Generic;

namespace RapidRedact
{
	/// <summary>
	/// Describes how to redact a particular class of TIFF documents.
	/// </summary>
	
	public class Template
	{
		/// <summary>
		/// Constructs a new, empty template, assigning it the supplied
		/// identifier, name and exemplar path.
		/// </summary>
		
		public Template(Guid id, string name, string exemplarPath) : this(id, name, exemplarPath, new List<TemplateRedaction>())
		{
		}

		/// <summary>
		/// Constructs a new template from the supplied components.
		/// </summary>

		public Template(Guid id, string name, string exemplarPath, List<TemplateRedaction> redactions)
		{
			// Id has a private setter, so it is only assigned here.
			Id = id;
			Name = name;
			ExemplarPath = exemplarPath;
			// The caller's list is kept, not copied, so later changes to it show up here; a null
			// list makes ToString throw.
			Redactions = redactions;
		}

		//--- Class Fields ---

		/// <summary>
		/// Indicates that an ECM Matter Attribute was a source for a <see cref="TemplateRedaction"/>.
		/// </summary>
		
		public static readonly string RedactionSource = "Template";

		//--- Properties ---

		/// <summary>
		/// Redactions describing how to remediate documents classified according to this template.
		/// </summary>

		public readonly List<TemplateRedaction> Redactions;

		/// <summary>
		/// Automatically generated unique identifier for this template.
		/// </summary>
		
		public Guid Id {get;private set;}

		/// <summary>
		/// Display name for this template.
		/// </summary>
		
		public string Name {get;set;}

		/// <summary>
		/// Optional path to a representative document for this template.
		/// </summary>
		
		public string ExemplarPath {get;set;}

		/// <summary>
		/// Provides a human-readable description of this template.
		/// </summary>

		public override string ToString()
		{
			// A template named "Invoice" with three redactions gives: Template "Invoice", 3
			// regions. A null Name prints as empty.
			return String.Format("Template \"{0}\", {1} regions", Name, Redactions.Count);
		}
	}
}
