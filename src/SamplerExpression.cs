/*
 * Evaluates a flat list of variable, constant and operator fragments strictly left to right, with
 * no operator precedence. Sampler.BuildExpression builds such a list. An operator fragment only
 * sets the pending operation, which the next value fragment applies to a running result. That
 * result starts at 0 with addition, so the first value is added. And/or fragments split the list
 * into groups: GetValues writes one result per group, GetAggregated folds the groups with an
 * aggregator, and GetValue ignores grouping.
 */
using System.Collections.Generic;
using UnityEngine;

public class SamplerExpression
{
    /// <summary>
    /// One token of the expression; Var is read only for variable fragments and Value only for
    /// constant ones.
    /// </summary>
    public class Fragment
    {
        public enum FragType
        {
            variable,
            constant,
            plus,
            minus,
            times,
            div,
            and,
            or
        }
        public FragType Class;
        public SharedVariable Var;
        public float Value;
    }

    /// <summary>
    /// Static, so every instance and every method writes this same field; it only holds the
    /// fragment being evaluated in the current loop pass.
    /// </summary>
    static Fragment CurrentFrag;
    public Fragment[] Fragments;

    /// <summary>
    /// Returns one entry per variable fragment, in fragment order, true when that fragment was
    /// linked to a shared variable.
    /// </summary>
    public bool[] GetMatchedChannelSet()
    {
        List<bool> Results = new List<bool>();

        foreach (Fragment F in Fragments)
        {
            if (F.Class == Fragment.FragType.variable)
            {
                if (F.Var == null)
                    Results.Add(false);
                else
                    Results.Add(true);
            }
        }

        return Results.ToArray();
    }

    /// <summary>
    /// Skips unlinked variable fragments, so when some variables are unresolved this array is
    /// shorter than the one from GetMatchedChannelSet and its indexes no longer line up with it.
    /// </summary>
    public bool[] GetChannelEnumStatus()
    {
        List<bool> Results = new List<bool>();

        foreach (Fragment F in Fragments)
        {
            if (F.Class == Fragment.FragType.variable && F.Var != null)
            {
                if (F.Var.Format.Contains("|"))
                    Results.Add(true);
                else
                    Results.Add(false);
            }
        }

        return Results.ToArray();
    }

    public float GetAggregated(Sampler.AggregatorType Agg)
    {
        // AnswerSet folds the finished groups, ArgumentSet counts groups for the average, and
        // Intermediary holds the group being evaluated.
        float AnswerSet = 0;
        float ArgumentSet = 1;
        // Max and Min start from the opposite float extreme so the first finished group always
        // replaces the seed.
        if (Agg == Sampler.AggregatorType.Max)
            AnswerSet = float.MinValue;
        if (Agg == Sampler.AggregatorType.Min)
            AnswerSet = float.MaxValue;
        float Intermediary = 0;
        Fragment.FragType ICF = Fragment.FragType.plus;
        float FragVal = 0;

        for (int i = 0; i < Fragments.Length; i++)
        {
            CurrentFrag = Fragments[i];
            FragVal = 0;
            // Engage stays false for operators and for unlinked variables, so an unlinked variable
            // is skipped entirely rather than counted as 0: a * (missing) leaves a unchanged.
            bool Engage = false;
            switch (CurrentFrag.Class)
            {
                case Fragment.FragType.variable:
                    if (CurrentFrag.Var != null)
                    {
                        FragVal = CurrentFrag.Var.AsFloat;
                        Engage = true;
                    }
                    else
                        FragVal = 0;
                    break;
                case Fragment.FragType.constant:
                    FragVal = CurrentFrag.Value;
                    Engage = true;
                    break;
                default:
                    ICF = CurrentFrag.Class;
                    // A separator closes the current group, folds it into AnswerSet and restarts
                    // at 0 with addition. With None no branch here matches, so earlier groups are
                    // dropped and only the last group reaches the result.
                    if (ICF == Fragment.FragType.and || ICF == Fragment.FragType.or)
                    {
                        if (Agg == Sampler.AggregatorType.Max && Intermediary > AnswerSet)
                            AnswerSet = Intermediary;
                        if (Agg == Sampler.AggregatorType.Min && Intermediary < AnswerSet)
                            AnswerSet = Intermediary;
                        if (Agg == Sampler.AggregatorType.Avg || Agg == Sampler.AggregatorType.Total)
                            AnswerSet += Intermediary;
                        ICF = Fragment.FragType.plus;
                        ArgumentSet++;
                        Intermediary = 0;
                    }
                    break;
            }
            if (Engage)
            {
                switch (ICF)
                {
                    case Fragment.FragType.plus: Intermediary += FragVal; break;
                    case Fragment.FragType.minus: Intermediary -= FragVal; break;
                    case Fragment.FragType.times: Intermediary *= FragVal; break;
                    case Fragment.FragType.div: Intermediary /= FragVal; break;
                }
            }
        }
        // The last group has no trailing separator, so it is folded here; None and Total both add
        // it.
        if (Agg == Sampler.AggregatorType.Max)
            AnswerSet = Mathf.Max(AnswerSet, Intermediary);
        else if (Agg == Sampler.AggregatorType.Min)
            AnswerSet = Mathf.Min(AnswerSet, Intermediary);
        else
            AnswerSet += Intermediary;
        // Example with Avg: a + b & c with a=2, b=3, c=5 gives groups 5 and 5, AnswerSet 10 and
        // ArgumentSet 2, so the result is 5.
        if (Agg == Sampler.AggregatorType.Avg)
            AnswerSet /= ArgumentSet;
        return AnswerSet;
    }

    /// <summary>
    /// Answers needs one slot per group, one more than the number of and/or fragments, or the write
    /// throws IndexOutOfRangeException; Sampler.GetExpressionChannels yields that count when its
    /// aggregator is None.
    /// </summary>
    public void GetValues(ref float[] Answers)
    {
        Fragment.FragType ICF = Fragment.FragType.plus;
        int AnswerSet = 0;
        float FragVal = 0;
        //prepare
        for (int i = 0; i < Answers.Length; i++)
        {
            Answers[i] = 0;
        }

        for (int i = 0; i < Fragments.Length; i++)
        {
            CurrentFrag = Fragments[i];
            switch (CurrentFrag.Class)
            {
                case Fragment.FragType.variable:
                    if (CurrentFrag.Var != null)
                        FragVal = CurrentFrag.Var.AsFloat;
                    else
                        FragVal = 0;
                    break;
                case Fragment.FragType.constant:
                    FragVal = CurrentFrag.Value;
                    break;
                default:
                    // Arithmetic operators persist in ICF until the next operator, while a
                    // separator moves to the next slot and resets to addition; continue keeps an
                    // operator from being applied as a value.
                    ICF = CurrentFrag.Class;
                    switch (ICF)
                    {
                        case Fragment.FragType.and:
                        case Fragment.FragType.or:
                            AnswerSet++;
                            FragVal = 0;
                            ICF = Fragment.FragType.plus;
                            break;
                    }
                    continue;
            }
            // Example: a - b | c with a=4, b=1, c=7 fills Answers[0]=3 and Answers[1]=7. Division
            // by zero follows float rules and yields infinity or NaN.
            switch (ICF)
            {
                case Fragment.FragType.plus: Answers[AnswerSet] += FragVal; break;
                case Fragment.FragType.minus: Answers[AnswerSet] -= FragVal; break;
                case Fragment.FragType.times: Answers[AnswerSet] *= FragVal; break;
                case Fragment.FragType.div: Answers[AnswerSet] /= FragVal; break;
            }
        }
    }

    /// <summary>
    /// Evaluates every fragment as one group; unlinked variables count as 0 here, so a * (missing)
    /// gives 0.
    /// </summary>
    public float GetValue()
    {
        Fragment.FragType ICF = Fragment.FragType.plus;
        float Intermediary = 0;
        float FragVal = 0;

        for (int i = 0; i < Fragments.Length; i++)
        {
            CurrentFrag = Fragments[i];
            FragVal = 0;
            switch (CurrentFrag.Class)
            {
                case Fragment.FragType.variable:
                    if (CurrentFrag.Var != null)
                        FragVal = CurrentFrag.Var.AsFloat;
                    else
                        FragVal = 0;
                    break;
                case Fragment.FragType.constant:
                    FragVal = CurrentFrag.Value;
                    break;
                default:
                    // And/or are stored in ICF too but have no case below, so values after one are
                    // not applied until a +, -, * or / fragment follows.
                    ICF = CurrentFrag.Class;
                    continue;
            }

            switch (ICF)
            {
                case Fragment.FragType.plus: Intermediary += FragVal; break;
                case Fragment.FragType.minus: Intermediary -= FragVal; break;
                case Fragment.FragType.times: Intermediary *= FragVal; break;
                case Fragment.FragType.div: Intermediary /= FragVal; break;
            }
        }

        return Intermediary;
    }
}
