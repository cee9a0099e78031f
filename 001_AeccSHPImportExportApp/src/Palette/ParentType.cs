/*
 * Declares one enum whose zero member, SSHPFile, is its default value.
 */
using System;
using Autodesk.AECC.Interop.Settings;

namespace AeccSHPImportExportApp.Palette
{
	#region Enum

	public enum ParentType
	{
		SSHPFile = 0,
		SHPDwgInfo = 1,
		QueryDwgInfo = 2,
	}

	#endregion
}
