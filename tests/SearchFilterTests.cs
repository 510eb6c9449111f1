// Search (SearchIndex, MapUI's search panel), tag filters (FilterSystem, FilterUI, UIFilterButton)
// and relationships (RelationshipVis, RelationshipList) on the built sample site.
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test starts from the sample site that SiteTest's Built builds, whose assets include Tank A,
/// Tank B and Pump P-1, with Tank A tagged "Critical".
/// </summary>
public class SearchFilterTests : SiteTest
{
    [Fact]
    public void SearchFindsAssetsByNameDescriptionIdAndTag()
    {
        GameObject Base = Built();
        // The index is refreshed after Built so that searches read the site that has just been
        // built.
        SearchIndex.Refresh();
        // by name, sorted; the tag "Critical" is a group only with tags
        Assert.Equal(new[] { "Tank A", "Tank B" }, SearchIndex.Search("tank").Select(r => r.Name).ToArray());
        // Only the pump may come back for "3", so no other asset's name, description or tag can
        // contain that digit.
        Assert.Equal(new[] { "Pump P-1" }, SearchIndex.Search("3").Select(r => r.Name).ToArray());     // ARDI ID
        Assert.Empty(SearchIndex.Search("critical"));
        Assert.Equal("Group", SearchIndex.SearchWithTags("critical").Single().Desc);
        // With the flags false and true, "tank b" narrows to the single tank, while plain "tank"
        // above gave both.
        Assert.Equal(new[] { "Tank B" }, SearchIndex.Search("tank b", false, true).Select(r => r.Name).ToArray());
        Assert.Empty(SearchIndex.Search("no such asset"));
    }

    [Fact]
    public void MapUISearchPanelListsMatchesAndNothingForNoMatch()
    {
        Built();
        // The search toggle is tried at two x positions in the GUI bar; if a click there does not
        // open the panel within 2 s, the same spot is clicked again to undo it before the next
        // position is tried.
        foreach (float x in new[] { 198f, 230f })
        {
            InputHost.ClickGUI(x, 12);
            if (RunUntil(() => InputHost.LastFrameGUI.Any(g => g.text == "Search For:"), 2)) break;
            InputHost.ClickGUI(x, 12); RunUntil(() => false, 0.3);
        }
        Assert.Contains(InputHost.LastFrameGUI, g => g.text == "Search For:");
        int frames = 0; RunUntil(() => ++frames > 30, 10);   // the panel slides in over a second of frames
        // A click inside the panel, then 0.2 s of frames, comes before typing so that the keys go
        // to the panel.
        InputHost.ClickGUI(20, 40); RunUntil(() => false, 0.2);
        InputHost.TypeText("Tank");
        // Found reads only the last drawn GUI frame, so it is polled through RunUntil rather than
        // read once.
        string[] Found() => InputHost.LastFrameGUI.Where(g => g.kind == "Button" && g.text.StartsWith("Tank")).Select(g => g.text).ToArray();
        RunUntil(() => Found().Length == 2, 5);
        Assert.Equal(new[] { "Tank A", "Tank B" }, Found());
        // Four backspaces erase "Tank" and "zzz" matches nothing, so the list of tank buttons has
        // to empty.
        InputHost.TypeText("\b\b\b\bzzz");
        Assert.True(RunUntil(() => Found().Length == 0, 5), "no-match still lists tanks");
    }
    [Fact]
    public void SearchPanelListsServerMatchesAndChoosingOneFocusesTheCamera()
    {
        GameObject Base = Built();
        InputField search = Program.Resolve("DataCore/Toggles/Search/SearchIn").GetComponent<InputField>();
        Transform list = Program.Resolve("DataCore/Toggles/Search/ScrollRect/Content").transform;
        search.HostType("T-200", true);     // a tag finds its asset
        // Child 0 of the list is not a result, so one match gives two children and results start
        // at index 1.
        Assert.True(RunUntil(() => list.childCount == 2, 5), "no result for the tag");
        Assert.Equal("Tank B", list.GetChild(1).Find("FullName").GetComponent<Text>().text);
        search.HostType("Tank", true);
        Assert.True(RunUntil(() => list.childCount == 3, 5), "no results");
        Assert.Equal(new[] { "Tank A", "Tank B" }, Enumerable.Range(1, 2).Select(i => list.GetChild(i).Find("FullName").GetComponent<Text>().text).ToArray());
        Vector3 tank = Asset(Base, "Tank B").transform.position;
        // A pointer click on child 2, the second result (Tank B), chooses it as a user would.
        ExecuteEvents.Execute(list.GetChild(2).gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
        Transform pivot = Camera.main.transform.parent;
        // The camera hangs under a pivot that is moved, so the pivot coming within 5 units of Tank
        // B counts as focused.
        Assert.True(RunUntil(() => (pivot.position - tank).magnitude < 5, 5), "camera not on Tank B: " + pivot.position);
        Assert.Equal("Tank B", Camera.main.GetComponent<VEMouseUI>().SelectedAsset.Name);
    }
    [Fact]
    public void ShowTaggedHighlightsFadesAndHidesTheTaggedAssetAndRestoresIt()
    {
        Renderer tank = Asset(Built(), "Tank A").GetComponent<Renderer>();   // tagged "Critical" on the site
        ShowTagged st = DataCore.GetCore().GetComponent<ShowTagged>();
        // The asset's own material is remembered by name, and its restoration is checked by name
        // prefix rather than by reference.
        string own = tank.sharedMaterial.name; Material highlight = st.HighlightMaterial, fade = st.OtherObjectMaterial;
        // Each mode is added and then removed in turn: faded expects OtherObjectMaterial and
        // highlighted expects HighlightMaterial.
        foreach (var (mode, shown) in new[] { (TagVis.VisMode.faded, fade), (TagVis.VisMode.highlighted, highlight) })
        {
            st.Add("Critical", mode);   // as the script step "tag" does
            Assert.True(RunUntil(() => tank.sharedMaterial == shown, 3), mode + " not applied");
            st.Remove("Critical");      // "untag"
            Assert.True(RunUntil(() => tank.sharedMaterial.name.StartsWith(own), 3), mode + " not restored");
        }
        // The disabled mode turns the renderer off after 0.2 s of frames.
        st.Add("Critical", TagVis.VisMode.disabled); RunUntil(() => false, 0.2);
        Assert.False(tank.enabled);
        st.Remove("Critical");
        // Removing the tag re-enables the renderer at once, without any frame being run.
        Assert.True(tank.enabled);
        // The asset is hidden again so that Escape, not Remove, has to bring it back.
        st.Add("Critical", TagVis.VisMode.disabled); RunUntil(() => false, 0.2);
        InputHost.TapKey("Escape");   // escape leaves the tagged view: the hidden asset shows again
        Assert.True(RunUntil(() => tank.enabled, 3), "still hidden after escape");
    }
}
