using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the entry image; the empty callbacks add no behaviour.
/// </summary>
public class MaterialEntryWidget : MonoBehaviour
{
    public Image image;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
