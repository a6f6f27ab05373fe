// Stands in for TMPro.TextMeshProUGUI, the text of the UI canvas; everything is in TMP_Text.
namespace TMPro
{
	public class TextMeshProUGUI : TMP_Text
	{
	}
}
