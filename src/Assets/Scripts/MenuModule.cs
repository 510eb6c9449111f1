/*
 * Base class for one collapsible section of SideSlideMenu. The menu reads Name for the header,
 * Timer for expansion and GetHeight for the reserved space, and it calls Draw, Update and SubMenu.
 * The defaults draw nothing and take no space.
 */
using UnityEngine;


public class MenuModule
{
    public string Name;
    public bool Enabled;
    /// <summary>
    /// Null means collapsed and not counted in the menu height; SideSlideMenu creates a timer when
    /// the header is first clicked.
    /// </summary>
    public LinearTimer Timer;

    public SideSlideMenu Parent;
    /// <summary>
    /// Set by SideSlideMenu to the vertical offset of this section's contents just before Draw.
    /// </summary>
    public float ypos;

    public virtual float Draw(float width)
    {
        return 0;
    }

    public virtual float GetHeight()
    {
        return 0;
    }

    public virtual bool IsActive()
    {
        return true;
    }

    public virtual void Update()
    {
    }

    public virtual void SubMenu(float width)
    {
    }
}
