/*
 * On Tab, moves the UI selection from the selected element to the selectable on its right,
 * simulating a click first when that target is an input field.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TabAcross : MonoBehaviour {
    private EventSystem system;

    void Start() {
        system = EventSystem.current;
    }

    void Update() {
        if (Input.GetKeyDown(KeyCode.Tab) && system.currentSelectedGameObject != null) {  
            // Assumes the selected object carries a Selectable.
            Selectable RightComponent = system.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnRight();
            if (RightComponent != null) {
                InputField nextInputField = RightComponent.GetComponent<InputField>();
                if (nextInputField != null) {
                    // The synthetic click lets the input field react as if clicked before it is
                    // selected.
                    nextInputField.OnPointerClick(new PointerEventData(system));
                }
                system.SetSelectedGameObject(RightComponent.gameObject, new BaseEventData(system));
            }
        }
    }    
}
