/*
 * Second stage of cancelling: model.CancelChannel runs on a worker thread while the cancelTimeout
 * timer started by CancellingStep1 runs. A Cancelled event reports Interrupted. A timeout or a
 * further Cancel reports InterruptedIndefinite, and every path except Failed ends in the idle
 * state.
 */
using System;
using System.Threading;

namespace TelviFen
{
   public class CancellingStep2 : ChannelState<ChannelParams>
   {
      public CancellingStep2(ChannelParams args) : base(args)
      {
         Status = GetString("Cancelling");
         StartThread(new ThreadStart(model.CancelChannel));
      }
      protected override ChannelStateBase SetEvent(StateEvent stateEvent, params object[] list)
      {
         switch(stateEvent)
         {
            case StateEvent.Cancelled:
               StopTimer();
               AppTools.Dispatch<ChangeChannelDoneEventArgs>(channelParams.OnDone, new ChangeChannelDoneEventArgs(ChangeChannelResult.Interrupted, 0));
               return new ChannelState<Type>();

            case StateEvent.Failed:
               // A failure restarts the cancel on a new thread without restarting the timer, so
               // the first cancelTimeout still bounds all retries.
               return new CancellingStep2(channelParams);

            case StateEvent.Timeout:
               // timer_Elapsed has already stopped the timer before raising Timeout, so no
               // StopTimer call is needed here.
               AppTools.Dispatch<ChangeChannelDoneEventArgs>(channelParams.OnDone, new ChangeChannelDoneEventArgs(ChangeChannelResult.InterruptedIndefinite, 0));
               return new ChannelState<Type>();

            case StateEvent.Cancel:
               StopTimer();
               AppTools.Dispatch<ChangeChannelDoneEventArgs>(channelParams.OnDone, new ChangeChannelDoneEventArgs(ChangeChannelResult.InterruptedIndefinite, 0));
               return new ChannelState<Type>();

            // Unlike the base class, an unexpected event here ends the cancel without notifying
            // OnDone.
            default:
               StopTimer();
               return new ChannelState<Type>();
         }
      }
   }
}
