using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace ZalrevelConnectionLib
{
    /// <summary>The library's log: every line goes to the debug output and to whoever listens.</summary>
    public static class Log
    {
        public static event Action<string> LogOutput;

        public static void WriteLine(string message)
        {
            Debug.WriteLine(message);
            Action<string> handler = LogOutput;
            if (handler != null)
                handler(message);
        }
    }

    public static class ConsoleManager
    {
        /// <summary>Shows the program's console. Here every program is a console program, so it is already there.</summary>
        public static void Show()
        {
        }
    }

    public static class Tools
    {
        public static string ProgramVersion()
        {
            return (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version.ToString();
        }

        /// <summary>The app setting converted to T, or the default when it is missing or does not convert.</summary>
        public static T GetAppSettingOrDefault<T>(string key, T defaultValue)
        {
            string value = ConfigurationManager.AppSettings[key];
            if (value == null)
                return defaultValue;
            try
            {
                return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Periodic actions on worker threads chosen by id: the actions of one id run one after the other
        /// on one thread, and a late action runs once, not once for each period it missed.
        /// </summary>
        public static class ActionThreadManager
        {
            private class PeriodicAction
            {
                public long Id;
                public Action<object> Callback;
                public object State;
                public int Remaining;
                public int Period;
                public DateTime Due;
            }

            private static readonly Dictionary<long, List<PeriodicAction>> workers = new Dictionary<long, List<PeriodicAction>>();
            private static long lastId;

            /// <summary>Runs the callback every period ms, repeat times (-1: until stopped); returns the action's id.</summary>
            public static long Enqueue(long threadId, Action<object> callback, object state, int repeat, int period)
            {
                PeriodicAction action = new PeriodicAction { Id = Interlocked.Increment(ref lastId), Callback = callback, State = state, Remaining = repeat, Period = period, Due = DateTime.Now };
                lock (workers)
                {
                    List<PeriodicAction> actions;
                    if (!workers.TryGetValue(threadId, out actions))
                    {
                        actions = new List<PeriodicAction>();
                        workers[threadId] = actions;
                        Thread worker = new Thread(() => Work(threadId, actions)) { IsBackground = true, Name = "ActionThread " + threadId };
                        worker.Start();
                    }
                    actions.Add(action);
                    Monitor.PulseAll(workers);
                }
                return action.Id;
            }

            public static void StopPeriodicAction(long id)
            {
                lock (workers)
                {
                    foreach (List<PeriodicAction> actions in workers.Values)
                        actions.RemoveAll(a => a.Id == id);
                    Monitor.PulseAll(workers);
                }
            }

            private static void Work(long threadId, List<PeriodicAction> actions)
            {
                while (true)
                {
                    PeriodicAction next = null;
                    lock (workers)
                    {
                        while (next == null)
                        {
                            if (actions.Count == 0)
                            {
                                // every action of this id is done or stopped: the thread ends and a later one starts anew
                                workers.Remove(threadId);
                                return;
                            }
                            foreach (PeriodicAction action in actions)
                            {
                                if (next == null || action.Due < next.Due)
                                    next = action;
                            }
                            TimeSpan wait = next.Due - DateTime.Now;
                            if (wait <= TimeSpan.Zero)
                                break;
                            next = null;
                            Monitor.Wait(workers, wait);
                        }
                        if (next.Remaining > 0 && --next.Remaining == 0)
                            actions.Remove(next);
                    }
                    try
                    {
                        next.Callback(next.State);
                    }
                    catch (Exception e)
                    {
                        Log.WriteLine("Periodic action failed: " + e.Message);
                    }
                    next.Due = DateTime.Now.AddMilliseconds(next.Period);
                }
            }
        }
    }

    public static class DataTools
    {
        public static double RoundToSignificantDigits(double value, int digits)
        {
            if (value == 0 || double.IsNaN(value) || double.IsInfinity(value))
                return value;
            double scale = Math.Pow(10, Math.Floor(Math.Log10(Math.Abs(value))) + 1 - digits);
            return Math.Round(value / scale) * scale;
        }

        /// <summary>A payload whose every byte depends on its position, so that a shifted or damaged copy shows.</summary>
        public static byte[] CreateVerifiableBytes(int count)
        {
            byte[] bytes = new byte[count];
            for (int i = 0; i < count; i++)
                bytes[i] = (byte)(i * 31 + (i >> 8));
            return bytes;
        }

        public static bool Equals(byte[] a, byte[] b)
        {
            if (a == null || b == null || a.Length != b.Length)
                return a == b;
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                    return false;
            }
            return true;
        }
    }
}
