/*
 * Reads the language definition text from a Resources asset at start, and fills a TreeList UI with
 * the categories and commands for the current context. Populate asks Def to rebuild its category
 * tree for that context, then converts each node, through AddTree for nested categories, into
 * TreeList items. Property-context commands expand into one row per SharedProperty on
 * ContextTarget. ChangeContext sets the target and the context, then repopulates.
 */
using System.Collections.Generic;
using UnityEngine;

public class LanguageTree : MonoBehaviour {

	public TreeList Tree;
	public GameObject ContextTarget;
	[HideInInspector]
	public LanguageDefinition Def = new LanguageDefinition();
	 
	private List<TreeList.TreeItem> TList = new List<TreeList.TreeItem>();
	public string LanguageDefinitionFile = "Scripting/ScriptLanguage"; 
	/// <summary>
	/// Only "object" shows model and property commands; any other value shows only context-free
	/// commands.
	/// </summary>
	private string Context = "world";

	/// <summary>
	/// Mirrors one category node under TI, adding its child categories first and then its commands.
	/// </summary>
	private void AddTree(LanguageDefinition.CategoryTreeItem CTI, TreeList.TreeItem TI) {
		TreeList.TreeItem TIn = new TreeList.TreeItem();
		TIn.Text = CTI.Name;

		if(CTI.Children!=null) {
		foreach(LanguageDefinition.CategoryTreeItem C in CTI.Children) {
			AddTree(C,TIn);
		}
		}
		
		if(CTI.Commands!=null) {
			foreach(LanguageDefinition.Command C in CTI.Commands) {
				// A property command on a target with a SharedProperty named "Speed" becomes
				// "<b>Speed</b> - Set" for a command called "Set". Without a target, the command
				// produces no rows.
				if(C.Context != LanguageDefinition.Command.ContextType.property) {
				TreeList.TreeItem TItem = new TreeList.TreeItem();
				TItem.Text = C.FriendlyName;
				TIn.Children.Add(TItem);
				} else {
					if(ContextTarget!=null) {
					SharedProperty[] Props = ContextTarget.GetComponents<SharedProperty>();
					foreach(SharedProperty P in Props) {
					TreeList.TreeItem TItem = new TreeList.TreeItem();
					TItem.Text = "<b>" + P.Name + "</b> - " + C.FriendlyName;
					TIn.Children.Add(TItem);
					}
					}
				}
			}
		}
		TI.Children.Add(TIn);
	}

	void Start() {
		// The asset is loaded by its Resources path, written without a file extension.
		string definition = ((TextAsset)Resources.Load(LanguageDefinitionFile)).text;
		Def.Load(definition);
		Populate();
	}

	public void Populate() {
		Tree.Tree.Clear();
		LanguageDefinition.Command.ContextType[] ContextTypes = new LanguageDefinition.Command.ContextType[] { LanguageDefinition.Command.ContextType.none };
		if(Context=="object") { ContextTypes = new LanguageDefinition.Command.ContextType[] { LanguageDefinition.Command.ContextType.model, LanguageDefinition.Command.ContextType.property }; }
		Def.BuildTreeFor(ContextTypes);
		// TList is rebuilt on every call, so old rows never linger.
		TList.Clear();
		foreach(LanguageDefinition.CategoryTreeItem L in Def.CategoryTree) {
			TreeList.TreeItem TIn = new TreeList.TreeItem();
			TIn.Text = L.Name;
			if(L.Children!=null) {
			foreach(LanguageDefinition.CategoryTreeItem C in L.Children) {
				AddTree(C,TIn);
			}
			}
			if(L.Commands!=null) {
			foreach(LanguageDefinition.Command C in L.Commands) {
				if(C.Context != LanguageDefinition.Command.ContextType.property) {
				TreeList.TreeItem TItem = new TreeList.TreeItem();
				TItem.Text = C.FriendlyName;
				TIn.Children.Add(TItem);
				} else {
					if(ContextTarget!=null) {
					SharedProperty[] Props = ContextTarget.GetComponents<SharedProperty>();
					foreach(SharedProperty P in Props) {
					TreeList.TreeItem TItem = new TreeList.TreeItem();
					TItem.Text = "<b>" + P.Name + "</b> - " + C.FriendlyName;
					TIn.Children.Add(TItem);
					}
					}
				}
			}
			}
			TList.Add(TIn);
		}
		Tree.SetTreeList(TList);
	}

	public void ChangeContext(string ContextName,GameObject Target=null) {
		ContextTarget = Target;
		Context = ContextName;
		Populate();
	}

}
