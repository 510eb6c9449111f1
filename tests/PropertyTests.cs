/*
 * Tests for the live property system. Core rebuilds a fresh DataCore, and Asset registers named
 * properties with it. The tests then drive InteractionSystem's static lookup, subscribe and set
 * calls and check what comes back. CountingReader records how many change notices a subscriber
 * gets, and EngineHost.Step advances frames so per-frame components such as DependentVariable,
 * PropertyMath and the monitoring copies can catch up.
 */
using UnityEngine;
using Xunit;

// Counts the change notices of a property it depends on.
public class CountingReader : MonoBehaviour, ISharedPropertyUser
{
    /// <summary>
    /// Number of PropertyUpdated calls received; a new reader starts at 0.
    /// </summary>
    public int Count;
    public void PropertyUpdated() { Count++; }
}

// Named live values: InteractionSystem lookup and subscription, DependentVariable, PropertyMath.
public class PropertyTests
{
    // A clean scene with the DataCore object and its InteractionSystem, as the startup scene has it.
    internal static GameObject Core()
    {
        // Clears the host and the static core reference so objects and registrations from an
        // earlier test cannot be found.
        EngineHost.Reset();
        DataCore.Core = null;
        var core = new GameObject("DataCore");
        core.AddComponent<InteractionSystem>();
        core.AddComponent<AlarmManager>();
        return core;
    }

    // An asset as the builders make it: named object with Identity and its properties; registered with the system.
    internal static SharedVariable Asset(string name, string prop, string value, GameObject parent = null)
    {
        var g = new GameObject(name);
        // With no parent the asset sits at the scene root; a parent nests it so path lookups can
        // walk the hierarchy.
        if (parent != null) g.transform.parent = parent.transform;
        g.AddComponent<Identity>().Name = name;
        var v = g.AddComponent<SharedVariable>();
        v.Name = prop;
        v.Value = value;
        // Registers the new object's properties; the test at 123 shows a component added
        // afterwards also needs this call.
        InteractionSystem.ISys.UpdateListUnder(g);
        return v;
    }

    [Fact]
    public void LooksUpPropertiesInEachNameForm()
    {
        Core();
        var plant = new GameObject("Dynamic Object Base");
        // Setting a base object makes the slash-prefixed path forms resolve; 108 shows they return
        // null without one.
        InteractionSystem.SetBaseObject(plant);
        var pump = Asset("Pump1", "Temp", "20", plant);
        var valve = Asset("Valve", "Temp", "30", pump.gameObject);
        var part = new GameObject("Impeller");
        part.transform.parent = pump.transform;

        Assert.Equal("20", InteractionSystem.GetValue("Pump1.Temp"));
        Assert.Equal("30", InteractionSystem.GetValue("Valve.Temp"));
        // The asset part of the name matches regardless of case: "/pump1" still finds Pump1.
        Assert.Equal("20", InteractionSystem.GetValue("/pump1.Temp"));
        // Each slash step goes one level down from the base object: Pump1, then its child Valve.
        Assert.Equal("30", InteractionSystem.GetValue("/Pump1/Valve.Temp"));
        // A bare name, asked from a part of an asset, is the asset's own property.
        Assert.Same(valve, InteractionSystem.Depend(valve.gameObject, part.AddComponent<CountingReader>(), "Temp"));
        // Impeller has no Temp of its own, so the bare name resolves to the Temp on its parent
        // Pump1.
        Assert.Same(pump, InteractionSystem.Depend(part, part.AddComponent<CountingReader>(), "Temp"));
    }

    [Fact]
    public void SetValueReachesEverySubscribedReader()
    {
        Core();
        var temp = Asset("Pump1", "Temp", "20");
        var active = new GameObject("Gauge").AddComponent<CountingReader>();
        var hidden = new GameObject("Hidden").AddComponent<CountingReader>();
        var always = new GameObject("Logger").AddComponent<CountingReader>();
        // Both readers start inactive: Depend leaves out an inactive reader, while DependAlways
        // notifies it anyway.
        hidden.gameObject.SetActive(false);
        always.gameObject.SetActive(false);
        InteractionSystem.Depend(active.gameObject, active, "Pump1.Temp");
        InteractionSystem.Depend(hidden.gameObject, hidden, "Pump1.Temp");
        InteractionSystem.DependAlways(always.gameObject, always, "Pump1.Temp");
        // Connect adds a writer, not a reader, so it has no count to check.
        InteractionSystem.Connect(new GameObject("Writer"), "Pump1.Temp");

        InteractionSystem.SetValue("Pump1.Temp", "25");
        // The second write leaves the value unchanged, so every count stays at 1.
        InteractionSystem.SetValue("Pump1.Temp", "25");   // no change, no notice

        Assert.Equal("25", temp.Value);
        Assert.Equal(1, active.Count);
        Assert.Equal(0, hidden.Count);
        Assert.Equal(1, always.Count);
    }

    [Fact]
    public void LateBindingResolvesWhenThePropertyAppears()
    {
        Core();
        var reader = new GameObject("Gauge").AddComponent<CountingReader>();
        // The binding is returned unresolved; OK stays false until some builder registers
        // Tank.Level.
        LatePropertyBinding lp = InteractionSystem.DependLate(reader.gameObject, reader, "Tank.Level");
        Assert.False(lp.OK);
        EngineHost.Step(1 / 30f);

        var level = Asset("Tank", "Level", "3");   // built later; the builder registers it
        Assert.True(lp.OK);
        Assert.Same(level, lp.Prop);
        // Resolving the binding counts as one notice before any write happens.
        Assert.Equal(1, reader.Count);
        InteractionSystem.SetValue("Tank.Level", "4");
        // Later writes reach the reader through the binding: 1 + 1 = 2.
        Assert.Equal(2, reader.Count);
    }

    [Fact]
    public void UnknownNamesAreRefused()
    {
        Core();
        Asset("Pump1", "Temp", "20");
        var reader = new GameObject("Gauge").AddComponent<CountingReader>();
        Assert.Null(InteractionSystem.Depend(reader.gameObject, reader, "Pump1.Pressure"));
        Assert.Null(InteractionSystem.GetValue("Pump2.Temp"));
        // This test sets no base object, so even an existing asset cannot be found by path.
        Assert.Null(InteractionSystem.GetValue("/Pump1.Temp"));   // no base object
        // Writing to an unknown name creates no property, as 110 confirms.
        InteractionSystem.SetValue("Pump1.Pressure", "5");       // nothing made
        Assert.Null(InteractionSystem.GetProp("Pump1.Pressure"));
    }

    [Fact]
    public void DependentVariableMirrorsItsParent()
    {
        Core();
        var source = Asset("Pump1", "Temp", "20");
        source.Format = "{0} C";
        var g = new GameObject("Display");
        var dv = g.AddComponent<DependentVariable>();
        dv.Name = "Shown";
        dv.Parent = "Pump1.Temp";
        InteractionSystem.ISys.UpdateListUnder(g);
        // One frame lets the DependentVariable bind to its parent and copy both the value and the
        // format.
        EngineHost.Step(1 / 30f);
        Assert.Equal("20", dv.Value);
        Assert.Equal("{0} C", dv.Format);

        InteractionSystem.SetValue("Pump1.Temp", "21");
        Assert.Equal("21", dv.Value);
        // Trace follows a dependent name back to the property it mirrors.
        Assert.Equal("Pump1.Temp", DependentVariable.Trace("Shown"));
    }

    [Fact]
    public void PropertyMathWritesAOpBToItsProperty()
    {
        Core();
        var diff = Asset("Pipe", "Difference", "0");
        var pm = diff.gameObject.AddComponent<PropertyMath>();
        pm.Property = "Difference";
        pm.A = 7;
        pm.B = 2;
        pm.Function = PropertyMath.FunctionType.minus;
        // minus gives A - B = 7 - 2 = 5.
        EngineHost.Step(1 / 30f);
        Assert.Equal(5f, diff.AsFloat);

        pm.Function = PropertyMath.FunctionType.divide;
        EngineHost.Step(1 / 30f);
        // divide works in floats: 7 / 2 = 3.5, not 3.
        Assert.Equal(3.5f, diff.AsFloat);

        pm.Function = PropertyMath.FunctionType.mod;
        EngineHost.Step(1 / 30f);
        // mod gives 7 % 2 = 1.
        Assert.Equal(1f, diff.AsFloat);
    }

    // Monitoring: what an object Monitors gets a secondary copy of each variable its relationships let flow, kept current.
    [Fact]
    public void MonitoringCopiesFlowVariablesToTheMonitoredObject()
    {
        var core = Core();
        // Only Feeds lists a flow variable (Flow), and Monitors supplies the target for the copy.
        core.AddComponent<RelationshipDetails>().Relationships = new[] { new RelDetail { Name = "Monitors" }, new RelDetail { Name = "Feeds", FlowVariables = new[] { "Flow" } } };
        var pfm = core.AddComponent<PropertyFlowManager>();
        var meter = Asset("Meter", "Flow", "5");
        var pipe = new GameObject("Pipe");
        RelatedTo.DefineRelationship("Monitors", meter.gameObject, pipe);
        // The tank feeds the pipe that the meter monitors, so the meter's Flow is copied onto the
        // pipe.
        RelatedTo.DefineRelationship("Feeds", new GameObject("Tank"), pipe);

        pfm.ApplyMonitoring();
        var copy = pipe.GetComponent<SharedVariable>();
        // Secondary marks the copy, which is still registered like any other property, as 170
        // checks.
        Assert.True(copy.Secondary);
        Assert.Contains(copy, InteractionSystem.ISys.Properties);
        meter.Set("7");
        EngineHost.Step(1 / 30f);
        // Two frames pass before the copy is checked to show the meter's new value.
        EngineHost.Step(1 / 30f);
        Assert.Equal("7", copy.Value);
    }
}
