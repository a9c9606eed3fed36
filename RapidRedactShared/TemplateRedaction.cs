/*
 * Holds one template redaction: either a rectangle given as four Distance edges or a full page,
 * plus the page set it applies to and its exemption codes. GetRectangle turns the edges into
 * pixels for a page's resolution, and the XML classes read and write the other properties.
 */
using System;
using System.Collections.Generic;
using OCL_Trapeze;

namespace RapidRedact
{
	public class TemplateRedaction
	{
		/// <summary>
		/// Both public constructors draw the next ID from a static counter, so IDs run "redaction
		/// 1", "redaction 2" across every redaction made in the process; IDs are not written to
		/// XML, so they change on each load.
		/// </summary>
		public TemplateRedaction(string name, Distance left, Distance top, Distance right, Distance bottom, PageSet pages)
			: this(MakeID(), name, pages, false)
		{
			this.top = top;
			this.left = left;
			this.right = right;
			this.bottom = bottom;
		}

		public TemplateRedaction(string name, PageSet pages)
			: this(MakeID(), name, pages, true)
		{
			// full-page
		}

		public string Name
		{
			set => name = value;
			get => name;
		}

		public bool IsFullPage
		{
			set => isFullPage = value;
			get => isFullPage;
		}

		public Distance Top
		{
			set => top = value;
			get => top;
		}

		public Distance Left
		{
			set => left = value;
			get => left;
		}

		public Distance Right
		{
			set => right = value;
			get => right;
		}

		public Distance Bottom
		{
			set => bottom = value;
			get => bottom;
		}

		public PageSet Pages
		{
			set => pages = value;
			get => pages;
		}

		public bool AppliesToPage(int pageNum)
		{
			return pages.IncludesPage(pageNum);
		}

		/// <summary>
		/// Pages measured in pixels or an unknown unit are rejected, since a physical Distance
		/// cannot be scaled to them; vertical edges use the Y resolution and horizontal edges the X
		/// resolution.
		/// </summary>
		public WinRect GetRectangle(TiffDocument.ResolutionScale pageXResolution, TiffDocument.ResolutionScale pageYResolution)
		{
			if (pageXResolution.unit == Units.Pixels || pageXResolution.unit == Units.Unknown
			    || pageYResolution.unit == Units.Pixels || pageYResolution.unit == Units.Unknown)
			{
				throw new TemplateException("Templates cannot be applied to pages that have no resolution information.");
			}

			if (isFullPage)
			{
				throw new TemplateException("Cannot calculate a rectange for a full-page redaction.");
			}

			int t = top.ToPixels(pageYResolution);
			int l = left.ToPixels(pageXResolution);
			int r = right.ToPixels(pageXResolution);
			int b = bottom.ToPixels(pageYResolution);

			return new WinRect(l, t, r, b);
		}

		/// <summary>
		/// The getter converts the stored code list and line flag on each read; the setter replaces
		/// both from the given value.
		/// </summary>
		public TrapezeExemptionCodes TrapezeExCodes
		{
			get => ExemptionCodeHelper.ToTrapezeFormat(exemptionCodes, showLine);
			set
			{
				showLine = value.ShowLine;
				exemptionCodes = ExemptionCodeHelper.FromTrapezeFormat(value);
			}
		}

		public bool ShowExCodeLine
		{
			set => showLine = value;
			get => showLine;
		}

		public List<ExemptionCode> ExemptionCodes => exemptionCodes;

		public void Add(ExemptionCode exemptionCode)
		{
			exemptionCodes.Add(exemptionCode);
		}

		public string ID => id;

		static string MakeID()
		{
			return String.Format("redaction {0}", nextRedactionNum++);
		}

		TemplateRedaction(string id, string name, PageSet pages, bool isFullPage)
		{
			this.id = id;
			this.name = name;
			this.pages = pages;
			this.isFullPage = isFullPage;
		}

		List<ExemptionCode> exemptionCodes = new List<ExemptionCode>();

		static int nextRedactionNum = 1;

		string name;
		bool isFullPage;
		Distance top, left, right, bottom;
		PageSet pages;
		string id;
		bool showLine;
	}
}
