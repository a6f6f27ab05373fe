// Stands in for TMPro.TMP_LinkInfo, one <link> of a text: its id and the span of visible characters it covers; leaves out hash codes.
namespace TMPro
{
	public struct TMP_LinkInfo
	{
		internal string linkId;

		public int linkTextfirstCharacterIndex;

		public int linkTextLength;

		public string GetLinkID() => linkId;
	}
}
