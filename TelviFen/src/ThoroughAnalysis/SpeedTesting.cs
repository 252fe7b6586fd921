/*
 * Runs model.SpeedTest on the channel the adapter has just joined. The returned ChannelData gets a
 * status from its Mbps and the channel number from this state, then goes to ReadChannelPost. A
 * failure goes back to reconnecting.
 */
using System.Threading;

namespace TelviFen.ThoroughAnalysis
{
   public class SpeedTesting : ThoroughAnalysisBase
   {
      private uint channel;
      public SpeedTesting(ThoroughAnalysisParams thoroughAnalysisParams, uint channel) : base(thoroughAnalysisParams)
      { 
         this.channel = channel;
         // With no extra arguments, SpeedTest receives the ThoroughAnalysisParams.
         StartThread(new ParameterizedThreadStart(model.SpeedTest));
      }
      protected override ChannelStateBase SetEvent(StateEvent stateEvent, params object[] list)
      {
         switch(stateEvent)
         {
            case StateEvent.SpeedTestDone:
            {
               ChannelData speedTest = (ChannelData)list[0];
               // A measured speed of 0 or less is recorded as a timed-out test, not as a failure
               // of the step.
               if(speedTest.Mbps > 0)
               {
                  speedTest.Status = GetString("Success");
               }
               else
               {
                  speedTest.Status = GetString("CommunicationTimedout");
               }
               // The channel is set from this state, so it is the channel the adapter was on when
               // the test started.
               speedTest.Channel = channel;
               return new ReadChannelPost(channelParams, speedTest);
            }
            case StateEvent.Failed:
            {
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
