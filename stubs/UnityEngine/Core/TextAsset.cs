// Stands in for UnityEngine.TextAsset: a text resource whose ToString gives its text; leaves out bytes.
namespace UnityEngine
{
	public class TextAsset : Object
	{
		public TextAsset()
		{
		}

		public TextAsset(string text)
		{
			this.text = text;
		}

		public string text { get; } = "";

		public override string ToString() => text;
	}
}
