using UnityEngine;

// Exportable General Eden Configuration
namespace eve{
	public static class EdenGlobal
    {
		/// <summary>
		/// A const is copied into referencing code at compile time, so a change needs those callers
		/// rebuilt.
		/// </summary>
		public const string VERSION = "1.2.0";			
	}
}
