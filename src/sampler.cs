/*
 * Holds a calculation as a list of variable and operator elements plus an optional aggregator, and
 * turns it into display values. Prepare marks which variables are required, AllPropertiesPresent
 * checks a target against the elements, and GetSingleValue evaluates them directly against a
 * property array. BuildExpression instead compiles the elements into a SamplerExpression linked to
 * shared variables. GetExpressionChannels and GetColourLookupTables describe the groups that '&'
 * and '|' split the expression into, one channel and one colour table each.
 */
using System.Collections.Generic;
using UnityEngine;

public class Sampler
//this one is the holder for detect properites detail -- targets to use, calculations, etc
{
    public enum AggregatorType
    {
        None,
        Max,
        Min,
        Avg,
        Total
    }

    /// <summary>
    /// None means the elements are evaluated as an expression; any other value makes GetSingleValue
    /// and GetExpressionChannels treat all inputs as one aggregated channel.
    /// </summary>
    public AggregatorType Aggregator;

    //for more complicated aggregation calculations
    public class CalcElement
    {
        public enum Action
        {
            operation,
            variable
        }

        /// <summary>
        /// Operation elements keep the operator as the first character of Content; variable
        /// elements keep a property name.
        /// </summary>
        public Action Act;
        public string Content;
        /// <summary>
        /// Set by Prepare; the SharedVariable overload of AllPropertiesPresent fails when a
        /// required variable is missing.
        /// </summary>
        public bool Required;

        public CalcElement(Action A, string C)
        {
            Act = A;
            Content = C;
        }
    }

    public string Name = "Sample";
    public List<CalcElement> Elements;

    /// <summary>
    /// True when any element exists, whatever its kind.
    /// </summary>
    public bool intcomparison { get { if (Elements.Count > 0) return true; else return false; } }

    /// <summary>
    /// With no '&amp;' or '|' operator every variable is marked required, so all must be present;
    /// otherwise Required is left as it was, and flags from an earlier call are never cleared here.
    /// </summary>
    public void Prepare()
    {
        bool allnotrequired = true;
        //prepare based on expression
        foreach (CalcElement E in Elements)
        {
            if (E.Act == CalcElement.Action.operation)
            {
                switch (E.Content)
                {
                    case "&":
                    case "|":
                        allnotrequired = false;
                        break;
                }
            }
        }

        if (allnotrequired)
        {
            foreach (CalcElement E in Elements)
            {
                if (E.Act == CalcElement.Action.variable)
                    E.Required = true;
            }
        }
    }

    //for secondary rendering pass
    public int GetExpressionChannels()
    {
        // With an aggregator there is one channel, otherwise one per group: a & b | c gives 3. An
        // operation with empty Content throws at [0].
        int i = 1;
        if (Aggregator != AggregatorType.None)
            return 1;

        foreach (CalcElement E in Elements)
        {
            if (E.Act == CalcElement.Action.operation)
            {
                char g = E.Content[0];
                if (g == '&') i++;
                if (g == '|') i++;
            }
        }

        return i;
    }

    /// <summary>
    /// Current holds the first variable name and becomes '?' once a second variable is seen, and it
    /// is never reset. For a &amp; b the mode of a is checked at the '&amp;' and the final check
    /// uses '?', so only the first variable decides unless a mode is named or titled '?'.
    /// </summary>
    public bool IsSpecial(DisplayModeBase DMB)
    {
        string Current = string.Empty;

        foreach (CalcElement CE in Elements)
        {
            if (CE.Act == CalcElement.Action.variable)
            {
                if (Current == string.Empty)
                    Current = CE.Content;
                else
                    Current = "?";
            }
            else
            {
                if (Current != string.Empty)
                {
                    foreach (DisplayModeInfo DMI in DMB.DisplayModes)
                    {
                        if (DMI.Name == Current || DMI.Title == Current)
                        {
                            if (DMI.Special != DisplayModeInfo.SpecialMode.none)
                                return true;
                        }
                    }
                }
            }
        }

        if (Current != string.Empty)
        {
            foreach (DisplayModeInfo DMI in DMB.DisplayModes)
            {
                if ((DMI.Name == Current || DMI.Title == Current) && DMI.Special != DisplayModeInfo.SpecialMode.none)
                    return true;
            }
        }

        return false;
    }

    public ColourLookupTable[] GetColourLookupTables(DisplayModeBase DMB)
    {
        List<ColourLookupTable> Results = new List<ColourLookupTable>();

        // Holds the lone variable of the current group, or '?' once the group has two, so a + b
        // yields no table unless a mode is named or titled '?'.
        string StoredElements = string.Empty;

        foreach (CalcElement E in Elements)
        {
            if (E.Act == CalcElement.Action.variable)
            {
                if (StoredElements == string.Empty)
                    StoredElements = E.Content;
                else
                    StoredElements = "?";
            }
            if (E.Act == CalcElement.Action.operation)
            {
                char g = E.Content[0];
                // Each separator closes a group and adds its mode's table, or null when no mode
                // matches, so entries line up with GetExpressionChannels when the aggregator is
                // None.
                if (g == '&' || g == '|')
                {
                    bool Success = false;
                    foreach (DisplayModeInfo DMI in DMB.DisplayModes)
                    {
                        if (DMI.Name == StoredElements || DMI.Title == StoredElements)
                        {
                            Results.Add(DMI.ColourLookup);
                            Success = true;
                            break;
                        }
                    }

                    if (!Success)
                        Results.Add(null);

                    StoredElements = string.Empty;
                }
            }
        }

        // The last group has no trailing separator and is resolved here, so the array always has
        // one more entry than there are separators.
        bool Succeed = false;
        foreach (DisplayModeInfo DMI in DMB.DisplayModes)
        {
            if (DMI.Name == StoredElements || DMI.Title == StoredElements)
            {
                Results.Add(DMI.ColourLookup);
                Succeed = true;
                break;
            }
        }

        if (!Succeed)
            Results.Add(null);

        return Results.ToArray();
    }

    //for faster comparison on the GPU with simple levels of compounded properties can create an array of these thermal variables
    public SamplerExpression BuildExpression(ref List<SharedVariable> Props)
    {
        // Fragments keep the element order and index; an unmatched variable gets a null Var, which
        // the expression treats as absent.
        SamplerExpression SDE = new SamplerExpression();
        SDE.Fragments = new SamplerExpression.Fragment[Elements.Count];
        int i = -1;
        foreach (CalcElement E in Elements)
        {
            SamplerExpression.Fragment SDEF = new SamplerExpression.Fragment();
            i++;
            if (E.Act == CalcElement.Action.variable)
            {
                SDEF.Class = SamplerExpression.Fragment.FragType.variable;
                foreach (SharedVariable SP in Props)
                {
                    if (SP.Name == E.Content)
                    {
                        SDEF.Var = SP;
                        break;
                    }
                }
                SDE.Fragments[i] = SDEF;
            }
            else if (E.Act == CalcElement.Action.operation)
            {
                // A character other than these six leaves Class at its default, variable, with no
                // Var; 'x', which GetSingleValue accepts as multiply, lands there.
                char G = E.Content[0];
                if (G == '+')
                    SDEF.Class = SamplerExpression.Fragment.FragType.plus;
                if (G == '-')
                    SDEF.Class = SamplerExpression.Fragment.FragType.minus;
                if (G == '/')
                    SDEF.Class = SamplerExpression.Fragment.FragType.div;
                if (G == '*')
                    SDEF.Class = SamplerExpression.Fragment.FragType.times;
                if (G == '&')
                    SDEF.Class = SamplerExpression.Fragment.FragType.and;
                if (G == '|')
                    SDEF.Class = SamplerExpression.Fragment.FragType.or;
                SDE.Fragments[i] = SDEF;
            }
        }
        return SDE;
    }

    //for normal individual expression
    public bool AllPropertiesPresent(ref DisplayComplexData DCD)
    {
        // Every variable element must match a name in PropertiesAvailable; operations are compared
        // too but never checked, and no elements means nothing is needed.
        if (Elements == null || Elements.Count == 0)
            return true;

        bool[] AllFound = new bool[Elements.Count];

        //check we have channels for everything
        foreach (string S in DCD.PropertiesAvailable)
        {
            for (int i = 0; i < Elements.Count; i++)
            {
                if (Elements[i].Content == S)
                    AllFound[i] = true;
            }
        }

        for (int i = 0; i < Elements.Count; i++)
        {
            if (Elements[i].Act == CalcElement.Action.variable && !AllFound[i])
                return false;
        }

        return true;
    }
    //for individual localization
    public bool AllPropertiesPresent(ref SharedVariable[] Lst)
    {
        // Only visible variables count. Returns true when at least one variable is found and no
        // Required one is missing: after Prepare, a & b passes with only a present, while a + b
        // needs both.
        if (Elements == null || Elements.Count == 0)
            return true;

        bool[] AllFound = new bool[Elements.Count];

        //check we have channels for everything
        foreach (SharedVariable SP in Lst)
        {
            if (!SP.Visible)
                continue;

            for (int i = 0; i < Elements.Count; i++)
            {
                if (Elements[i].Content == SP.Name)
                    AllFound[i] = true;
            }
        }

        bool VarsPresent = false;

        for (int i = 0; i < Elements.Count; i++)
        {
            if (Elements[i].Act == CalcElement.Action.variable)
            {
                if (AllFound[i])
                    VarsPresent = true;
                else
                {
                    if (Elements[i].Required)
                        return false;
                }
            }
        }

        return VarsPresent;
    }


    /// <summary>
    /// Scratch state for GetSingleValue, kept on the instance between calls.
    /// </summary>
    float Working;
    float Total;
    int Units;
    public float GetSingleValue(SharedVariable[] Props)
    {
        // A single input is returned as is, skipping both the expression and the aggregator.
        if (Props.Length == 1)
            return Props[0].AsFloat;

        // Folds strictly left to right with no precedence: a + b * c with 1, 2, 3 gives (1+2)*3 =
        // 9. A name not found in Props counts as 0, and '&' or '|' have no case, so values after
        // one are dropped until the next arithmetic operator.
        if (Elements.Count > 0 && Aggregator == AggregatorType.None)
        {
            Total = 0;
            Units = 0;
            CalcElement current = null;
            foreach (CalcElement E in Elements)
            {
                if (E.Act == CalcElement.Action.operation)
                {
                    current = E;
                    continue;
                }
                Working = 0;
                foreach (SharedVariable SP in Props)
                {
                    if (SP.Name == E.Content)
                    {
                        Working = SP.AsFloat;
                        break;
                    }
                }
                if (current == null)
                    Total = Working;
                else
                {
                    switch (current.Content[0])
                    {
                        case '-': Total -= Working; break;
                        case '+': Total += Working; break;
                        case '/': Total /= Working; break;
                        case '*':
                        case 'x': Total *= Working; break;
                    }
                }
            }
            return Total;
        }
        else
        {
            if (Aggregator == AggregatorType.Max)
            {
                Total = float.MinValue;
                // The loop variable is SharedProperty, so every input must be one or the cast
                // throws InvalidCastException; an empty array returns float.MinValue.
                foreach (SharedProperty SP in Props)
                {
                    Working = SP.AsFloat;

                    if (Working > Total)
                        Total = Working;
                }
                return Total;
            }

            if (Aggregator == AggregatorType.Min)
            {
                Total = float.MaxValue;
                foreach (SharedProperty SP in Props)
                {
                    Working = SP.AsFloat;

                    if (Working < Total)
                        Total = Working;
                }
                return Total;
            }
            if (Aggregator == AggregatorType.Avg)
            {
                Total = 0;
                Units = 0;
                foreach (SharedProperty SP in Props)
                {
                    Total += SP.AsFloat;
                    Units++;
                }
                // An empty array gives 0/0, which is NaN for floats.
                return Total / Units;
            }
            if (Aggregator == AggregatorType.Total)
            {
                Total = 0;
                Units = 0;
                foreach (SharedProperty SP in Props)
                {
                    Total += SP.AsFloat;
                    Units++;
                }
                return Total;
            }
        }

        // Reached when there are no elements and the aggregator is None.
        return 0;
    }
}
