/*
 * Parses an XML language definition into a flat list of commands with their parameters, then
 * groups those commands into a category tree built from slash-separated category paths. Load
 * appends to Commands and then rebuilds the full tree. The BuildTreeFor overloads rebuild
 * CategoryTree from the same Commands, keeping only commands whose context matches. CategoryTree
 * is shared state that every build clears first, so only the latest build survives. Commands is
 * never cleared, so a second Load appends to the first.
 */
using System;
using System.Collections.Generic;
using System.Xml;

public class LanguageDefinition {
	public class Command {
		public string Name;
		public string FriendlyName;
		public string Description;
		public string Category;
		/// <summary>
		/// Stays none when the function has no context element.
		/// </summary>
		public ContextType Context = ContextType.none;
		public string AssignContextTo;


		public enum ContextType { none, model, property }
		public List<Parameter> Parameters;
	}

	public class Parameter {
		public string Name;
		public string Description;
		/// <summary>
		/// Collects flag letters in attribute order: "R" for a required attribute and "C" for a
		/// context attribute. Appending to the initial null gives just "R", for example.
		/// </summary>
		public string Options;
		public string Type;
		public string Values;
		public string Default;
		public string FriendlyName;

		public void Load(XmlNode N) {
			foreach(XmlAttribute A in N.Attributes) {
				if(A.Name=="name") {
					Name = A.Value;
					// The name is used as the display name unless an altname attribute came
					// earlier; an altname that comes later overwrites it.
					if(FriendlyName==null || FriendlyName==string.Empty) { FriendlyName = A.Value; }
				}
				if(A.Name=="type") { Type = A.Value.ToLower(); }
				if(A.Name=="values") { Values = A.Value; }
				if(A.Name=="required") { Options += "R"; }
				if(A.Name=="context") { Options += "C"; }
				// A value attribute makes the parameter fixed. A type attribute that comes after
				// it overwrites the type again.
				if(A.Name=="value") { Type = "fixed"; Values = A.Value; }
				if(A.Name=="default") { Default = A.Value; }
				if(A.Name=="altname") { FriendlyName = A.Value; }
			}
		}
	}

	public class CategoryTreeItem {
		public string Name;
		public List<CategoryTreeItem> Children;
		public List<Command> Commands;
	}

	public List<CategoryTreeItem> CategoryTree = new List<CategoryTreeItem>();
	public List<Command> Commands = new List<Command>();

	public void Load(string definition) {
		XmlDocument Doc = new XmlDocument();
		// With no resolver, the parser does not fetch external resources that the definition text
		// refers to.
		Doc.XmlResolver = null;
		Doc.LoadXml(definition);
		// Matches function elements at any depth, not only direct children of the root.
		XmlNodeList Node = Doc.GetElementsByTagName("function");
		foreach(XmlNode N in Node) {
			Command C = new Command();
			// Every function needs a name attribute; without it the indexer yields null and Load
			// throws here.
			C.Name = N.Attributes["name"].Value;

			foreach(XmlNode A in N.ChildNodes) {
				if(A.Name=="category") { C.Category = A.InnerText; }
				if(A.Name=="name") { C.FriendlyName = A.InnerText; }
				if(A.Name=="context") {
					// The comparison ignores case. "object" maps to model, and any unknown text
					// falls back to none.
					switch(A.InnerText.ToLower()) {
						case "object": C.Context = Command.ContextType.model; break;
						case "property": C.Context = Command.ContextType.property; break;
						default: C.Context = Command.ContextType.none; break;
					}
				}
				if(A.Name=="argument") {
					if(C.Parameters==null) { C.Parameters = new List<Parameter>(); }
					Parameter P = new Parameter();
					// A parameter that fails to load is logged and left out, and the command keeps
					// its other parameters.
					try {
						P.Load(A);
						C.Parameters.Add(P);
					} catch {
						UnityEngine.Debug.LogWarning("Unable to interpret parameter!");
					}
				}
			}


			Commands.Add(C);
		}
		BuildCommandTree();
	}

	/// <summary>
	/// With Under null, Name is a full path such as "Math/Trig": "Math" is found or created at the
	/// root, then "Trig" is found or created beneath it, and that leaf is returned. With Under set,
	/// Name is treated as one segment under that node.
	/// </summary>
	private CategoryTreeItem DefineCategory(string Name,CategoryTreeItem Under=null) {
		if(Under==null) {
			// Every command needs a category, because a null Category makes Split throw.
			string[] Tokens = Name.Split('/');

			string TName = Tokens[0];
			CategoryTreeItem Chk = null;
			foreach(CategoryTreeItem I in CategoryTree) {
				if(I.Name==TName) { Chk = I; break; }
			}
			if(Chk==null) {
				CategoryTreeItem New = new CategoryTreeItem();
				New.Name = TName;
				CategoryTree.Add(New);
				Chk = New;
			}

			for(int i=1;i<Tokens.Length;i+=1) {
				Chk = DefineCategory(Tokens[i],Chk);
			}
			return Chk;
		} else {
			CategoryTreeItem Chk = null;
			if(Under.Children==null) { Under.Children = new List<CategoryTreeItem>(); }
			foreach(CategoryTreeItem I in Under.Children) {
				if(I.Name==Name) { Chk = I; break; }
			}
			if(Chk==null) {
				CategoryTreeItem New = new CategoryTreeItem();
				New.Name = Name;
				if(Under.Children==null) { Under.Children = new List<CategoryTreeItem>(); }
				Under.Children.Add(New);
				Chk = New;
			}
			return Chk;
		}
	}

	//Builds the command hierarchy
	private void BuildCommandTree() {
		// Clearing first prevents duplicate nodes when the tree is rebuilt from the same Commands.
		CategoryTree.Clear();
		CategoryTreeItem Last;

		foreach(Command I in Commands) {
			Last = DefineCategory(I.Category,null);
			if(Last.Commands==null) { Last.Commands = new List<Command>(); } 
			Last.Commands.Add(I);
		}
	}

	//Builds a hierarchy that only displays a specific context
	public void BuildTreeFor(Command.ContextType Con) {
		CategoryTree.Clear();
		CategoryTreeItem Last;

		foreach(Command I in Commands) {
			// Only an exact context match is kept, so a model filter excludes property commands.
			if(I.Context != Con) { continue; }
			Last = DefineCategory(I.Category,null);
			if(Last.Commands==null) { Last.Commands = new List<Command>(); } 
			Last.Commands.Add(I);
		}
	}

	//Builds a hierarchy that only displays a specific context
	public void BuildTreeFor(Command.ContextType[] Con) {
		CategoryTree.Clear();
		CategoryTreeItem Last;

		foreach(Command I in Commands) {
			bool found = false;
			// A command is kept if it matches any listed context; an empty array produces an empty
			// tree.
			foreach(Command.ContextType C in Con) {
			if(I.Context == C) { found = true; break; }
			}
			if(!found) { continue; }
			Last = DefineCategory(I.Category,null);
			if(Last.Commands==null) { Last.Commands = new List<Command>(); } 
			Last.Commands.Add(I);
		}
	}

}
