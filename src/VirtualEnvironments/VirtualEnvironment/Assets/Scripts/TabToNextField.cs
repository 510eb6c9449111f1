using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Tab moves focus to the selectable that down-navigation points to, not to the next one in
/// hierarchy order.
/// </summary>
public class TabToNextField : MonoBehaviour {

    EventSystem system;

	// Use this for initialization
	void Start () {
        system = EventSystem.current;
	}

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            Debug.Log("Got Tab!");
            if (system.currentSelectedGameObject == null)
                return;
            Selectable current = system.currentSelectedGameObject.GetComponent<Selectable>();
            if (current == null)
                return;
            Selectable next = current.FindSelectableOnDown();
            if (next != null)
            {

                // For input fields, a simulated click starts editing and places the caret.
                // Selecting the object alone does not do this.
                InputField inputfield = next.GetComponent<InputField>();
                if (inputfield != null)
                    inputfield.OnPointerClick(new PointerEventData(system));  //if it's an input field, also set the text caret

                system.SetSelectedGameObject(next.gameObject, new BaseEventData(system));
            }

        }
    }
}
