/*
 * Last attempt of a direct change after the adapter did not come up on the new channel.
 * AdapterReconnect runs until a deadline, and any connection then reports
 * ChannelCouldNotBeChanged, while failure or timeout reports LostConnection. The deadline is
 * written into the static ChannelStateBase.timeout, so other states read the same value until
 * ResetTimeout clears it. Cancel runs CancellingStep1 without step 2, so model.CancelChannel is
 * not called from here.
 */
using System;
using System.Threading;

namespace TelviFen.SetChannel
{
   public class ReconnectingOnFallback : ChannelState<ChangeChannelParams>
   {
      public ReconnectingOnFallback(ChangeChannelParams changeChannelParams, DateTime timeout) : base(changeChannelParams)
      { 
         // Any later state sees this deadline until a base SetEvent call resets it.
         ChannelStateBase.timeout = timeout;
         // A deadline already in the past, for example a FallbackTimeout of 0, skips the attempt;
         // the constructor cannot return a state, so Failed is raised through SignalAsync.
         if(ChannelStateBase.timeout > DateTime.Now)
         {
            // The message is formatted with NewChannel, the channel the adapter failed to reach.
            Status = String.Format(GetString("CouldNotReconnectOn"), changeChannelParams.NewChannel);
            // The two-element array reaches AdapterReconnect as one object[] holding the deadline
            // and false.
            StartThread(new ParameterizedThreadStart(model.AdapterReconnect), new object[] {ChannelStateBase.timeout, false}); 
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
               // Change channle failed, but adapter has reconnected on the original channel
               Status = GetString("ChannelCouldNotBeChanged");
               AppTools.Dispatch<ChangeChannelDoneEventArgs>(channelParams.OnDone, new ChangeChannelDoneEventArgs(ChangeChannelResult.ChannelCouldNotBeChanged, 0));
               // OnDone was already notified above; the base call only resets the timeout and
               // returns idle.
               return base.SetEvent(StateEvent.Failed, new object[] {});
            }
            case StateEvent.Timeout:
            {
               // The stopped worker reports nothing: the connection is lost, as on Failed.
               StopThread();
               return SetEvent(StateEvent.Failed);
            }
            case StateEvent.Failed:
            {
               // Change channle failed, and the adapter could not connect on the original channel
               Status = GetString("LostConnection");
               AppTools.Dispatch<ChangeChannelDoneEventArgs>(channelParams.OnDone, new ChangeChannelDoneEventArgs(ChangeChannelResult.LostConnection, 0));
               return base.SetEvent(StateEvent.Failed, new object[] {});
            }
            case StateEvent.Cancel:
            {
               // The reconnect worker is aborted before the cancel stage starts, so it stops
               // trying to reconnect.
               StopThread();
               InitializeProgress(DateTime.Now, DateTime.Now + TimeSpan.FromMilliseconds(stopOperationTimeout));
               return new CancellingStep1(channelParams, false);
            }
            default:
            {
               return base.SetEvent(stateEvent);
            }
         }
      }
   }

}
