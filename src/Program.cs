/*
 * Times several ways of reading the same JSON file with StrupleTextReader: stepping through every
 * token, skipping the whole tree, parsing it into objects, and seeking a field named "id" either
 * at the top level or among descendants, with or without parsing its value. Two untimed passes run
 * first, and their time is thrown away by the first Restart. Each measured run opens a new reader
 * on a new StreamReader, so every figure covers a pass from the start of the file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using static System.Linq.Enumerable;

namespace Grimoire
{
    partial class Program
    {
        /// <summary>
        /// The program's only job is to run this benchmark.
        /// </summary>
        static void Main() => ReadSkipParsePerf();

        static void ReadSkipParsePerf()
        {
            Console.WriteLine("Performance of StrupleTextReader");
            // Holds the value parsed after a successful "id" search, which is printed next to the
            // last two timings.
            object id = null;
            var stopwatch = Stopwatch.StartNew();

            // The relative path is resolved against the process's working directory, so the run
            // fails if the file is not three folders above it.
            using(var tr=new StrupleTextReader(new StreamReader(@"../../../Burn Notice.2919.tv.json"), true))
            {
                tr.SkipSubtree();
            }
            using (var tr = new StrupleTextReader(new StreamReader(@"../../../Burn Notice.2919.tv.json"), true))
            {
                tr.SkipToField("id", false);
            }
            // Restart drops the time spent on the two untimed passes above, so only the measured
            // runs are reported.
            stopwatch.Restart();
            using (var tr = new StrupleTextReader(new StreamReader(@"../../../Burn Notice.2919.tv.json"), true))
            {
                while (tr.Read()) ;
            }
            // Read() advances one token at a time until it returns false at the end of input, so
            // this figure covers tokenizing alone, with no objects built.
            Console.WriteLine("Read() {0}",stopwatch.Elapsed);

            stopwatch.Restart();
            using (var tr = new StrupleTextReader(new StreamReader(@"../../../Burn Notice.2919.tv.json"), true))
            {
                tr.SkipSubtree();
            }
            Console.WriteLine("SkipSubtree() {0}", stopwatch.Elapsed);

            stopwatch.Restart();
            using (var tr = new StrupleTextReader(new StreamReader(@"../../../Burn Notice.2919.tv.json"), true))
            {
                tr.ParseSubtree();
            }
            Console.WriteLine("ParseSubtree() {0}", stopwatch.Elapsed);

            stopwatch.Restart();
            using (var tr = new StrupleTextReader(new StreamReader(@"../../../Burn Notice.2919.tv.json"), true))
            {
                // The second argument, labelled searchDescendants in the output, is false here, so
                // only fields of the current object are considered.
                tr.SkipToField("id", false);
            }
            Console.WriteLine("SkipToField(\"id\") {0}", stopwatch.Elapsed);

            stopwatch.Restart();
            using (var tr = new StrupleTextReader(new StreamReader(@"../../../Burn Notice.2919.tv.json"), true))
            {
                tr.SkipToField("id", true);
            }
            Console.WriteLine("SkipToField(\"id\",searchDescendants: true) {0}", stopwatch.Elapsed);

            stopwatch.Restart();
            using (var tr = new StrupleTextReader(new StreamReader(@"../../../Burn Notice.2919.tv.json"), true))
            {
                // Reset before each search so that a miss prints an empty value rather than the
                // result of the previous run.
                id = null;
                // ParseSubtree runs only when the field was found, and it reads the value at the
                // position where SkipToField stopped.
                if(tr.SkipToField("id", false))
                {
                    id = tr.ParseSubtree();
                }
            }
            Console.WriteLine("SkipToField(\"id\")/parse {0} \t{1}", stopwatch.Elapsed, id);

            stopwatch.Restart();
            using (var tr = new StrupleTextReader(new StreamReader(@"../../../Burn Notice.2919.tv.json"), true))
            {
                id = null;
                if (tr.SkipToField("id", true))
                {
                    id = tr.ParseSubtree();
                }
            }
            Console.WriteLine("SkipToField(\"id\",searchDescendants: true)/parse {0} \t{1}", stopwatch.Elapsed, id);

            // The pause only happens under a debugger, so the console output stays visible before
            // the window closes.
            if (Debugger.IsAttached)
            {
                Console.WriteLine();
                Console.WriteLine("Press any key to exit.");
                Console.ReadKey();
            }
        }
    }
}
