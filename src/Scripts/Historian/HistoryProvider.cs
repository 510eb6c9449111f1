/*
 * Defines history record types and a base reader for time-stamped history. Subclasses override
 * Open, Next and Close to read a source. The base class keeps the address and one pushed-back
 * record, so Seek works on any subclass.
 */
using System;

namespace Historian
{
    public class HistoryField
    {
        public string Name;
    }

    public class HistoryRecord
    {
        public DateTime Stamp;
        public HistoryValue[] Values;
    }

    public class HistoryValue
    {
        public enum QualityValue { good, bad };
        public float Value;
        /// <summary>
        /// Values start as bad until a provider marks them otherwise.
        /// </summary>
        public QualityValue Quality = QualityValue.bad;
    }

    public class HistoryProvider
    {

        /// <summary>
        /// Holds at most one record, which Next returns before reading new data.
        /// </summary>
        protected HistoryRecord BufferedRecord;
        public HistoryField[] Fields;
        public int Granulatiry = 1;

        private string StoredAddress = string.Empty;

        public string Address
        {
            get { return StoredAddress; }
        }

        public HistoryProvider()
        {
        }

        public virtual HistoryRecord Next()
        {
            if (BufferedRecord != null)
            {
                HistoryRecord R = BufferedRecord;
                BufferedRecord = null;
                return (R);
            }
            return null;
        }

        public virtual bool Open(string Address)
        {
            StoredAddress = Address;
            // The base reports failure; subclasses open the source and report success.
            return false;
        }

        public virtual void Close()
        { 
        }

        public virtual HistoryRecord Seek(DateTime Dt)
        {
            // Reopening from the stored address restarts the scan at the first record.
            Close();
            Open(StoredAddress);
            HistoryRecord R = Next();
            HistoryRecord Last = null;
            // For records stamped 10, 20 and 30 with Dt 25, the loop stops at 30, returns 20 and
            // buffers 30.
            while ((R!=null)&&(R.Stamp<Dt))
            {
                Last = R;
                R = Next();
            }
            // When the first record is already at or after Dt, that record itself is returned.
            if ((Last == null)&&(R!=null))
            {
                return R;
            }
            // Buffers the first record at or after Dt so the next Next call yields it.
            BufferedRecord = R;
            return Last;
        }
    }
}
