/*
 * Fills the tree with two collapsible sections built from the linked AssetBindingDetails: an
 * "Assets" header over the child asset names and a "Properties" header over the property names.
 * Both sections are placed ahead of any existing entries before the base layout runs. Activating
 * an entry whose text matches a child asset records it in AssetLinks.
 */
using UnityEngine;

public class BehaviourTreeList : TreeList
{
    public AssetBindingDetails ABD;

    public BehaviourModelList ModelLst;

    public override void TreeUpdated(ref float ypos)
    {

        // Headers start collapsed and visible, while their entries start hidden; with 2 child
        // assets and 3 properties, Assets sits at 0, its entries at 1–2, Properties at 3 and its
        // entries at 4–6.
        TreeItem T = new TreeItem();
        T.Text = "Assets";
        TreeListItem Tree = new TreeListItem(T, null);
        Objects.Insert(0, Tree);
        Tree.Expanded = false;
        Tree.Visible = TreeListItem.VisibilityStatus.visible;

        // Index is the next insertion slot, and each Insert pushes the earlier contents of Objects
        // one place down.
        int Index = 1;

        foreach (string S in ABD.ChildAssets)
        {
            TreeItem TI = new TreeItem();
            TI.Text = S;
            
            T.Children.Add( TI );
            TreeListItem TL = new TreeListItem( TI, Tree );
            TL.Visible = TreeListItem.VisibilityStatus.hidden;
            Objects.Insert(Index, TL);
            Index++;
        }
        
         T = new TreeItem();
        T.Text = "Properties";
        Tree = new TreeListItem(T, null);
        Objects.Insert(Index, Tree);
        Tree.Expanded = false;
        Tree.Visible = TreeListItem.VisibilityStatus.visible;
        Index++;

        foreach (string S in ABD.Properties)
        {
            TreeItem TI = new TreeItem();
            TI.Text = S;
            
            T.Children.Add( TI );
            TreeListItem TL = new TreeListItem( TI, Tree );
            Objects.Insert(Index, TL);
            TL.Visible = TreeListItem.VisibilityStatus.hidden;

            Index++;
        }
        

        base.TreeUpdated(ref ypos);
    }

    public override void ObjectActivated(object O)
    {
        // The cast throws if the activated object is not a string.
        string s = (string)O;
        foreach (string S in ABD.ChildAssets)
        {
            if (s == S)
            {
                // Dictionary.Add throws if the name is already a key, so activating the same child
                // asset twice fails the second time.
                ABD.AssetLinks.Add(s, this.gameObject);
            }
        }

        foreach (string S in ABD.Properties)
        {
            if (s == S)
            {
            }

        }
        Debug.Log(O);
    }
}
