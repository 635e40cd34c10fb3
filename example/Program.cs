/*
 * Acts as the host for one journal capture file named on the command line. It prints the
 * translator's end-of-transaction detection, then feeds it the whole file as one character array.
 * If no whole record has arrived, it stops with code 0. Otherwise it prints the dequeued
 * transactions and clock records as indented JSON, followed by the counts of purged lines and
 * leftover characters.
 */
using System;
using System.IO;
using System.Text.Json;

namespace PosTranslatorCommon.Example
{
    /// <summary>
    /// Plays the host's part: feeds a journal capture to the translator and prints what it gives.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Exits with code 1 unless exactly one argument names an existing file.
            if (args.Length != 1 || !File.Exists(args[0]))
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- <journal capture file>");
                return 1;
            }

            PosTranslator translator = new Gilbarco { Protocol = "Gilbarco", Source = Path.GetFileName(args[0]) };
            Console.WriteLine(translator.GetEndOfTransactionDetection());

            translator.EnqueueChars(File.ReadAllText(args[0]).ToCharArray());
            if (!translator.IsWorthWhileAttemptingTranslation())
            {
                Console.WriteLine("No whole journal record to translate yet.");
                return 0;
            }

            // IncludeFields is needed because the data model keeps its values in public fields,
            // which System.Text.Json skips by default.
            JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };
            Console.WriteLine(JsonSerializer.Serialize(translator.DequeueTransactions(), options));
            Console.WriteLine(JsonSerializer.Serialize(translator.DequeueClockInClockOut(), options));
            Console.WriteLine("Purged lines: " + translator.GetPurgedLines().Count);
            Console.WriteLine("Characters kept for the next read: " + translator.GetRemainderBuffer().Count);
            return 0;
        }
    }
}
