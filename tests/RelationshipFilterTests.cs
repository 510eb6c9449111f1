// Relationships drawn and listed (RelationshipDetails → RelationshipVis → RelationshipList),
// and the tag filter fading/hiding the others and its removal (FilterSystem, FilterUI, UIFilterButton, Escape).
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RelationshipFilterTests : SiteTest
{
    // The visible texts of the relationship list, top to bottom (the clones the list made, not its templates).
    static string[] ListTexts(RelationshipList list) => Enumerable.Range(0, list.Region.transform.childCount).Select(i => list.Region.transform.GetChild(i))
        .Where(t => t.gameObject.activeSelf && t.name.EndsWith("(Clone)")).Select(t => t.Find("PointName").GetComponent<Text>().text).ToArray();

    [Fact]
    public void WalkerDrawsAndListsThePumpsRelationshipsAndEscapeClears()
    {
        GameObject Base = Built();
        GameObject pump = Asset(Base, "Pump P-1"), tankA = Asset(Base, "Tank A"), tankB = Asset(Base, "Tank B");
        RelationshipDetails details = DataCore.GetCore().GetComponent<RelationshipDetails>();
        RelationshipVis vis = DataCore.GetCore().GetComponent<RelationshipVis>();
        details.Target = pump;
        details.LoadDetail();     // as the selection panel's "Relationships" and ShowRelated do
        // The condition is never true, so this runs the full half second; the result is ignored.
        RunUntil(() => false, 0.5);

        // listed: site links Tank A → Pump → Tank B; the item's number and colour come from the pointer overlay and the type
        Assert.True(vis.RelList.gameObject.activeSelf);
        Assert.Equal(new[] { "Pipe", "Is Fed From", "Tank A", "Feeds", "Tank B" }, ListTexts(vis.RelList));
        Image item = vis.RelList.Region.transform.Cast<Transform>().First(t => t.name == "Item(Clone)").GetComponent<Image>();
        // Colours are compared as strings because ToString rounds the components, which avoids
        // exact float comparison.
        Assert.Equal(new Color(0x30 / 255f, 0x70 / 255f, 1f, .85f).ToString(), item.color.ToString());
        // drawn: one conduit per related asset, under the target; walker labels on both tanks
        Assert.Equal(new[] { tankA, tankB }, vis.Links.Select(l => l.transform.parent.gameObject).OrderBy(g => g.name).ToArray());
        Assert.All(vis.Links, l => Assert.True(l.GetComponent<MeshFilter>().sharedMesh.vertexCount > 0));
        Assert.Equal(new[] { "Fed From", "Feeds" }, new[] { tankA, tankB }.Select(g => g.GetComponent<PointerObject>().Desc).ToArray());
        Assert.NotNull(Camera.main.GetComponent<RelationshipOverlay>());
        // others fade: the environment floor is hidden once the fade ends, the related assets stay
        Renderer floor = GameObject.Find("Ground Floor").GetComponent<Renderer>();
        // Fading takes time; the floor is only disabled once it ends.
        Assert.True(RunUntil(() => !floor.enabled, 5), "environment not faded out");
        Assert.True(tankA.GetComponent<Renderer>().enabled && tankB.GetComponent<Renderer>().enabled && pump.GetComponent<Renderer>().enabled);

        InputHost.TapKey("Escape");
        Assert.True(RunUntil(() => floor.enabled && !vis.RelList.gameObject.activeSelf, 5), "escape did not restore");
        // Links are destroyed after the restore, and Unity destroys objects at the end of a frame,
        // so a little more time must pass.
        RunUntil(() => false, 0.2);
        Assert.Empty(vis.Links);
        Assert.DoesNotContain(tankA.GetComponentsInChildren<Transform>(), t => t.name == "Pipe Link");

        // the asset it feeds gone: the list still shows the rest
        Object.Destroy(tankB);
        // The destroyed tank must be gone before the details are loaded again.
        RunUntil(() => false, 0.1);
        details.LoadDetail();
        RunUntil(() => false, 0.5);
        Assert.Equal(new[] { "Pipe", "Is Fed From", "Tank A", "Feeds" }, ListTexts(vis.RelList));
    }

    [Fact]
    public void TagFilterHidesTheOthersAndRemovingItRestoresThem()
    {
        GameObject Base = Built();
        GameObject tankA = Asset(Base, "Tank A"), tankB = Asset(Base, "Tank B"), pump = Asset(Base, "Pump P-1");
        FilterSystem filters = DataCore.GetCore().GetComponent<FilterSystem>();
        filters.AddTagFilter("Critical");     // as <showonlytagged tag="Critical"/> does
        Renderer b = tankB.GetComponent<Renderer>();
        // Fading must start within one second, and the others must be hidden within five.
        Assert.True(RunUntil(() => b.material.color.a < 0.9f, 1), "Tank B not fading");
        Assert.True(RunUntil(() => !b.enabled && !pump.GetComponent<Renderer>().enabled, 5), "others not hidden after the fade");
        // Tank A stays drawn: it is the asset the tag filter keeps.
        Assert.True(tankA.GetComponent<Renderer>().enabled);
        // FilterUI lists the filter with a button that removes it
        Transform content = filters.FilterUIControl.GetComponentInChildren<ScrollRect>(true).transform.Find("Content");
        // The template button is inactive; exactly one active button is the filter's.
        UIFilterButton button = content.GetComponentsInChildren<UIFilterButton>().Single(x => x.gameObject.activeSelf);
        Assert.Equal("Tag: Critical", button.transform.Find("FullName").GetComponent<Text>().text);
        button.Click();
        // Clicking removes the filter at once; restoring the renderers takes longer.
        Assert.Empty(filters.Filters);
        Assert.True(RunUntil(() => b.enabled && pump.GetComponent<Renderer>().enabled && b.material.color.a > 0.99f, 5), "not restored");
        // The filter panel closes once no filter remains.
        Assert.False(filters.FilterUIControl.activeSelf);

        // Escape pops the last filter the same way
        filters.AddTagFilter("Critical");
        Assert.True(RunUntil(() => !b.enabled, 5));
        InputHost.TapKey("Escape");
        Assert.True(RunUntil(() => b.enabled && filters.Filters.Count == 0, 5), "escape did not pop the filter");
    }

    [Fact]
    public void EscapeRemovesALocalRelationshipFilterWhole()
    {
        GameObject Base = Built();
        FilterSystem filters = DataCore.GetCore().GetComponent<FilterSystem>();
        filters.AddLocalRelationshipFilter(Asset(Base, "Pump P-1"), "Pipe", 1);     // as HighlightNeighbours' menu item does
        RunUntil(() => false, 0.2);
        InputHost.TapKey("Escape");
        // One Escape must remove every entry the local relationship filter added, not just the
        // last.
        Assert.True(RunUntil(() => filters.Filters.Count == 0, 5), "escape left " + filters.Filters.Count + " filter entries");
    }
}
