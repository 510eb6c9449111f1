// An object whose history is not replayed value by value but drawn as a whole
// (eg. the path an object took over the period), from the samples of its properties.
public interface INonTrivialHistory
{
    // The properties whose history the object needs.
    SharedProperty[] GetNonTrivialProperties();

    // Draw the history of the period; Comparison is set for the comparison period.
    void NonTrivialRender(NTHistoryPackage Package, bool Comparison);

    // Remove what was drawn (back to live).
    void NonTrivialCancel();

    // Show the difference between the two compared moments (two samples per channel).
    void NonTrivialComparison(NTHistoryPackage Package);
}
