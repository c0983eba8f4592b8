/*
 * Declares a struct grouping two byte arrays, a type count, a file count and an editor-only flag.
 */
using UnityEngine;
using UnityEngine.Scripting;
#pragma warning disable 219
#pragma warning disable 168
#pragma warning disable 414
internal partial class UnitySourceGeneratedAssemblyMonoScriptTypes_v1
{
	struct MonoScriptData
	{
		public byte[] FilePathsData;
		public byte[] TypesData;
		public int TotalTypes;
		public int TotalFiles;
		public bool IsEditorOnly;
	}
}
