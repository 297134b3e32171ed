// Stand-in of TextMeshPro: the UI text component (a TMP_Text).
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text { }
}
