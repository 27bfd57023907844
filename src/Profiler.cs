/*
 * Times nested named sections within one frame. start pushes an entry with its start tick. end
 * pops it, records its own time excluding nested sections, and adds its full duration to the
 * parent's subEntriesDuration. Results add up per name, so repeated sections are summed until
 * nextFrame clears them and checks that start and end calls balance. nextFrame must run before the
 * first start, since it creates the stopwatch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Snakes
{
    static class Profiler
    {
        struct Entry
        {
            public double started;
            public double subEntriesDuration;
            public string name;
        }

        static double frameStartedTime;


        /// <summary>
        /// The stack holds at most 30 open sections.
        /// </summary>
        static Entry[] stack = new Entry[30];
        static int stackSize;
        static Dictionary<string, double> results = new Dictionary<string, double>();
        static Dictionary<string, double> memoryResults = new Dictionary<string, double>();

        static Stopwatch stopwatch;

        static bool enabled = true;
        public static bool Enabled { get { return enabled; } }

        public static void start(string name)
        {
            if (!enabled) return;

            Entry entry = new Entry();
            entry.started = stopwatch.ElapsedTicks;
            entry.name = name;
            stack[stackSize] = entry;
            stackSize++;
        }

        public static void end()
        {
            if (!enabled) return;

            Entry entry = stack[stackSize-1];
            stackSize--;
            
            // Self time is elapsed time minus nested time. For example, an outer section over
            // ticks 0–100 with an inner one over 20–50 gives the inner 30 and the outer 100 - 0 -
            // 30 = 70.
            double subValue = stopwatch.ElapsedTicks - entry.started - entry.subEntriesDuration;

            if (stackSize > 0)
            {
                Entry entryUp = stack[stackSize - 1];
                // Adds the inner entry's self time plus its own nested time, i.e. its whole
                // duration.
                entryUp.subEntriesDuration += subValue + entry.subEntriesDuration;
                stack[stackSize - 1] = entryUp;
            }

            if (results.ContainsKey(entry.name))
                results[entry.name] += subValue;
            else
                results.Add(entry.name, subValue);

        }


        public static void nextFrame()
        {
            if (stopwatch == null)
            {
                stopwatch = Stopwatch.StartNew();             
                stopwatch.Start();
            }

            // An unbalanced start/end raises Trace.Fail, then the stack is reset anyway.
            if (stackSize != 0)
                Trace.Fail("Profiler start/end mismatch");
            stackSize = 0;

            results.Clear();

            frameStartedTime = stopwatch.ElapsedTicks;
        }

        static double lastFrameTotalTime;
        public static double LastFrameTotalTime { get { return lastFrameTotalTime; } }

        public static double getTotalTime()
        {
            double totalFrameTimeMs = 0;

            foreach (double value in results.Values)
            {
                // Converts ticks to milliseconds using Stopwatch.Frequency.
                totalFrameTimeMs += value * 1000 / Stopwatch.Frequency;
            }

            return totalFrameTimeMs;
        }

        static List<KeyValuePair<double, string>> resultsList = new List<KeyValuePair<double, string>>();

        public static string getResults()
        {
            string output = "";

            double totalFrameTimeMs = 0;

            resultsList.Clear();
            foreach (string key in results.Keys)
            {
                resultsList.Add(new KeyValuePair<double, string>(results[key], key));
            }

            // Sorts largest first, so the costliest sections lead the report.
            resultsList.Sort((pairA, pairB) => pairA.Key > pairB.Key ? -1 : 1);

            foreach (KeyValuePair<double, string> pair in resultsList)
            {
                string name = pair.Value;
                double subValueMs = results[name] * 1000 / Stopwatch.Frequency;

                // Sections under 0.5 ms are hidden and left out of the total, so this total can be
                // lower than getTotalTime.
                if (subValueMs < 0.5)
                    continue;

                string space = "";
                // Left-pads names to 20 characters so the colons line up; longer names get no
                // padding.
                for (int j = 0, s = 20; j < s - name.Length; j++)
                    space += " ";

                output += space + string.Format("{0}: {1:0.##}", name, subValueMs) + "\n";
                totalFrameTimeMs += subValueMs;
            }

            output += "Total time: " + totalFrameTimeMs + "\n";
            // LastFrameTotalTime changes only when getResults is called.
            lastFrameTotalTime = totalFrameTimeMs;
            return output;
        }

        public static double sw()
        {
            // Milliseconds since the stopwatch was created. Both operands are long, so the
            // division truncates to whole milliseconds before the double conversion.
            return (((stopwatch.ElapsedTicks * 1000) / Stopwatch.Frequency));
        }
    }

}
