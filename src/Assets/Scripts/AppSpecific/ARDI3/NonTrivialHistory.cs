using System.Collections.Generic;

// Register of the objects whose history is drawn as a whole (INonTrivialHistory)
// for the history playback.
public static class NonTrivialHistory
{
    public static List<INonTrivialHistory> Items = new List<INonTrivialHistory>();

    public static void Enable(INonTrivialHistory Item)
    {
        if (!Items.Contains(Item))
        {
            Items.Add(Item);
        }
    }
}
