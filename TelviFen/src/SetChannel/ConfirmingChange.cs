/*
 * Last step of a direct channel change: model.ConfirmChannel runs for the new channel on a worker
 * thread. ChannelConfirmed reports Success with that channel, and Failed reports
 * ChannelCouldNotBeConfirmed; both end in the idle state.
 */
using System;
using System.Threading;

namespace TelviFen.SetChannel
{
   public class ConfirmingChange : ChannelState<ChangeChannelParams>
   {
      public ConfirmingChange(ChangeChannelParams changeChannelParams) : base(changeChannelParams)
      { 
         Status = GetString("ConfirmingChannel");
         // The one-element array makes StartThread pass the boxed NewChannel itself to
         // ConfirmChannel.
         StartThread(new ParameterizedThreadStart(model.ConfirmChannel), new object[] {changeChannelParams.NewChannel});
      }
      protected override ChannelStateBase SetEvent(StateEvent stateEvent, params object[] list)
      {
         switch(stateEvent)
         {
            case StateEvent.ChannelConfirmed:
            {
               Status = String.Format(GetString("ChannelChangedTo"), channelParams.NewChannel);
               AppTools.Dispatch<ChangeChannelDoneEventArgs>(channelParams.OnDone, new ChangeChannelDoneEventArgs(ChangeChannelResult.Success, channelParams.NewChannel));
               return new ChannelState<Type>();
            }

            case StateEvent.Failed:
            {
               AppTools.Dispatch<ChangeChannelDoneEventArgs>(channelParams.OnDone, new ChangeChannelDoneEventArgs(ChangeChannelResult.ChannelCouldNotBeConfirmed, 0));
               // The base call only resets the timeout and returns idle; OnDone has already been
               // notified, and the base does not notify it again.
               return base.SetEvent(StateEvent.Failed, new object[] {});
            }
            default:
            {
               // Cancel reaching the base starts CancellingStep1 with step 2, while Timeout
               // returns to idle without any OnDone notification.
               return base.SetEvent(stateEvent);
            }
         }
      }
   }
}
