/*
 * Base state of the channel-change state machine. SetEvent returns the next state instead of
 * changing the current one, and subclasses fall back to this version for events they don't handle.
 * From idle it starts a direct set, a quick analysis or a thorough analysis, and it turns Cancel
 * into the cancel sequence. Every other event leads back to the idle ChannelState<Type>. Each
 * instance owns its own worker thread, but the timer is static, so a later StartTimer stops
 * whatever timer an earlier state left running.
 */
using System;
using System.Threading;

namespace TelviFen
{
   public class ChannelState<ParamsType> : ChannelStateBase
   {
      #region static
      /// <summary>
      /// One timer serves all states; its Elapsed handler stays bound to the instance that first
      /// created it, which then calls Signal with Timeout.
      /// </summary>
      private static System.Timers.Timer timer;
      #endregion

      #region variables
      /// <summary>
      /// Holds default(ParamsType) in the idle state built by the parameterless constructor, null
      /// for ChannelState&lt;Type&gt;.
      /// </summary>
      protected ParamsType channelParams;
      /// <summary>
      /// Only the last thread started by this instance is kept, so StopThread can abort only that
      /// one.
      /// </summary>
      private System.Threading.Thread thread;
      #endregion

      #region construct
      public ChannelState()
      {
         this.channelParams = default(ParamsType);
      }
      public ChannelState(ParamsType channelParams)
      {
         this.channelParams = channelParams;
      }
      #endregion

      protected override ChannelStateBase SetEvent(StateEvent stateEvent, params object[] list)
      {
         // Every event handled here first clears the shared deadline and stops the timer, so
         // subclasses that fall through to base.SetEvent leave no deadline behind.
         ResetTimeout();
         switch(stateEvent)
         {
            case StateEvent.DoSetChannel:
               return new SetChannel.SetChannel((ChangeChannelParams)list[0]);

            case StateEvent.DoQuickAnalysis:
            {
               OptimizeChannelParams args = (OptimizeChannelParams)list[0];

               // A result of 0 is treated as no channel to move to; any other value starts a
               // direct set that keeps the original channel and gateway.
               uint optimalChannel = model.GetBestChannel(args);
               if(optimalChannel != 0)
               {
                  return new SetChannel.SetChannel(new ChangeChannelParams(args.OnDone, optimalChannel, args.OrgChannel, args.Gateway));
               }
               else
               {
                  Status = GetString("NotChangedNoInterferring");
                  AppTools.Dispatch<ChangeChannelDoneEventArgs>(args.OnDone, new ChangeChannelDoneEventArgs(ChangeChannelResult.ChannelCouldNotBeChanged, 0));
                  return new ChannelState<Type>();
               }
            }

            case StateEvent.DoThoroughAnalysis:
            {
               ThoroughAnalysisParams args = (ThoroughAnalysisParams)list[0];
               Status = GetString("InitializingForIterating");
               // With an empty test list there is nothing to cycle through, so the analysis ends
               // at once with ChannelCouldNotBeChanged.
               if(args.ChannelTestList.Count > 0)
               {
                  return new ThoroughAnalysis.Initializing(args);
               }
               else
               {
                  Status = GetString("NoOptimalChannel");
                  AppTools.Dispatch<ChangeChannelDoneEventArgs>(args.OnDone, new ChangeChannelDoneEventArgs(ChangeChannelResult.ChannelCouldNotBeChanged, 0));
                  return new ChannelState<Type>();
               }
            }

            case StateEvent.Cancel:
               // Cancel in the idle state is ignored; any other state that reaches this point
               // aborts its worker and enters CancellingStep1 with step 2 enabled.
               if(GetType() == typeof(ChannelState<Type>))
               {
                  return this;
               }
               else
               {
                  StopThread();
                  InitializeProgress(DateTime.Now, DateTime.Now + TimeSpan.FromMilliseconds(stopOperationTimeout));
                  return new CancellingStep1(channelParams as ChannelParams, true);
               }

            case StateEvent.Cancelled:
            case StateEvent.Failed:
            case StateEvent.Timeout:
               return new ChannelState<Type>();

            default:
               return new ChannelState<Type>();
         }
      }

      /// <summary>
      /// Both values become DateTime.MinValue, so a later check such as timeout &gt; DateTime.Now
      /// sees the deadline as already passed.
      /// </summary>
      protected void ResetTimeout()
      {
         timerStart = timeout = DateTime.MinValue;
         StopTimer();
      }

      #region threads & timers
      protected void StartThread(ThreadStart threadStart)
      {
         this.thread = new Thread(threadStart);
         this.thread.Name = "Change channel thread";
         this.thread.Start();
      }
      /// <summary>
      /// With no extra arguments the worker gets channelParams, with one it gets that object, and
      /// with more it gets the whole array. For example, {NewChannel} hands ConfirmChannel a boxed
      /// uint, while {timeout, false} hands AdapterReconnect an object[] of two.
      /// </summary>
      protected void StartThread(ParameterizedThreadStart threadStart, params object[] list)
      {
         this.thread = new Thread(threadStart);
         this.thread.Name = "Change channel thread";
         if(list == null || list.Length == 0)
         { 
            this.thread.Start(this.channelParams);
         }
         else if(list.Length == 1)
         {
            this.thread.Start(list[0]);
         }
         else
         {
            this.thread.Start(list);
         }
      }
      /// <summary>
      /// Thread.Abort ends the worker wherever it is running; nothing happens if this instance
      /// never started one.
      /// </summary>
      protected void StopThread()
      {
         if(this.thread != null)
         {
            this.thread.Abort();
         }
      }
      /// <summary>
      /// A repeated start stops the running timer first. Intervals under 1 ms are raised to 1,
      /// because System.Timers.Timer rejects a zero or negative interval; 0.4 becomes 1.
      /// </summary>
      protected void StartTimer(double interval)
      {
         if(timer == null)
         {
            timer = new System.Timers.Timer();
            // AutoReset false makes each StartTimer call produce at most one Elapsed event.
            timer.AutoReset = false;
            timer.Elapsed += new System.Timers.ElapsedEventHandler(timer_Elapsed);
         }
         else
         {
            StopTimer();
         }
         if(interval < 1)
         {
            timer.Interval = 1;
         }
         else
         {
            timer.Interval = interval;
         }
         timer.Start();
      }
      protected void StopTimer()
      {
         if(timer != null)
         { 
            timer.Stop();
         }
      }
      /// <summary>
      /// System.Timers.Timer raises Elapsed on a thread-pool thread, so Signal runs outside the
      /// worker and the caller threads.
      /// </summary>
      private void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
      {
         StopTimer();
         Signal(StateEvent.Timeout, null);
      }
      #endregion
   }
}
