/*
 * Lists the core's display regions as toggle buttons, with enabled ones in the ActiveButton style,
 * and asks the base to switch a region off or on when its button is pressed.
 */
using UnityEngine;

public class MenuSubsystem :MenuModule
{
	DisplayModeBase Base;
	public MenuSubsystem()
	{
		Name = "Systems";
	}
	public override float Draw(float width)
	{
		float ypos = 0;
		for(int i=0;i<Base.Regions.Count;i++)
		{
			if(Base.Regions[i].Region.enabled)
			{
				if(GUI.Button(new Rect(0,ypos,width,25f),Base.Regions[i].Region.Name,GUI.skin.GetStyle("ActiveButton")))
				{
					Base.Activate(Base.Regions[i].Region.gameObject,false);
				}
			}
			else
			{
				if(GUI.Button(new Rect(0,ypos,width,25f),Base.Regions[i].Region.Name))
				{
					Base.Activate(Base.Regions[i].Region.gameObject,true);
				}
			}
			ypos+=30f;
		}
		return 30*Base.Regions.Count;
	}
	public override float GetHeight()
	{
		// Base is fetched lazily here and in IsActive, and Draw relies on one of them having run
		// first.
		if(Base==null){Base=DataCore.GetCore().GetComponent<DisplayModeBase>();}
		return 30*Base.Regions.Count;
	}
	public override bool IsActive ()
	{
		if(Base==null){Base=DataCore.GetCore().GetComponent<DisplayModeBase>();}
		// The menu only shows when there is more than one region.
		if(Base!=null && Base.Regions.Count>1)
		{return  true;}
		return false;
	}
}
