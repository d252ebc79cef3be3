// Stand-in for TextMeshPro: a text component that holds its string; nothing is drawn.
namespace TMPro
{
    public class TMP_Text : UnityEngine.Behaviour
    {
        public string text = "";
    }
}
