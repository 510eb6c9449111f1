/*
 * Turns a HistoryProvider's timestamped records into values at an arbitrary CurrentTime. It keeps
 * the last record earlier than that time (Previous) and the first one not earlier (Next). It
 * builds Record by linear interpolation between them, or holds Previous when their gap exceeds
 * Granularity seconds. Callers set CurrentTime and call Begin once to seek, then set CurrentTime
 * and call Update repeatedly. State tells whether the time falls before the first record, inside
 * the data, or past the last.
 */
using System;

namespace Historian
{
    public class InterHistory
    {
        public enum RecordingState { running, before, after };

        private HistoryProvider History;
        private HistoryRecord Previous;
        private HistoryRecord Next;

        public HistoryRecord Record;
        public DateTime CurrentTime;
        public RecordingState State = RecordingState.before;

        public int Granularity = 1;
        public DateTime LastStamp;

        private float InterpolateLength;
        private bool Interpolate = true;

        public InterHistory(HistoryProvider Pro)
        {
            History = Pro;
        }

        /// <summary>
        /// Seeks, then walks forward until Next is no earlier than CurrentTime. It returns false
        /// only when no such record exists; a start before the first record returns true in the
        /// before state.
        /// </summary>
        public bool Begin()
        {
            State = RecordingState.running;
            Next = History.Seek(CurrentTime);
            while ((Next!=null)&&(Next.Stamp< CurrentTime))
            {
                Previous = Next;
                Next = History.Next();
            }
            if (Next == null)
            {
                UnityEngine.Debug.Log("No 'Next' Found");
                State = RecordingState.after;
                return false;
            }
            LastStamp = Next.Stamp;
            if (Previous == null)
            {
                State = RecordingState.before;
                return true;
            }
            Interpolate = true;
            InterpolateLength = (float)(Next.Stamp - Previous.Stamp).TotalSeconds;
            // Granularity is in seconds: with Granularity 1, records 2 s apart are held rather
            // than blended.
            if ((Next.Stamp - Previous.Stamp).TotalSeconds>Granularity)
            {
                Interpolate = false;
            }
            return true;
        }

        private static float Lerp(float a, float b, float perc)
        {
            return a + (perc * (b - a));
        }

        public void Update()
        {
            // Running off the end is reported here only when the time has not moved back before
            // Previous; a rewind is handled by the re-seek below instead.
            if ((Previous!=null)&&(CurrentTime < Previous.Stamp))
            {
            }
            else
            {
                if (Next == null)
                {
                    State = RecordingState.after;
                    return;
                }
            }

            if ((Previous!=null)&&(CurrentTime < Previous.Stamp))
            {
                UnityEngine.Debug.Log("Skip Backwards Required!");
                Previous = null;
                Next = History.Seek(CurrentTime);
                while ((Next != null) && (Next.Stamp < CurrentTime))
                {
                    Previous = Next;
                    Next = History.Next();
                }
                if (Next == null)
                {
                    State = RecordingState.after;
                    return;
                }
                State = RecordingState.running;
                LastStamp = Next.Stamp;
                Interpolate = true;
                if (Previous == null)
                {
                    State = RecordingState.before;
                }
                else
                {
                    InterpolateLength = (float)(Next.Stamp - Previous.Stamp).TotalSeconds;
                    if (InterpolateLength > Granularity)
                    {
                        Interpolate = false;
                    }
                }
            }
             
            // Advance past every record the clock has overtaken; a large time jump can step
            // through many records in one call. Each step recomputes whether the new pair may be
            // blended, with LastStamp being the old Next and so the new Previous.
            while ( CurrentTime > (Next.Stamp))
            {
                State = RecordingState.running;
                Previous = Next;
                Next = History.Next();

                if (Next == null)
                {
                    State = RecordingState.after;
                    return;
                }

                TimeSpan Disrupt = Next.Stamp - LastStamp;
                if (Disrupt.TotalSeconds > Granularity)
                {
                    Interpolate = false;
                }
                else
                {
                    Interpolate = true;
                    InterpolateLength= (float)(Next.Stamp - Previous.Stamp).TotalSeconds;
                }
                LastStamp = Next.Stamp;
            }

            if (!Interpolate)
            {
                // Held values: Record becomes the Previous record itself, and its stamp is
                // overwritten with the current time.
                Record = Previous;
                Record.Stamp = CurrentTime;
                return;
            }

            if (Record==null)
            {
                Record = new HistoryRecord();
                Record.Stamp = CurrentTime;
                Record.Values = new HistoryValue[History.Fields.Length];
                for (int i = 0; i < History.Fields.Length; i++)
                {
                    Record.Values[i] = new HistoryValue();
                }
            }

            // In the before state there is no earlier record, so Next's values are used unchanged.
            if (Previous==null)
            {
                UnityEngine.Debug.Log("No Previous Record!");
                Previous = Next;
                InterpolateLength = 0;
            }

            // Fraction of the way from Previous to Next: with records at 10 s and 12 s and
            // CurrentTime 11.5 s, this is 1 - 0.5 / 2 = 0.75. A zero-length interval gives 1,
            // which means Next's values.
            float Perc = (InterpolateLength > 0) ? 1 - (float)(Next.Stamp - CurrentTime).TotalSeconds/ InterpolateLength : 1;
            for (int i=0;i<History.Fields.Length;i++)
            {
                Record.Stamp = CurrentTime;
                Record.Values[i].Value = InterHistory.Lerp(Previous.Values[i].Value, Next.Values[i].Value, Perc);
            }
        }
    }
}
