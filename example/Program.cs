/*
 * Samples the link five times, one interval apart, printing the simple and cumulative idle values.
 */
using System;
using System.Threading;
using io_systemCore;

int interval = args.Length > 0 ? int.Parse(args[0]) : 500;
ioCoreLink link = new ioCoreLink(interval);
for (int i = 0; i < 5; i++) {
    Thread.Sleep(interval);
    Console.WriteLine(link.getCpuIdleSimple() + " " + link.getCpuIdle(0));
}
