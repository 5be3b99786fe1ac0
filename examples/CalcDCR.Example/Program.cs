/*
 * Reads a sweep CSV into the parallel arrays of a DataDcrInput, runs CDCR.Calc once and prints its
 * status codes and output fields. It returns exit code 2 when no file is given, 0 when Calc
 * returns true and 1 otherwise.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using CalcDCR;

namespace CalcDCR.Example
{
    /// <summary>
    /// 周波数スイープCSV(Freq,Rs,X[,Stat])を読み込み、CDCR.Calc の結果を表示する
    /// 使い方: CalcDCR.Example.exe sweep.csv [--dump]
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: CalcDCR.Example.exe <sweep.csv> [--dump]");
                return 2;
            }

            // Lines with fewer than three columns or a non-numeric first column, such as a header
            // or a blank line, are dropped; the remaining columns 1 and 2 must still parse, or
            // double.Parse throws.
            var rows = File.ReadAllLines(args[0])
                .Select(line => line.Split(','))
                .Where(cols => cols.Length >= 3 && double.TryParse(cols[0], NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                .ToArray();
            // The four arrays have the same length, and index i in each comes from row i; for
            // example, "1000,0.5,-2.1" gives Freq 1000, Rs 0.5, X -2.1 and Stat 0, because a
            // missing fourth column defaults to 0.
            var input = new DataDcrInput
            {
                FreqsList = rows.Select(cols => double.Parse(cols[0], CultureInfo.InvariantCulture)).ToArray(),
                RsList = rows.Select(cols => double.Parse(cols[1], CultureInfo.InvariantCulture)).ToArray(),
                XList = rows.Select(cols => double.Parse(cols[2], CultureInfo.InvariantCulture)).ToArray(),
                StatList = rows.Select(cols => cols.Length > 3 ? int.Parse(cols[3]) : 0).ToArray(),
                DataExtraMethodNo = 1,
            };

            var dcr = new CDCR();
            // The flag is matched anywhere in args, not only after the file name.
            dcr.EnableDump(args.Contains("--dump"));
            var output = new DataDcrOutput();
            bool ok = dcr.Calc(input, output, out int extraStatus, out int calcStatus, true);

            Console.WriteLine($"points       : {rows.Length}");
            Console.WriteLine($"result       : {ok}");
            Console.WriteLine($"extra status : {extraStatus}");
            Console.WriteLine($"calc status  : {calcStatus}");
            Console.WriteLine($"DCR          : {output.DCR}");
            Console.WriteLine($"F1 / F2      : {output.F1} / {output.F2} (index {output.F1Index} / {output.F2Index})");
            Console.WriteLine($"Beta / J     : {output.Beta} / {output.J}");
            Console.WriteLine($"DLL version  : {output.DllVersion}");
            return ok ? 0 : 1;
        }
    }
}
