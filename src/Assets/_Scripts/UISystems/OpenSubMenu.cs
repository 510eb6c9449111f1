/*
 * Spawns a copy of a prefab under a chosen parent and places it at the parent's origin, unrotated
 * and at unit scale.
 */
using UnityEngine;

public class OpenSubMenu : MonoBehaviour
{
    public GameObject SubMenuPrefab;
    public GameObject InfoParent;
    public void OpenMenu()
    {
        Debug.Log("Attempting To Open Sub Menu!");
        GameObject FormSubMenu = Instantiate(SubMenuPrefab);
        // SetParent keeps the world pose by default, so the next three lines reset the local pose.
        FormSubMenu.transform.SetParent(InfoParent.transform);
        FormSubMenu.transform.localPosition = Vector3.zero;
        FormSubMenu.transform.localRotation = Quaternion.identity;
        FormSubMenu.transform.localScale = new Vector3(1, 1, 1);
        FormSubMenu.SetActive(true);
    }
}
