/*
 * Declares enums with fixed integer values for object kinds and geographic filter modes.
 */
#nullable disable
using System;

namespace AeccSHPImportExportApp
{
	#region Enum

	public enum CivilObjectType
	{
		Point = 1,
		FeatureLine = 2,
		PropertySet = 3,
		UDP = 4,
	}

	public enum DataSetObjType
	{
		CogoPoint = 1,
		FeatureLine = 2,
		Both = 3,
	}

	public enum GeoFilterType
	{
		/// <summary>
		/// All is 0, so an unset GeoFilterType reads as All.
		/// </summary>
		All = 0,
		Display = 1,
		Buffer = 2,
	}
	#endregion
}
