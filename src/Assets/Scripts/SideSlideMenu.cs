/*
 * Draws a panel that slides in from the right edge of the screen and stacks MenuModule sections
 * inside it, each with a header that expands or collapses its contents. SlideInTimer drives the
 * slide: null means closed, OnGUI or Toggle creates and starts it, and OnGUI sets it back to null
 * once it reaches low. Each frame Update forwards to every module, and LateUpdate reports the
 * panel and tab rectangles to ControlSystem.BlockoutRect. OnGUI lays out and draws the headers,
 * the contents and then each module's sub-menu.
 */
using UnityEngine;

using System.Collections.Generic;

public class SideSlideMenu : MonoBehaviour
{
    /// <summary>
    /// Null while the menu is closed; its Percentage, from 0 to 1, is the fraction of Width slid
    /// in.
    /// </summary>
    public LinearTimer SlideInTimer;
    public GUISkin Skin;
    public Texture2D Tab;

    public Material NavMaterial;

    public Texture2D BlankTex;
    private CameraAndMovement Cam;

    /// <summary>
    /// Draw order follows insertion order, and AddModule also sets each module's Parent.
    /// </summary>
    public List<MenuModule> Modules = new List<MenuModule>();
    public float ypos;
    private Vector2 ScrollPos = new Vector2(0, 0);

    /// <summary>
    /// Panel width in pixels; the drawn box is 10 pixels wider than this.
    /// </summary>
    public int Width = 200;

    public SideSlideMenu()
    {
    }

    /// <summary>
    /// When closed, opens with a 0.5-second timer. Otherwise it reverses direction: it opens when
    /// low or falling and closes when rising or high.
    /// </summary>
    public void Toggle()
    {
        if (SlideInTimer == null)
        {
            SlideInTimer = new LinearTimer(0.5f);
            SlideInTimer.Start();
        }
        else
        {
            if (SlideInTimer.State == Timer.TimerState.low || SlideInTimer.State == Timer.TimerState.falling)
                SlideInTimer.Upwards();
            else
                SlideInTimer.Downwards();
        }
    }

    // Use this for initialization
    void Start()
    {
        // This order is the order the sections appear down the menu.
        AddModule(new MenuOverview());
        AddModule(new MenuView());
        AddModule(new MenuSubsystem());
        AddModule(new MenuSearch());
        AddModule(new MenuControl());
        AddModule(new MenuOptions());
    }

    void AddModule(MenuModule Mod)
    {
        Modules.Add(Mod);
        Mod.Parent = this;
    }

    /// <summary>
    /// Precondition: SlideInTimer must be non-null, meaning the menu is open or sliding.
    /// </summary>
    public void Hide()
    {
        SlideInTimer.Downwards();
    }

    // Update is called once per frame
    void Update()
    {
        // Every module is updated, whether active or not and whether expanded or not.
        foreach (MenuModule Mod in Modules)
        {
            Mod.Update();
        }
    }

    void LateUpdate()
    {
        if (SlideInTimer != null)
        {
            // The panel rectangle uses the raw linear Percentage, while the tab uses the
            // SmoothStep position that OnGUI draws with.
            Rect mainmenu = new Rect(Screen.width - Width * SlideInTimer.Percentage, 0, Width + 10, Screen.height);
            ControlSystem.BlockoutRect(mainmenu);

            float pos = Mathf.SmoothStep(0f, 1f, SlideInTimer.Percentage);
            Rect menutab = new Rect(Screen.width - Tab.width - Width * pos, Screen.height - Tab.height, Tab.width, Tab.height);
            ControlSystem.BlockoutRect(menutab);
        }
        else if (Cam == null)
            return;
        else
        {
            // With the menu closed only the corner tab is blocked, and only once OnGUI has found
            // Cam.
            Rect menutab = new Rect(Screen.width - Tab.width, Screen.height - Tab.height, Tab.width, Tab.height);
            ControlSystem.BlockoutRect(menutab);
        }
    }

    void OnGUI()
    {
        // Cam is looked up only here; LateUpdate waits for it before blocking the closed tab.
        if (Cam == null)
            Cam = Camera.main.GetComponent<CameraAndMovement>();
        GUI.skin = Skin;
        if (SlideInTimer == null)
        {
            // Clicking the closed tab opens the menu with a 0.75-second timer, slower than the one
            // Toggle uses.
            if (GUI.Button(new Rect(Screen.width - Tab.width, 0, Tab.width, Tab.height), string.Empty, Skin.GetStyle("TabButtonOpen")))
            {
                SlideInTimer = new LinearTimer(0.75f);
                SlideInTimer.Start();
            }
        }

        if (SlideInTimer != null)
        {
            string style = "TabButtonClose";
            // The timer advances here, once per OnGUI call.
            SlideInTimer.Update();
            if (SlideInTimer.State == Timer.TimerState.falling)
                style = "TabButtonOpen";
            // SmoothStep eases the linear percentage. For example, with Width 200 and Percentage
            // 0.5 the eased value is 0.5, so the panel's left edge sits 100 pixels in from the
            // right and the tab sits just left of it.
            float pos = Mathf.SmoothStep(0f, 1f, SlideInTimer.Percentage);
            if (GUI.Button(new Rect(Screen.width - Tab.width - Width * pos, 0, Tab.width, Tab.height), string.Empty, Skin.GetStyle(style)))
                SlideInTimer.Downwards();
            // Once fully closed, the timer is discarded and nothing else is drawn this call, so
            // the next call shows the open tab again.
            if (SlideInTimer.State == Timer.TimerState.low)
            {
                SlideInTimer = null;
                return;
            }

            Rect mainmenu = new Rect(Screen.width - Width * pos, 0, Width + 10, Screen.height);
            GUI.Box(mainmenu, string.Empty);
            float height = 0;
            // Estimates the total content height as 40 per header plus GetHeight for each expanded
            // section. Inactive sections and sections with no Timer are left out, although the
            // loop below still draws the headers of the latter.
            foreach (MenuModule Mod in Modules)
            {
                if (!Mod.IsActive() || Mod.Timer == null)
                    continue;
                height += 40;
                if (Mod.Timer != null)
                    if (Mod.Timer.State != Timer.TimerState.low)
                        height += Mod.GetHeight();
            }

            // The panel becomes a scroll view, narrowed by 5 pixels on each side, only when that
            // estimate exceeds the screen height.
            if (height > Screen.height)
            {
                mainmenu = new Rect(mainmenu.x + 5, mainmenu.y, mainmenu.width - 10, mainmenu.height);
                Rect view = new Rect(Screen.width - Width * pos + 10, 10, Width - 20, height + 20);
                ScrollPos = GUI.BeginScrollView(mainmenu, ScrollPos, view);
            }

            // Headers are 28 pixels tall, and each one advances ypos by 35.
            ypos = 10;
            foreach (MenuModule Mod in Modules)
            {
                if (!Mod.IsActive())
                    continue;

                string Style = "Expandable";
                if (Mod.Timer != null)
                {
                    if (Mod.Timer.State == Timer.TimerState.rising || Mod.Timer.State == Timer.TimerState.high)
                        Style = "Contractable";
                }
                if (GUI.Button(new Rect(mainmenu.x + 10, ypos, mainmenu.width - 30, 28), Mod.Name, GUI.skin.GetStyle(Style)))
                {
                    if (Mod.Timer == null)
                    {
                        Mod.Timer = new LinearTimer(0.5f);
                        Mod.Timer.Start();
                    }
                    else
                    {
                        if (Mod.Timer.State == Timer.TimerState.rising || Mod.Timer.State == Timer.TimerState.high)
                            Mod.Timer.Downwards();
                        else
                            Mod.Timer.Upwards();
                    }
                }
                ypos += 35;
                if (Mod.Timer != null)
                {
                    if (Mod.Timer.State != Timer.TimerState.low)
                    {
                        Mod.Timer.Update();
                        float draw = Mod.GetHeight();
                        // A section's visible height is its GetHeight scaled by the eased
                        // percentage. MenuView's 210 at Percentage 0.5 shows 105 pixels, clipped
                        // by the group, and moves the next header down by 115.
                        float height1 = draw * Mathf.SmoothStep(0f, 1f, Mod.Timer.Percentage);
                        GUI.BeginGroup(new Rect(mainmenu.x + 10, ypos, mainmenu.width - 30, height1));
                        Mod.ypos = ypos;
                        // Draw's return value is ignored, and layout relies on GetHeight. Without
                        // the scroll view, the group width of Width + 10 - 30 equals the Width -
                        // 20 passed here.
                        Mod.Draw(Width - 20);
                        ypos += height1 + 10;
                        GUI.EndGroup();
                    }
                }
            }

            if (height > Screen.height)
                GUI.EndScrollView();

            // Sub-menus are drawn after the scroll view has ended, for every module whether active
            // or not, so the scroll view does not clip them.
            foreach (MenuModule Mod in Modules)
            {
                Mod.SubMenu(Width - 20);
            }
        }
    }
}
