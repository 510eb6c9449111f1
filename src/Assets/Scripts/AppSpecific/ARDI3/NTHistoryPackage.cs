using System.Collections.Generic;

// The history handed to an INonTrivialHistory: one channel per property it asked for,
// in the order of GetNonTrivialProperties().
public class NTHistoryPackage
{
    public class Channel
    {
        public SharedProperty Property;
        public ARDIHistoryPlayback.HistoryPoint Samples;    // Samples.Values in time order
    }

    public List<Channel> Channels = new List<Channel>();
}
