/*
 * Entry point of a direct channel change: model.SetChannel runs on a worker thread. SetChannelDone
 * hands over to SetChannel.Reconnecting to wait for the adapter, and Failed reports
 * ChannelCouldNotBeChanged and returns to idle.
 */
using System;
using System.Threading;

namespace TelviFen.SetChannel
{
   public class SetChannel : ChannelState<ChangeChannelParams>
   {
      public SetChannel(ChangeChannelParams changeChannelParams) : base(changeChannelParams)
      {
         Status = String.Format(GetString("SettingChannelTo"), changeChannelParams.NewChannel);
         // With no extra arguments, StartThread passes the ChangeChannelParams to
         // model.SetChannel.
         StartThread(new ParameterizedThreadStart(model.SetChannel)); 
      }
      protected override ChannelStateBase SetEvent(StateEvent stateEvent, params object[] list)
      {
         switch(stateEvent)
         {
            case StateEvent.SetChannelDone:
            {
               // Progress covers FallbackTimeout ms from now, the span shown while the adapter
               // reconnects.
               InitializeProgress(DateTime.Now, DateTime.Now + TimeSpan.FromMilliseconds(model.FallbackTimeout));
               return new Reconnecting(channelParams, true);
            }
            case StateEvent.Failed:
            {
               Status = GetString("SetChannelFailed");
               AppTools.Dispatch<ChangeChannelDoneEventArgs>(channelParams.OnDone, new ChangeChannelDoneEventArgs(ChangeChannelResult.ChannelCouldNotBeChanged, 0));
               // OnDone is notified here; the base call only resets the timeout and returns idle.
               return base.SetEvent(StateEvent.Failed, new object[] {});
            }
            default:
            {
               return base.SetEvent(stateEvent);
            }
         }
      }
   }
}
