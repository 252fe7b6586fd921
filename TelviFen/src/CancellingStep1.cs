/*
 * First stage of cancelling: the shared timer runs for stopOperationTimeout, and a Timeout or
 * Failed event ends the wait. When runStep2 is set, that event starts CancellingStep2 under a new
 * cancelTimeout. Otherwise the OnDone handler receives Interrupted. A second Cancel gives up at
 * once with InterruptedIndefinite.
 */
using System;
using System.Threading;

namespace TelviFen
{
   public class CancellingStep1 : ChannelState<ChannelParams>
   {
      /// <summary>
      /// ChannelState passes true here and ReconnectingOnFallback passes false, so only the
      /// fallback reconnect skips the model-side cancel.
      /// </summary>
      private bool runStep2;
      public CancellingStep1(ChannelParams args, bool runStep2) : base(args)
      {
         this.runStep2 = runStep2;
         Status = GetString("StoppingOperation");
         StartTimer(stopOperationTimeout);
      }
      protected override ChannelStateBase SetEvent(StateEvent stateEvent, params object[] list)
      {
         switch(stateEvent)
         {
            case StateEvent.Timeout:
            case StateEvent.Failed:
            {
               StopTimer();
               if(runStep2)
               {
                  // The timer is static, so the cancelTimeout started here keeps running after
                  // this state is replaced and bounds CancellingStep2.
                  InitializeProgress(DateTime.Now, DateTime.Now + TimeSpan.FromMilliseconds(cancelTimeout));
                  StartTimer(cancelTimeout);
                  return new CancellingStep2(channelParams);
               }
               else
               {
                  AppTools.Dispatch<ChangeChannelDoneEventArgs>(channelParams.OnDone, new ChangeChannelDoneEventArgs(ChangeChannelResult.Interrupted, 0));
                  return new ChannelState<Type>();
               }
            }
            case StateEvent.Cancel:
            {
               StopTimer();
               AppTools.Dispatch<ChangeChannelDoneEventArgs>(channelParams.OnDone, new ChangeChannelDoneEventArgs(ChangeChannelResult.InterruptedIndefinite, 0));
               return new ChannelState<Type>();
            }
         }
         // Any other event keeps this state, and the stop timer keeps running.
         return this;
      }
   }
}
