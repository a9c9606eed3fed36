namespace RapidRedact
{
	using System;
	using OCL_Logging;
	using OCL_Trapeze;

	/// <summary>
	/// A version of Trapeze with the API key embedded, allow for graceful
	/// failure if the runtime is too old.
	/// </summary>
	public class RapidRedactTrapeze : Trapeze
	{
		public RapidRedactTrapeze()
			: base("RapidRedact", "Lorrovik Systems", GetLicenceKey())
		{
			// The check runs after the base constructor has already built the instance. The
			// message shows both values in hex; 38756 is 9764.
			ushort minimum = 38756;

			if (Version < minimum)
				throw new InvalidOperationException($"Contoso Redact requires a newer version of Trapeze: found {Version:x}, but expected {minimum:x} or later");
		}

		private static string GetLicenceKey()
        {
			return "YOUR_TRAPEZE_LICENCE_KEY";
        }

	}
}
