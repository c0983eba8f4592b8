using UnityEngine;
using UnityEngine.UI;

public class UI_SliderController : MonoBehaviour
{
    Slider slider;
    public bool primed = false;

    // Start is called before the first frame update
    void Start()
    {
        slider = GetComponent<Slider>();
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
