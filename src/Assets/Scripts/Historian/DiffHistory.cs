/*
 * Plays two recorded histories side by side on one clock and builds a record whose values are the
 * per-field difference, compared minus base. Begin must run first so each InterHistory gets its
 * granularity and seeks to its start. After that, each Update pushes CurrentTime into both
 * histories, optionally shifting the compared one by Slippage, and advances them. It rebuilds
 * Record only while both histories are running, and exposes that window through State.
 */
using UnityEngine;
using System;

namespace Historian
{
    public class DiffHistory
    {
        public float Slippage = 0;

        public int GranularityBase=1;
        public int GranularityCompared=1;

        InterHistory Base;
        InterHistory Compared;

        public DiffHistory(HistoryProvider A, HistoryProvider B)
        {
            Base = new InterHistory(A);
            Compared = new InterHistory(B);
        }

        public void Begin()
        {
            Base.Granularity = GranularityBase;
            Base.Begin();
            Compared.Granularity = GranularityCompared;
            Compared.Begin();
        }

        public DateTime CurrentTime;


        public HistoryRecord Record;
        public InterHistory.RecordingState State = InterHistory.RecordingState.running;

        public void Update()
        {
            Base.CurrentTime = CurrentTime;
            Compared.CurrentTime = CurrentTime;
            if (Slippage!=0)
            {
                Compared.CurrentTime = CurrentTime;
                // Slippage is in seconds: a value of 1.5 reads the compared history 1500 ms ahead
                // of the base one.
                Compared.CurrentTime = Compared.CurrentTime.AddMilliseconds(Slippage * 1000);
            }

            Base.Update();
            Compared.Update();

            State = InterHistory.RecordingState.running;

            if ((Base.State == InterHistory.RecordingState.running)&&(Compared.State == InterHistory.RecordingState.running))
            {
                if (Record == null)
                {
                    Record = new HistoryRecord();
                    Record.Stamp = CurrentTime;
                    // The difference record is sized from the base record on first use and then
                    // reused, so both histories must supply the same field count in the same
                    // order.
                    Record.Values = new HistoryValue[Base.Record.Values.Length];
                    for (int i = 0; i < Base.Record.Values.Length; i++)
                    {
                        Record.Values[i] = new HistoryValue();
                    }
                }

                Record.Stamp = CurrentTime;
                for (int i=0;i< Base.Record.Values.Length;i++)
                {
                    Record.Values[i].Value = Compared.Record.Values[i].Value - Base.Record.Values[i].Value; 
                }

                return;
            }

            // Outside the shared running window the record is dropped. State reports after if
            // either history has run out, otherwise before.
            Record = null;
            State = InterHistory.RecordingState.before;
            if( (Base.State == InterHistory.RecordingState.after )  ||  (Compared.State ==InterHistory.RecordingState.after  )  )
            {
                State = InterHistory.RecordingState.after;
                return;
            }
        }
    }
}
