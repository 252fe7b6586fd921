/*
 * Runs the access point's channel timing on a single timer. One lock is taken by both the events
 * and the timer callback, so an event and a timeout never act at the same time. SetChannel and
 * CycleChannels each stop whatever ran before. pendingChannel marks a set waiting for confirmation
 * and cycle marks a cycle in progress; at most one of them is set.
 */
using System;
using System.Threading;
using Wifi.Library;

namespace UpdateService
{
    /// <summary>
    /// The access point's channel operations. SetChannel moves to a channel and falls back to the
    /// fallback channel unless the change is confirmed within the timeout (ms). CycleChannels visits each
    /// channel for at most the timeout (a confirm of the current one moves on at once) and then returns
    /// to the channel it started from. Cancel stops the operation and returns to that channel.
    /// </summary>
    class ChangeChannelState
    {
        public enum ChannelEvent
        {
            SetChannel,
            ConfirmChannelChange,
            CycleChannels,
            Cancel
        }

        private readonly object sync = new object();
        private readonly Timer timer;
        /// <summary>
        /// The channel waiting for confirmation; null when no set is pending.
        /// </summary>
        private uint? pendingChannel;
        /// <summary>
        /// Where a timeout or a cancel goes: the fallback channel of a set, or the channel a cycle
        /// started on.
        /// </summary>
        private uint returnChannel;
        private uint[] cycle;
        private int cycleIndex;
        private double cycleTimeout;

        public ChangeChannelState()
        {
            // This constructor leaves the timer stopped until an event arms it.
            timer = new Timer(OnTimeout);
        }

        public uint? CurrentChannel
        {
            get { return AccessPoint.Channel; }
        }

        public void channelEvent(ChannelEvent channelEvent, object[] args)
        {
            lock (sync)
            {
                switch (channelEvent)
                {
                    case ChannelEvent.SetChannel:
                        Stop();
                        pendingChannel = (uint)args[0];
                        returnChannel = (uint)args[1];
                        AccessPoint.SetChannel(pendingChannel.Value);
                        // This is a one-shot timer: if no confirm arrives within args[2] ms,
                        // OnTimeout switches to the fallback channel.
                        timer.Change(TimeSpan.FromMilliseconds((double)args[2]), Timeout.InfiniteTimeSpan);
                        break;
                    case ChannelEvent.ConfirmChannelChange:
                        // During a cycle, only a confirm of the channel being visited counts, and
                        // it moves on early. A confirm of any other channel is ignored, because
                        // Stop left pendingChannel null.
                        if (cycle != null && (uint)args[0] == cycle[cycleIndex])
                        {
                            NextCycleChannel();
                        }
                        else if (pendingChannel == (uint)args[0])
                        {
                            // Confirming a pending set stops the timer, so the new channel stays.
                            Stop();
                        }
                        break;
                    case ChannelEvent.CycleChannels:
                        Stop();
                        cycle = (uint[])args[0];
                        cycleTimeout = (double)args[1];
                        // An unknown current channel is stored as 0.
                        returnChannel = CurrentChannel ?? 0;
                        // Starting at -1 makes the first NextCycleChannel visit index 0. For
                        // example, with channels 1, 6 and 11 started from channel 3, the access
                        // point visits 1, 6 and 11 in turn and then returns to 3.
                        cycleIndex = -1;
                        NextCycleChannel();
                        break;
                    case ChannelEvent.Cancel:
                        // A cancel with nothing running leaves the channel alone.
                        if (pendingChannel != null || cycle != null)
                        {
                            Stop();
                            AccessPoint.SetChannel(returnChannel);
                        }
                        break;
                }
            }
        }

        private void Stop()
        {
            // Stopping the timer and clearing both markers leaves the state idle.
            timer.Change(Timeout.Infinite, Timeout.Infinite);
            pendingChannel = null;
            cycle = null;
        }

        private void NextCycleChannel()
        {
            cycleIndex++;
            // Past the last channel the cycle ends where it started; an empty list returns there
            // at once.
            if (cycleIndex >= cycle.Length)
            {
                Stop();
                AccessPoint.SetChannel(returnChannel);
                return;
            }
            AccessPoint.SetChannel(cycle[cycleIndex]);
            timer.Change(TimeSpan.FromMilliseconds(cycleTimeout), Timeout.InfiniteTimeSpan);
        }

        private void OnTimeout(object state)
        {
            lock (sync)
            {
                // A timeout during a cycle moves on to the next channel; during a pending set it
                // falls back to the return channel.
                if (cycle != null)
                {
                    NextCycleChannel();
                }
                else if (pendingChannel != null)
                {
                    Stop();
                    AccessPoint.SetChannel(returnChannel);
                }
            }
        }
    }
}
