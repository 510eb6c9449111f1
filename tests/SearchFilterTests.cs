// Issue 17: search (SearchIndex, MapUI's search panel), tag filters (FilterSystem, FilterUI, UIFilterButton)
// and relationships (RelationshipVis, RelationshipList) on the built sample site.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SearchFilterTests : SiteTest
{
    GameObject Built()
    {
        StartClient("ardi-admin");
        GameObject Base = null;
        Assert.True(RunUntil(() => (Base = GameObject.Find("Dynamic Object Base")) != null
            && Base.GetComponentsInChildren<Identity>().Length >= 5 && Base.transform.GetChild(0).gameObject.activeSelf, 20), "site not built");
        RunUntil(() => false, 1);
        return Base;
    }

    static GameObject Asset(GameObject Base, string name) => Base.GetComponentsInChildren<Identity>().First(i => i.Name == name).gameObject;

    [Fact]
    public void SearchFindsAssetsByNameDescriptionIdAndTag()
    {
        GameObject Base = Built();
        SearchIndex.Refresh();
        // by name, sorted; the tag "Critical" is a group only with tags
        Assert.Equal(new[] { "Tank A", "Tank B" }, SearchIndex.Search("tank").Select(r => r.Name).ToArray());
        Assert.Equal(new[] { "Pump P-1" }, SearchIndex.Search("3").Select(r => r.Name).ToArray());     // ARDI ID
        Assert.Empty(SearchIndex.Search("critical"));
        Assert.Equal("Group", SearchIndex.SearchWithTags("critical").Single().Desc);
        Assert.Equal(new[] { "Tank B" }, SearchIndex.Search("tank b", false, true).Select(r => r.Name).ToArray());
        Assert.Empty(SearchIndex.Search("no such asset"));
    }

    [Fact]
    public void MapUISearchPanelListsMatchesAndNothingForNoMatch()
    {
        Built();
        foreach (float x in new[] { 198f, 230f })
        {
            InputHost.ClickGUI(x, 12); RunUntil(() => false, 0.3);
            if (InputHost.LastFrameGUI.Any(g => g.text == "Search For:")) break;
            InputHost.ClickGUI(x, 12); RunUntil(() => false, 0.3);
        }
        Assert.Contains(InputHost.LastFrameGUI, g => g.text == "Search For:");
        InputHost.ClickGUI(20, 40); RunUntil(() => false, 0.2);
        InputHost.TypeText("Tank"); RunUntil(() => false, 0.3);
        Assert.Equal(new[] { "Tank A", "Tank B" }, InputHost.LastFrameGUI.Where(g => g.kind == "Button" && g.text.StartsWith("Tank")).Select(g => g.text).ToArray());
        InputHost.TypeText("\b\b\b\bzzz"); RunUntil(() => false, 0.3);
        Assert.DoesNotContain(InputHost.LastFrameGUI, g => g.kind == "Button" && g.text.StartsWith("Tank"));
    }
}
