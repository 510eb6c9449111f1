/*
 * Drives Interactor against a pump asset built with PropertyTests helpers. Documentation
 * components added to the asset become named interactions. A first Interact on one fills Subs with
 * its documents, and a second Interact with ActiveSubItem set opens that document's URL. Opened
 * URLs are caught through the EngineHost.Log hook, which the first test sets back to null in
 * finally. The second test ties readiness to a Conditions entry on the Power variable and to the
 * Running flag.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The object menu's Interactor: lists the ready interactions of an asset and runs one by name.
public class InteractionTests
{
    static Documentation Docs(GameObject g, string name, params string[] docs)
    {
        var d = g.AddComponent<Documentation>();
        d.Name = name;
        d.Documents = System.Array.ConvertAll(docs, n => new DocumentationDoc { Name = n, URL = "http://docs/" + n });
        return d;
    }

    static List<string> Opened()
    {
        var urls = new List<string>();
        // Substring(9) drops the 9-character "OpenURL: " prefix so only the URL is recorded; the
        // handler stays hooked until Log is set back to null.
        EngineHost.Log = (t, s) => { if (s.StartsWith("OpenURL: ")) urls.Add(s.Substring(9)); };
        return urls;
    }

    [Fact]
    public void ListsAndRunsInteractionsByNameWithASubmenu()
    {
        PropertyTests.Core();
        var pump = PropertyTests.Asset("Pump1", "Temp", "20").gameObject;
        Docs(pump, "Manuals", "Service", "Wiring");
        Docs(pump, "Drawings", "P&ID");
        EngineHost.Step(1 / 30f);
        var urls = Opened();
        try
        {
            var it = new Interactor(pump);
            Assert.Equal(new[] { "Manuals", "Drawings" }, it.Interactions);

            it.Interact("Manuals");
            Assert.Equal(new[] { "Service", "Wiring" }, it.Subs.ConvertAll(s => s.Name));
            // Index 1 picks "Wiring"; the second Interact on the same name opens that sub item and
            // puts ActiveSubItem back to -1, as the next two asserts check.
            it.ActiveSubItem = 1;
            it.Interact("Manuals");
            Assert.Equal(new[] { "http://docs/Wiring" }, urls);
            Assert.Equal(-1, it.ActiveSubItem);

            it.Interact("Nothing");
            Assert.Empty(it.Subs);
        }
        finally { EngineHost.Log = null; }
    }

    [Fact]
    public void InteractionsThatAreNotReadyAreRefused()
    {
        PropertyTests.Core();
        var pump = PropertyTests.Asset("Pump1", "Power", "0").gameObject;
        var docs = Docs(pump, "Manuals", "Service");
        docs.Conditions = new[] { new InteractionLink { Variable = "Power", Value = "1" } };
        EngineHost.Step(1 / 30f);

        Assert.Empty(new Interactor(pump).Interactions);
        InteractionSystem.SetValue("Pump1.Power", "1");
        var it = new Interactor(pump);
        Assert.Equal(new[] { "Manuals" }, it.Interactions);

        docs.Running = true;          // busy since the menu was made
        it.Interact("Manuals");
        Assert.Empty(it.Subs);
        docs.Running = false;
        InteractionSystem.SetValue("Pump1.Power", "0");
        // Both refusals leave Subs empty: first because Running is set, then because the Power
        // condition no longer holds.
        it.Interact("Manuals");
        Assert.Empty(it.Subs);
    }
}
