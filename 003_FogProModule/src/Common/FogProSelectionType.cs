namespace FogProModule.Common
{
	/// <summary>
	/// Specifies FogPro selection type.
	/// </summary>
	public enum FogProSelectionType
	{
		/// <summary>
		/// All.
		/// </summary>
		All = 0,
		/// <summary>
		/// Selection.
		/// </summary>
		Selection = 1,
		/// <summary>
		/// Group.
		/// </summary>
		Group = 2
	}
}
