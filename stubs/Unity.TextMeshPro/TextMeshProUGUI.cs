// Stand-in of TextMeshPro: the UI text component and the 3D one (both are TMP_Text here).
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }
}
