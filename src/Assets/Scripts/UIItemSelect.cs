/*
 * Tracks one highlighted UI item by turning its child Text components red, and toggles it back to
 * white when the same item is selected again. When the collaboration connection is broadcasting
 * and a point name was found, it looks up the matching property in the selected UI mode. It then
 * sends that point's name and group to the group.
 */
using UnityEngine;
using UnityEngine.UI;


public class UIItemSelect : MonoBehaviour {

	/// <summary>
	/// The currently highlighted item, or null when nothing is selected.
	/// </summary>
	public GameObject SelectedItem;

    void Start () {
		
	}



    public void SetSelection(GameObject select)
    {

        string SelectedItemName = string.Empty;
        string SelectedItemGroup = string.Empty;



        Text ValueText = null;

        bool Deselecting = false;
        // Passing the item that is already selected toggles it off rather than selecting it again.
        if (select == SelectedItem) //Deselect this item
        {
            Deselecting = true;
        }


        if (SelectedItem != null || Deselecting) //Deselect our current selection
        {
            Text[] texts = SelectedItem.GetComponentsInChildren<Text>();

            foreach (Text t in texts)
            {
                // The name is captured here only while deselecting, so a point that is toggled off
                // is still broadcast. Any other Text becomes ValueText, and the last such Text
                // wins.
                if (Deselecting && t.gameObject.name== "PointName") {
                    SelectedItemName = t.text;
                }
                else
                {
                    ValueText = t;
                }
                t.color = Color.white;

            }
            SelectedItem = null;
        }



        if (!Deselecting)
        {
            SelectedItem = select;

             Text[] texts = SelectedItem.GetComponentsInChildren<Text>();

            foreach (Text t in texts)
            {
                if (t.gameObject.name =="PointName") {
                    SelectedItemName = t.text;
                }
                else
                {
                    ValueText = t;
                }
                t.color = Color.red;
            }

        }


        if (CollabConnection.Instance.IsBroadcasting&&SelectedItemName!=string.Empty)
        {
            GameObject vmu =VEMouseUI.GetSelectedUI();
            var um = vmu.GetComponent<NewUIMode>();
            // Matching on both the name and the value Text tells apart properties that share a
            // name.
            var prop = um.PropertiesToUpdate.Find(x => x.Name == SelectedItemName && x.T == ValueText);
            SelectedItemGroup = prop.G.name;
            Debug.Log("Sending a broadcast for point selection: " + SelectedItemName + "," + SelectedItemGroup);
            // The message is "SELECTPOINT^" followed by the point name, a comma and the group
            // name.
            CollabConnection.Instance.BroadcastToGroup("SELECTPOINT^" + SelectedItemName + ","+SelectedItemGroup);
 
        }




    }



}
