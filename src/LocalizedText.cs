using UnityEngine;
using UnityEngine.UI;

public class LocalizedText : MonoBehaviour
{
    public string id;
    Text text;
    // Start is called before the first frame update
    void Start()
    {
        text = GetComponent<Text>();
        // Set once on Start; a later language change does not update this text.
        text.text = TextManager.Instance.GetMenuText(id);
    }
}
