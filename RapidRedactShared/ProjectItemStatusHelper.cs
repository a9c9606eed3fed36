using System;

namespace RapidRedact
{
	/// <summary>
	/// Helper methods for <see cref="RapidRedact.ProjectItemStatus"/>
	/// </summary>
	public static class ProjectItemStatusHelper
	{
		/// <summary>
		/// Get a human-friendly display text for an item status
		/// </summary>
		/// <param name="status">Item status</param>
		/// <returns>Status, as text</returns>
		/// <exception cref="NotImplementedException">Unsupported project item status</exception>
		public static string GetDisplayText(this ProjectItemStatus status)
		{
			switch (status)
			{
				// Display wording speaks of redaction, not processing.
				case ProjectItemStatus.Unprocessed:
					return "Unredacted";
				case ProjectItemStatus.BeingProcessed:
					return "Being Redacted";
				case ProjectItemStatus.Processed:
					return "Redacted";
				case ProjectItemStatus.Unsupported:
					return "Unsupported";
				case ProjectItemStatus.Error:
					return "Error";
				// Each ProjectItemStatus needs its own case here; a status without one throws when
				// displayed instead of showing its name.
				default:
					throw new NotImplementedException($"Unsupported project item status '{status}'");
			}
		}
	}
}
