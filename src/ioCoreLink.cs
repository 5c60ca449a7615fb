/*
 * Samples the accumulated processor time of running processes to gauge CPU load. The constructors
 * read the processor count and may set the sampling interval. getCpuIdle returns a running total
 * that never falls below its last value. getCpuIdleSimple returns the per-CPU change since its
 * previous call, bounded to one interval. Each method keeps its own baseline, so neither affects
 * the other.
 */
using System;
using System.Diagnostics;

#pragma warning disable 0168
#pragma warning disable 0219


namespace io_systemCore {
    public class ioCoreLink {
        public ioCoreLink() {
            getCpuCount();
        }

        public ioCoreLink(int timeInterval) {
            setTimeInterval(timeInterval);
            getCpuCount();
        }

        /// <summary>
        /// Highest total getCpuIdle has returned; a later, smaller total is replaced by this value.
        /// </summary>
        private double lastTime = 0;

        private double addTime = 0;

        private double lastTimeS = 0;
        private double addTimeS = 0;
        public int cpuCount = 1;
        /// <summary>
        /// Per-CPU total from the previous getCpuIdleSimple call, used as the baseline for its
        /// delta.
        /// </summary>
        private double oldTimeS = 0;
        /// <summary>
        /// The default of 2 matches a 500 ms interval until setTimeInterval is called.
        /// </summary>
        private double timeMulti = 2;

        public void setTimeInterval(int timeInterval) {
            // The division is floating point, so 250 ms gives 4.0.
            timeMulti = 1000.0 / timeInterval;
        }

        private void getCpuCount() {
            string cpuCountText = Environment.GetEnvironmentVariable("NUMBER_OF_PROCESSORS");
            // A missing variable gives null, which Convert.ToInt32 turns into 0, and the check
            // below raises that to 1.
            cpuCount = Convert.ToInt32(cpuCountText);
            if (cpuCount < 1)
                cpuCount = 1;
            // Counts above 8 also fall back to 1.
            if (cpuCount > 8)
                cpuCount = 1;

            Console.WriteLine("CPU's: " + cpuCount);
        }

        // FULL
        public double getCpuIdle(double timeAdd) {
            double idleTime = 0;
            Process[] process = Process.GetProcesses();
            for (int i = 0; i < process.Length; i++) {
                // Ids 3 and below are left out of the sum.
                if (process[i].Id > 3) {
                    try {
                        idleTime += process[i].TotalProcessorTime.TotalMilliseconds;
                    } catch {
                        // A process whose time can't be read is logged and skipped, but it is
                        // still disposed below.
                        Console.WriteLine("ERROR IDLE " + i + " -> ");
                    }
                }
                process[i].Dispose();
            }
            idleTime = idleTime + timeAdd;

            if (idleTime < lastTime) {
                idleTime = lastTime;
                Console.WriteLine("IDLE smaller");
            } else {
                lastTime = idleTime;
            }
            return idleTime;
        }

        // simple
        public double getCpuIdleSimple() {
            double idleTime = 0;
            double totalTime = 0;
            Process[] process = Process.GetProcesses();
            for (int i = 0; i < process.Length; i++) {
                if (process[i].Id > 3) {
                    try {
                        totalTime += process[i].TotalProcessorTime.TotalMilliseconds;
                    } catch {
                        Console.WriteLine("ERROR IDLE " + i + " -> ");
                    }
                }
                process[i].Dispose();
            }
            // For example, a 4000 ms total on 4 CPUs gives 1000.
            totalTime = totalTime / cpuCount;

            idleTime = totalTime - oldTimeS;

            // A negative delta, as when processes exit, gives zero and resets the baseline to
            // the new total, so the next call measures from there.
            if (idleTime < 0) {
                idleTime = 0;
            }

            // Caps the delta at 1000/timeMulti ms, one interval; with a 500 ms interval
            // timeMulti is 2, so the cap is 500.
            if (idleTime > (1000 / timeMulti))
                idleTime = 1000 / timeMulti;

            oldTimeS = totalTime;
            return idleTime;
        }
    }
}
