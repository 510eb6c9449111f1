/*
 * Reads tab-separated history from a text file, one record per line after a header. The header's
 * first column is skipped and each remaining column names a field. Each later line is parsed on
 * demand by Next into a timestamp from column 0 and float values from the other columns. Open must
 * run before Next, and the reader stays open until Close.
 */
using UnityEngine;
using System;

using System.IO;

namespace Historian
{
    public class TDHistoryProvider : HistoryProvider
    {
        TextReader Rdr;

        public TDHistoryProvider() { }

        public override bool Open(string Address)
        {
            base.Open(Address);
            Rdr = File.OpenText(Address);
            string Line = Rdr.ReadLine();
            string[] Parts = Line.Split('\t');
            // Column 0 holds the timestamp, so a header "Time\tA\tB" gives two fields, A and B.
            Fields = new HistoryField[Parts.Length - 1];
            for (int i = 1; i < Parts.Length; i++)
            {
                Fields[i - 1] = new HistoryField();
                Fields[i - 1].Name = Parts[i];
            }
            return true;
        }

        public override void Close()
        {
            Rdr.Close();
        }

        public override HistoryRecord Next()
        {
            // Returns the record that the base Seek pushed back before any new line is read.
            if (BufferedRecord != null)
            {
                HistoryRecord R = BufferedRecord;
                BufferedRecord = null;
                return R;
            }
            string Line = Rdr.ReadLine();
            if (Line == null)
            {
                return null;
            }
            string[] Parts = Line.Split('\t');
            HistoryRecord HR = new HistoryRecord();
            // Sized by the header's field count, so columns missing from a short row leave null
            // entries.
            HR.Values = new HistoryValue[Fields.Length];
            for (int i = 1; i < Parts.Length; i++)
            {
                HR.Values[i - 1] = new HistoryValue();
                HR.Values[i - 1].Quality = HistoryValue.QualityValue.good;
                try
                {
                    // If parsing fails, Value stays 0 while Quality still reads good.
                    HR.Values[i - 1].Value = float.Parse(Parts[i]);
                }
                catch
                {
                }
            }

            // An unparsable stamp leaves Stamp at DateTime.MinValue.
            DateTime.TryParse(Parts[0],out HR.Stamp);

            return HR;
        }

    }
}
