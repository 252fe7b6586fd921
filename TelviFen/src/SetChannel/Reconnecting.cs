using System;
using System.Threading;

namespace TelviFen.SetChannel
{
   /// <summary>
   /// Waits for the adapter to connect again after the change. Only a connection on NewChannel
   /// counts as success.
   /// </summary>
   public class Reconnecting : ChannelState<ChangeChannelParams>
   {
      public Reconnecting(ChangeChannelParams changeChannelParams, bool changeChannelDelay) : base(changeChannelParams)
      { 
         // If the deadline has already passed, no reconnect thread is started and Failed is
         // raised, which leads to the fallback.
         if(timeout > DateTime.Now)
         {
            Status = String.Format(GetString("ReconnectingOn"), changeChannelParams.NewChannel);
            StartThread(new ParameterizedThreadStart(model.AdapterReconnect), new object[] {timeout, changeChannelDelay}); 
         }
         else
         {
            SignalAsync(StateEvent.Failed);
         }
      }
      protected override ChannelStateBase SetEvent(StateEvent stateEvent, params object[] list)
      {
         switch(stateEvent)
         {
            case StateEvent.Connected:
            {
               // The channel reported in list[0] must be a uint; any other boxed type throws here.
               if((uint)list[0] == channelParams.NewChannel)
               {
                  ResetTimeout();
                  return new ConfirmingChange(channelParams);
               }
               else if(DateTime.Now < timeout)
               {
                  // Another channel than the new is reported, wait for timeout 
                  return new Reconnecting(channelParams, false);
               }
               else
               {
                  ResetTimeout();
                  // After the deadline, a connection on the original channel means the change
                  // failed but the link is up, so no fallback is needed.
                  if((uint)list[0] == channelParams.OrgChannel)
                  {
                     // We succeeded to reconnect on the org channel, change failed
                     AppTools.Dispatch<ChangeChannelDoneEventArgs>(channelParams.OnDone, new ChangeChannelDoneEventArgs(ChangeChannelResult.ChannelCouldNotBeChanged, 0));
                     return base.SetEvent(StateEvent.Failed, new object[] {});
                  }
                  else
                  {
                     // Change to the new channel failed, but the adapter has reconnected on another channel than the original, 
                     // now try to connect on the original channel
                     timerStart = DateTime.Now;
                     return new ReconnectingOnFallback(channelParams, DateTime.Now + TimeSpan.FromMilliseconds(model.FallbackTimeout));
                  }
               }
            }
            case StateEvent.Timeout:
            {
               // Stopping the thread ends the reconnect attempt, which can then report nothing: the
               // fallback starts as on Failed.
               StopThread();
               return SetEvent(StateEvent.Failed);
            }
            case StateEvent.Failed:
            {
               // Change to the new channel failed, now try to connect on the original channel
               timerStart = DateTime.Now;
               return new ReconnectingOnFallback(channelParams, DateTime.Now + TimeSpan.FromMilliseconds(model.FallbackTimeout));
            }
            default:
            {
               return base.SetEvent(stateEvent);
            }
         }
      }
   }
}
