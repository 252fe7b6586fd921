/*
 * After a speed test, model.GetChannel runs, and the result is copied into the list entry of the
 * tested channel only when the adapter still reports that channel. Either way the step moves on to
 * ConfirmingChannel, while a failure goes back to reconnecting.
 */
using System.Threading;

namespace TelviFen.ThoroughAnalysis
{
   public class ReadChannelPost : ThoroughAnalysisBase
   {
      private ChannelData channelTest;
      public ReadChannelPost(ThoroughAnalysisParams thoroughAnalysisParams, ChannelData channelTest) : base(thoroughAnalysisParams)
      { 
         this.channelTest = channelTest;
         StartThread(new ParameterizedThreadStart(model.GetChannel));
      }
      protected override ChannelStateBase SetEvent(StateEvent stateEvent, params object[] list)
      {
         switch(stateEvent)
         {
            case StateEvent.GetChannelDone:
            {
               // If the adapter now reports another channel, the measurement is not stored,
               // because it cannot be tied to the tested channel.
               if((uint)list[0] == channelTest.Channel)
               {
                  ChannelData test = null;
                  foreach(ChannelData testEntry in channelParams.ChannelTestList)
                  {
                     if(testEntry.Channel == channelTest.Channel)
                     {
                        test = testEntry;
                        break;
                     }
                  }
                  if(test != null)
                  {
                     // The existing list entry is updated through CopyTest rather than replaced by
                     // channelTest.
                     test.CopyTest(channelTest);
                  }
               }
               // ConfirmingChannel receives channelTest even when it was not stored, and it uses
               // only its Channel.
               return new ConfirmingChannel(channelParams, channelTest);
            }
            case StateEvent.Failed:
            {
               // Failure paths pass false for changeChannelDelay, while paths after a finished
               // step pass true.
               return new Reconnecting(channelParams, false);
            }
            default:
            {
               return base.SetEvent(stateEvent);
            }
         }
      }
   }

}
