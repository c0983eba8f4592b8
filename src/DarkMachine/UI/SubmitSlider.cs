using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DarkMachine.UI
{
    /// <summary>
    /// A slider that also takes submit: submitting sends its current value to onValueChanged, so
    /// listeners apply it.
    /// </summary>
    public class SubmitSlider : Slider, ISubmitHandler
    {
        public void OnSubmit(BaseEventData eventData)
        {
            onValueChanged.Invoke(value);
        }
    }
}
