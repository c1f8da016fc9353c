/*
 * Stand-in for the launcher that the updater replaces and restarts: it appends its process id as a
 * line to launcher.log in its working folder, then waits until it is killed.
 */
using System;
using System.IO;
using System.Threading;

File.AppendAllText("launcher.log", Environment.ProcessId + "\n");
Thread.Sleep(Timeout.Infinite);
