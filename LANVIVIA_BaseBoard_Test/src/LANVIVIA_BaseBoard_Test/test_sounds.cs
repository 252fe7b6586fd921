/*
 * Runs an operator-judged test of the simulator's speakers: each step sends a sound choice or a
 * volume level over the communication handler, then asks the operator in a modal Yes/No/Cancel box
 * whether they heard what the prompt describes. The whole sequence runs inside the constructor.
 * Silencing every speaker first comes before the per-speaker tests, so only the speaker under test
 * is audible. The tests run in a fixed order because later steps rely on the state that earlier
 * ones leave behind. Two shared flags carry the outcome through every step: any non-Yes answer
 * turns the verdict to No, and Cancel also stops all remaining steps.
 */
using System;
using System.Threading;
using Zalrevel.SimManSettings.Classes.Communication.Host;

namespace LANVIVIA_BaseBoard_Test
{
    /// <summary>
    /// Holds the verdict and the stop flag that every test method reads and writes, so the methods
    /// only make sense when called in the constructor's order on one instance.
    /// </summary>
    class test_sounds
    {
        /// <summary>
        /// Overall verdict read through TestResult; it starts at Yes and can only ever be set to
        /// No, so one failed step fails the whole run and nothing records which step it was.
        /// </summary>
        System.Windows.Forms.DialogResult m_result;
        /// <summary>
        /// Cleared only by a Cancel answer; every step checks it first, so after a cancel the
        /// remaining steps send nothing and show no more dialogs.
        /// </summary>
        bool cont;
        /// <summary>
        /// Last dialog answer, shared by all methods but only read right after the MessageBox.Show
        /// call that set it.
        /// </summary>
        System.Windows.Forms.DialogResult res;


        /// <summary>
        /// Runs the entire test before returning, so constructing the object blocks until the
        /// operator has answered every dialog or cancelled. Without a cancel that is 67 dialogs: 9
        /// lung speakers times 4, 4 heart speakers times 4, 3 for the BP arm, 3 breath rates, 5
        /// heart rates and 4 bowel checks.
        /// </summary>
        public test_sounds()
        {
            cont = true;
            m_result = System.Windows.Forms.DialogResult.Yes;

            // Must come first: it puts every sound channel on sound 0 at volume 0, and the first
            // step of each test below depends on that.
            InitSounds();

            // Speaker indexes 0 to 8 are the lung speakers in getSpeakerName. Each call ends with
            // its speaker muted, so only one speaker is ever audible.
            if (cont) TestLungSound(0);
            if (cont) TestLungSound(1);
            if (cont) TestLungSound(2);
            if (cont) TestLungSound(3);
            if (cont) TestLungSound(4);
            if (cont) TestLungSound(5);
            if (cont) TestLungSound(6);
            if (cont) TestLungSound(7);
            if (cont) TestLungSound(8);
            // Indexes 9 to 12 are the four heart speakers.
            if (cont) TestHeartSound(9);
            if (cont) TestHeartSound(10);
            if (cont) TestHeartSound(11);
            if (cont) TestHeartSound(12);
            // Index 15, the BP arm, has a volume signal but no sound signal, so it gets its own
            // volume-only test.
            if (cont) TestBPSound(15);

            // These reuse speakers 0 and 9, which their earlier tests left on sound 0 at volume 0,
            // so the rate tests only need to raise the volume.
            if (cont) TestLungSoundRate(0);
            if (cont) TestHeartSoundRate(9);
            // Runs last, on index 13. InitSounds already set its sound and muted it.
            if (cont) TestBowelSound(13);

        }

        /// <summary>
        /// Sets the starting rates, sound choices and volumes. The operator is not asked anything
        /// here, and it ignores the cont flag.
        /// </summary>
        private void InitSounds()
        {
            byte[] b= new byte[1];
            // Baseline rates for all the sound tests; the two rate tests later change them and do
            // not restore them.
            FrmMain.Instance.SetBreathRate(12);
            FrmMain.Instance.SetHeartRate(80);

            // Set default sound
            b[0] = 0;
            // i runs 0 to 12, which covers the lung and heart speakers only; bowel, vocal and BP
            // arm are handled separately below.
            for (byte i = 0; i < 13; i++)
            {
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_SOUND, getSoundSig(i), b);
                // Each loop pauses 50 ms after every send, so 13 sends take about 650 ms, and the
                // two loops take about 1.3 s. The four sends after the loops go out with no pause
                // between them.
                System.Threading.Thread.Sleep(50);
            }
                        
            // Mute all
            b[0] = 0;
            // Same 13 channels, this time through their volume signals, so nothing is heard until
            // a test raises one speaker's volume.
            for (byte i = 0; i < 13; i++)
            {
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_SOUND, getVolSig(i), b);
                System.Threading.Thread.Sleep(50);
            }

            // The bowel channel gets a one-byte payload here, while TestBowelSound sends a
            // three-byte payload on the same signal.
            b[0] = 4;
            FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_SOUND, getSoundSig(13), b);

            b[0] = 0;
            FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_SOUND, getVolSig(13), b);
            b[0] = 0;
            // Vocal (14) and BP arm (15) are only muted, because getSoundSig has no sound signal
            // for either of them.
            FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_SOUND, getVolSig(14), b);
            FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_SOUND, getVolSig(15), b);
        }

        /// <summary>
        /// Four steps on one heart speaker: half volume, a change of sound, full volume back on
        /// sound 0, then mute. It leaves the speaker on sound 0 at volume 0.
        /// </summary>
        private void TestHeartSound(byte idx)
        {
            byte[] data = new byte[1];

            if (cont)
            {
                // The speaker is still on sound 0 from InitSounds, so only the volume is sent.
                data[0] = 5;
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_SOUND, getVolSig(idx), data);

                res = System.Windows.Forms.MessageBox.Show("Check sound and sound volume on " + getSpeakerName(idx) + " speaker" + Environment.NewLine
        + "The sound shall be Normal Heart and volume shall be half" + Environment.NewLine + Environment.NewLine + "Did test pass ?", "Sound test - " + getSpeakerName(idx), System.Windows.Forms.MessageBoxButtons.YesNoCancel);

                // Cancel stops the run and fails it. Any other non-Yes answer fails the run but
                // lets the following steps continue. A Yes leaves m_result as it was.
                if (res == System.Windows.Forms.DialogResult.Cancel)
                {
                    cont = false;
                    m_result = System.Windows.Forms.DialogResult.No;
                }
                else if (res != System.Windows.Forms.DialogResult.Yes)
                {
                    m_result = System.Windows.Forms.DialogResult.No;
                }
            }

            if (cont)
            {
                // Only the sound changes; the volume stays at 5 from the step before, which is
                // what the half-volume prompt expects.
                data[0] = 6;
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_SOUND, getSoundSig(idx), data);

                res = System.Windows.Forms.MessageBox.Show("Check sound and sound volume on " + getSpeakerName(idx) + " speaker" + Environment.NewLine
        + "The sound shall be Austin flint murmur and volume shall be half" + Environment.NewLine + Environment.NewLine + "Did test pass ?", "Sound test - " + getSpeakerName(idx), System.Windows.Forms.MessageBoxButtons.YesNoCancel);

                if (res == System.Windows.Forms.DialogResult.Cancel)
                {
                    cont = false;
                    m_result = System.Windows.Forms.DialogResult.No;
                }
                else if (res != System.Windows.Forms.DialogResult.Yes)
                {
                    m_result = System.Windows.Forms.DialogResult.No;
                }
            }

            if (cont)
            {
                // equal to 100%
                data[0] = 9;
                // The volume is raised before the sound is switched back to 0, so for the moment
                // between the two sends the murmur plays at full volume.
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_SOUND, getVolSig(idx), data);
                
                data[0] = 0;
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_SOUND, getSoundSig(idx), data);

                res = System.Windows.Forms.MessageBox.Show("Check sound and sound volume on " + getSpeakerName(idx) + " speaker" + Environment.NewLine
        + "The sound shall be Normal Heart and volume shall be full" + Environment.NewLine + Environment.NewLine + "Did test pass ?", "Sound test - " + getSpeakerName(idx), System.Windows.Forms.MessageBoxButtons.YesNoCancel);

                if (res == System.Windows.Forms.DialogResult.Cancel)
                {
                    cont = false;
                    m_result = System.Windows.Forms.DialogResult.No;
                }
                else if (res != System.Windows.Forms.DialogResult.Yes)
                {
                    m_result = System.Windows.Forms.DialogResult.No;
                }
            }

            if (cont)
            {
                // equal to 0%
                data[0] = 0;
                // This leaves the speaker silent before the next speaker's test starts.
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_SOUND, getVolSig(idx), data);

                res = System.Windows.Forms.MessageBox.Show("Check sound volume on " + getSpeakerName(idx) + " speaker" + Environment.NewLine
        + "The volume shall be zero" + Environment.NewLine + Environment.NewLine + "Did test pass ?", "Sound test - " + getSpeakerName(idx), System.Windows.Forms.MessageBoxButtons.YesNoCancel);

                if (res == System.Windows.Forms.DialogResult.Cancel)
                {
                    cont = false;
                    m_result = System.Windows.Forms.DialogResult.No;
                }
                else if (res != System.Windows.Forms.DialogResult.Yes)
                {
                    m_result = System.Windows.Forms.DialogResult.No;

                }
            }
        }

        /// <summary>
        /// Four steps on the bowel channel: two sounds at half volume, the first sound again at
        /// full volume, then mute. Unlike the lung and heart tests, every sound send here carries
        /// three bytes.
        /// </summary>
        private void TestBowelSound(byte idx)
        {
            // This three-byte array is replaced by a new array before its first use; each send
            // below builds its own payload.
            byte[] data = new byte[3];

            if (cont)
            {

                // Normal bowel 20 year old
                data = new byte[] { 4, 1, 10 };
                // First byte 4 is the sound that InitSounds also chose; the other two bytes are
                // sent unchanged in every bowel sound command here.
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_SOUND, getSoundSig(idx), data);

                data = new byte[] { 5 };
                // Sent after the sound, so the channel becomes audible only once the new sound is
                // already selected.
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_SOUND, getVolSig(idx), data);

                res = System.Windows.Forms.MessageBox.Show("Check sound and sound volume on " + getSpeakerName(idx) + " speaker" + Environment.NewLine
        + "The sound shall be Normal Bowel 20 Year Old and volume shall be half" + Environment.NewLine + Environment.NewLine + "Did test pass ?", "Sound test - " + getSpeakerName(idx), System.Windows.Forms.MessageBoxButtons.YesNoCancel);

                if (res == System.Windows.Forms.DialogResult.Cancel)
                {
                    cont = false;
                    m_result = System.Windows.Forms.DialogResult.No;
                }
                else if (res != System.Windows.Forms.DialogResult.Yes)
                {
                    m_result = System.Windows.Forms.DialogResult.No;
                }
            }

            if (cont)
            {
                //
                // Diarrhea
                //
                data = new byte[] { 7, 1, 10 };
                // Volume is still 5 from the previous step; only the sound payload changes.
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_SOUND, getSoundSig(idx), data);
                
                res = System.Windows.Forms.MessageBox.Show("Check sound and sound volume on " + getSpeakerName(idx) + " speaker" + Environment.NewLine
        + "The sound shall be Diarrhea and volume shall be half" + Environment.NewLine + Environment.NewLine + "Did test pass ?", "Sound test - " + getSpeakerName(idx), System.Windows.Forms.MessageBoxButtons.YesNoCancel);

                if (res == System.Windows.Forms.DialogResult.Cancel)
                {
                    cont = false;
                    m_result = System.Windows.Forms.DialogResult.No;
                }
                else if (res != System.Windows.Forms.DialogResult.Yes)
                {
                    m_result = System.Windows.Forms.DialogResult.No;
                }
            }

            if (cont)
            {
                // equal to 100%
                data = new byte[] { 9 };
                // As in the heart test, the volume goes to full while the diarrhea sound is still
                // selected, and the sound changes afterwards.
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_SOUND, getVolSig(idx), data);

                // Normal bowel 20 year old
                data = new byte[] { 4, 1, 10 };
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_SOUND, getSoundSig(idx), data);

                res = System.Windows.Forms.MessageBox.Show("Check sound and sound volume on " + getSpeakerName(idx) + " speaker" + Environment.NewLine
        + "The sound shall be Normal Bowel 20 Year Old and volume shall be full" + Environment.NewLine + Environment.NewLine + "Did test pass ?", "Sound test - " + getSpeakerName(idx), System.Windows.Forms.MessageBoxButtons.YesNoCancel);

                if (res == System.Windows.Forms.DialogResult.Cancel)
                {
                    cont = false;
                    m_result = System.Windows.Forms.DialogResult.No;
                }
                else if (res != System.Windows.Forms.DialogResult.Yes)
                {
                    m_result = System.Windows.Forms.DialogResult.No;
                }
            }

            if (cont)
            {
                // equal to 0%
                data = new byte[] { 0 };
                // Mutes the bowel channel; it is the last sound step in the whole run.
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_SOUND, getVolSig(idx), data);

                res = System.Windows.Forms.MessageBox.Show("Check sound volume on " + getSpeakerName(idx) + " speaker" + Environment.NewLine
        + "The volume shall be zero" + Environment.NewLine + Environment.NewLine + "Did test pass ?", "Sound test - " + getSpeakerName(idx), System.Windows.Forms.MessageBoxButtons.YesNoCancel);

                if (res == System.Windows.Forms.DialogResult.Cancel)
                {
                    cont = false;
                    m_result = System.Windows.Forms.DialogResult.No;
                }
                else if (res != System.Windows.Forms.DialogResult.Yes)
                {
                    m_result = System.Windows.Forms.DialogResult.No;

                }
            }
        }

        /// <summary>
        /// Volume-only test: index 15 has no sound signal, so the prompt has the operator apply
        /// cuff pressure while only the volume level is stepped through 5, 9 and 0.
        /// </summary>
        private void TestBPSound(byte idx)
        {
            byte[] data = new byte[1];

            if (cont)
            {
                data[0] = 5;
                // Sets half volume; getSoundSig is never called here.
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_SOUND, getVolSig(idx), data);

                res = System.Windows.Forms.MessageBox.Show("Apply 100mmHg on BP cuff input. Check sound volume on " + getSpeakerName(idx) + " speaker" + Environment.NewLine
        + "The volume shall be half" + Environment.NewLine + Environment.NewLine + "Did test pass ?", "Sound test - " + getSpeakerName(idx), System.Windows.Forms.MessageBoxButtons.YesNoCancel);

                if (res == System.Windows.Forms.DialogResult.Cancel)
                {
                    cont = false;
                    m_result = System.Windows.Forms.DialogResult.No;
                }
                else if (res != System.Windows.Forms.DialogResult.Yes)
                {
                    m_result = System.Windows.Forms.DialogResult.No;
                }
            }

            if (cont)
            {
                data[0] = 9;
                // Volume 9 is the value the prompts call full.
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_SOUND, getVolSig(idx), data);

                res = System.Windows.Forms.MessageBox.Show("Apply 100mmHg on BP cuff input. Check sound volume on " + getSpeakerName(idx) + " speaker" + Environment.NewLine
        + "The volume shall be full" + Environment.NewLine + Environment.NewLine + "Did test pass ?", "Sound test - " + getSpeakerName(idx), System.Windows.Forms.MessageBoxButtons.YesNoCancel);

                if (res == System.Windows.Forms.DialogResult.Cancel)
                {
                    cont = false;
                    m_result = System.Windows.Forms.DialogResult.No;
                }
                else if (res != System.Windows.Forms.DialogResult.Yes)
                {
                    m_result = System.Windows.Forms.DialogResult.No;
                }
            }

            if (cont)
            {
                // equal to 0
                data[0] = 0;
                // Ends with the BP arm muted, as InitSounds left it.
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_SOUND, getVolSig(idx), data);

                res = System.Windows.Forms.MessageBox.Show("Apply 100mmHg on BP cuff input. Check sound volume on " + getSpeakerName(idx) + " speaker" + Environment.NewLine
                    + "The volume shall be zero" + Environment.NewLine + Environment.NewLine + "Did test pass ?", "Sound test - " + getSpeakerName(idx), System.Windows.Forms.MessageBoxButtons.YesNoCancel);

                if (res == System.Windows.Forms.DialogResult.Cancel)
                {
                    cont = false;
                    m_result = System.Windows.Forms.DialogResult.No;
                }
                else if (res != System.Windows.Forms.DialogResult.Yes)
                {
                    m_result = System.Windows.Forms.DialogResult.No;

                }
            }
        }

        /// <summary>
        /// Four steps on one lung speaker: half volume on sound 0, sound 1 at the same volume, full
        /// volume back on sound 0, then mute. It leaves the speaker on sound 0 at volume 0 for the
        /// next call.
        /// </summary>
        private void TestLungSound(byte idx)
        {
            byte[] data = new byte[1];

            if (cont)
            {
                data[0] = 5;
                // The speaker is still on sound 0, either from InitSounds or, for speaker 0,
                // untouched since then, so only the volume is set.
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_SOUND, getVolSig(idx), data);

                res = System.Windows.Forms.MessageBox.Show("Check sound and sound volume on " + getSpeakerName(idx) + " speaker" + Environment.NewLine
        + "The sound shall be Normal breath and volume shall be half" + Environment.NewLine + Environment.NewLine + "Did test pass ?", "Sound test - " + getSpeakerName(idx), System.Windows.Forms.MessageBoxButtons.YesNoCancel);

                if (res == System.Windows.Forms.DialogResult.Cancel)
                {
                    cont = false;
                    m_result = System.Windows.Forms.DialogResult.No;
                }
                else if (res != System.Windows.Forms.DialogResult.Yes)
                {
                    m_result = System.Windows.Forms.DialogResult.No;
                }
            }

            if (cont)
            {
                data[0] = 1;
                // Volume stays at 5; only the sound changes.
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_SOUND, getSoundSig(idx), data);

                res = System.Windows.Forms.MessageBox.Show("Check sound and sound volume on " + getSpeakerName(idx) + " speaker" + Environment.NewLine
        + "The sound shall be Coarse crackles and volume shall be half" + Environment.NewLine + Environment.NewLine + "Did test pass ?", "Sound test - " + getSpeakerName(idx), System.Windows.Forms.MessageBoxButtons.YesNoCancel);

                if (res == System.Windows.Forms.DialogResult.Cancel)
                {
                    cont = false;
                    m_result = System.Windows.Forms.DialogResult.No;
                }
                else if (res != System.Windows.Forms.DialogResult.Yes)
                {
                    m_result = System.Windows.Forms.DialogResult.No;
                }
            }

            if (cont)
            {
                //Max volume sounds
                data[0] = 9;
                // As in the heart test, the volume is raised before the sound returns to 0.
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_SOUND, getVolSig(idx), data);
                data[0] = 0;
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_SOUND, getSoundSig(idx), data);
                              
                res = System.Windows.Forms.MessageBox.Show("Check sound and sound volume on " + getSpeakerName(idx) + " speaker" + Environment.NewLine
        + "The sound shall be Normal breath and volume shall be full" + Environment.NewLine + Environment.NewLine + "Did test pass ?", "Sound test - " + getSpeakerName(idx), System.Windows.Forms.MessageBoxButtons.YesNoCancel);

                if (res == System.Windows.Forms.DialogResult.Cancel)
                {
                    cont = false;
                    m_result = System.Windows.Forms.DialogResult.No;
                }
                else if (res != System.Windows.Forms.DialogResult.Yes)
                {
                    m_result = System.Windows.Forms.DialogResult.No;
                }
            }

            if (cont)
            {
                data[0] = 0;
                // Mutes this speaker before the constructor moves to the next index.
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_SOUND, getVolSig(idx), data);

                res = System.Windows.Forms.MessageBox.Show("Check sound volume on " + getSpeakerName(idx) + " speaker" + Environment.NewLine
        + "The volume shall be zero" + Environment.NewLine + Environment.NewLine + "Did test pass ?", "Sound test - " + getSpeakerName(idx), System.Windows.Forms.MessageBoxButtons.YesNoCancel);

                if (res == System.Windows.Forms.DialogResult.Cancel)
                {
                    cont = false;
                    m_result = System.Windows.Forms.DialogResult.No;
                }
                else if (res != System.Windows.Forms.DialogResult.Yes)
                {
                    m_result = System.Windows.Forms.DialogResult.No;

                }
            }
        }

        /// <summary>
        /// Steps the breath rate through 24, 39 and 40 on one speaker, expecting Normal breath at
        /// each rate. The rate is left at 40 when this returns, and nothing shown here resets it to
        /// 12; the speaker is left at volume 0.
        /// </summary>
        private void TestLungSoundRate(byte idx)
        {
            // One byte is enough here because this method only sends volume values.
            byte[] data = new byte[1];
            // Changed before the cont check. This is harmless only because the constructor calls
            // this method just while cont is true.
            FrmMain.Instance.SetBreathRate(24);

            if (cont)
            {
                data[0] = 5;
                // Speaker 0 was left on sound 0 at volume 0 by TestLungSound(0), so raising the
                // volume to 5 is enough to hear the breath at rate 24.
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_SOUND, getVolSig(idx), data);

                // The caption joins the speaker name and the rate text with no space in between:
                // for speaker 0 it reads "Sound test - Left upper lungBreath rate 24".
                res = System.Windows.Forms.MessageBox.Show("Check sound on " + getSpeakerName(idx) + " speaker" + Environment.NewLine
        + "The sound shall be Normal breath" + Environment.NewLine + Environment.NewLine + "Did test pass ?", "Sound test - " + getSpeakerName(idx) + "Breath rate 24", System.Windows.Forms.MessageBoxButtons.YesNoCancel);

                if (res == System.Windows.Forms.DialogResult.Cancel)
                {
                    cont = false;
                    m_result = System.Windows.Forms.DialogResult.No;
                }
                else if (res != System.Windows.Forms.DialogResult.Yes)
                {
                    m_result = System.Windows.Forms.DialogResult.No;
                }
            }

            // Set breath rate to 39 - still normal breath
            if (cont)
            {
                // Only the rate changes; volume 5 and sound 0 carry over from the first step.
                FrmMain.Instance.SetBreathRate(39);

                res = System.Windows.Forms.MessageBox.Show("Check sound on " + getSpeakerName(idx) + " speaker" + Environment.NewLine
        + "The sound shall be Normal breath" + Environment.NewLine + Environment.NewLine + "Did test pass ?", "Sound test - " + getSpeakerName(idx) + "Breath rate 39", System.Windows.Forms.MessageBoxButtons.YesNoCancel);

                if (res == System.Windows.Forms.DialogResult.Cancel)
                {
                    cont = false;
                    m_result = System.Windows.Forms.DialogResult.No;
                }
                else if (res != System.Windows.Forms.DialogResult.Yes)
                {
                    m_result = System.Windows.Forms.DialogResult.No;
                }
            }

            // Set breath rate to 40
            if (cont)
            {
                // Same as the step before, with the rate raised by one to 40.
                FrmMain.Instance.SetBreathRate(40);

                res = System.Windows.Forms.MessageBox.Show("Check sound on " + getSpeakerName(idx) + " speaker" + Environment.NewLine
        + "The sound shall be Normal breath" + Environment.NewLine + Environment.NewLine + "Did test pass ?", "Sound test - " + getSpeakerName(idx) + "Breath rate 40", System.Windows.Forms.MessageBoxButtons.YesNoCancel);

                if (res == System.Windows.Forms.DialogResult.Cancel)
                {
                    cont = false;
                    m_result = System.Windows.Forms.DialogResult.No;
                }
                else if (res != System.Windows.Forms.DialogResult.Yes)
                {
                    m_result = System.Windows.Forms.DialogResult.No;

                }
            }

            // The speaker is muted again, so that it is silent for the checks that follow.
            data[0] = 0;
            // Sent whether or not the operator cancelled, so a cancel partway through the sweep
            // still leaves speaker 0 silent.
            FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_SOUND, getVolSig(idx), data);
        }


        /// <summary>
        /// Steps the heart rate through 89, 119, 179, 259 and 320, expecting Normal heart at each
        /// rate. The rate is left at 320 when this returns, and the speaker at volume 0.
        /// </summary>
        private void TestHeartSoundRate(byte idx)
        {
            // One byte is enough here because this method only sends volume values.
            byte[] data = new byte[1];
            // Replaces the rate of 80 that every heart sound test ran at.
            FrmMain.Instance.SetHeartRate(89);

            if (cont)
            {
                data[0] = 5;
                // Speaker 9 was left on sound 0 at volume 0 by TestHeartSound(9), so raising the
                // volume to 5 makes it audible again.
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_SOUND, getVolSig(idx), data);

                res = System.Windows.Forms.MessageBox.Show("Check sound on " + getSpeakerName(idx) + " speaker" + Environment.NewLine
        + "The sound shall be Normal heart" + Environment.NewLine + Environment.NewLine + "Did test pass ?", "Sound test - " + getSpeakerName(idx) + "Heartrate 89", System.Windows.Forms.MessageBoxButtons.YesNoCancel);

                if (res == System.Windows.Forms.DialogResult.Cancel)
                {
                    cont = false;
                    m_result = System.Windows.Forms.DialogResult.No;
                }
                else if (res != System.Windows.Forms.DialogResult.Yes)
                {
                    m_result = System.Windows.Forms.DialogResult.No;
                }
            }

            // Set heart rate to 119 - still Normal heart sound
            if (cont)
            {
                // Each later step changes only the rate; the volume stays at 5 until the end of
                // the method.
                FrmMain.Instance.SetHeartRate(119);

                res = System.Windows.Forms.MessageBox.Show("Check sound on " + getSpeakerName(idx) + " speaker" + Environment.NewLine
        + "The sound shall be Normal heart" + Environment.NewLine + Environment.NewLine + "Did test pass ?", "Sound test - " + getSpeakerName(idx) + "Heartrate 119", System.Windows.Forms.MessageBoxButtons.YesNoCancel);

                if (res == System.Windows.Forms.DialogResult.Cancel)
                {
                    cont = false;
                    m_result = System.Windows.Forms.DialogResult.No;
                }
                else if (res != System.Windows.Forms.DialogResult.Yes)
                {
                    m_result = System.Windows.Forms.DialogResult.No;
                }
            }

            // Set heart rate to 179
            if (cont)
            {
                FrmMain.Instance.SetHeartRate(179);

                res = System.Windows.Forms.MessageBox.Show("Check sound on " + getSpeakerName(idx) + " speaker" + Environment.NewLine
        + "The sound shall be Normal heart" + Environment.NewLine + Environment.NewLine + "Did test pass ?", "Sound test - " + getSpeakerName(idx) + "Heartrate 179", System.Windows.Forms.MessageBoxButtons.YesNoCancel);

                if (res == System.Windows.Forms.DialogResult.Cancel)
                {
                    cont = false;
                    m_result = System.Windows.Forms.DialogResult.No;
                }
                else if (res != System.Windows.Forms.DialogResult.Yes)
                {
                    m_result = System.Windows.Forms.DialogResult.No;

                }
            }

            // Set heart rate to 259
            if (cont)
            {
                FrmMain.Instance.SetHeartRate(259);

                res = System.Windows.Forms.MessageBox.Show("Check sound on " + getSpeakerName(idx) + " speaker" + Environment.NewLine
        + "The sound shall be Normal heart" + Environment.NewLine + Environment.NewLine + "Did test pass ?", "Sound test - " + getSpeakerName(idx) + "Heartrate 259", System.Windows.Forms.MessageBoxButtons.YesNoCancel);

                if (res == System.Windows.Forms.DialogResult.Cancel)
                {
                    cont = false;
                    m_result = System.Windows.Forms.DialogResult.No;
                }
                else if (res != System.Windows.Forms.DialogResult.Yes)
                {
                    m_result = System.Windows.Forms.DialogResult.No;

                }
            }

            // Set heart rate to 320
            if (cont)
            {
                // 320 is above 255, so SetHeartRate must accept a type wider than byte, unlike the
                // byte indexes used throughout this class.
                FrmMain.Instance.SetHeartRate(320);

                res = System.Windows.Forms.MessageBox.Show("Check sound on " + getSpeakerName(idx) + " speaker" + Environment.NewLine
        + "The sound shall be Normal heart" + Environment.NewLine + Environment.NewLine + "Did test pass ?", "Sound test - " + getSpeakerName(idx) + "Heartrate 320", System.Windows.Forms.MessageBoxButtons.YesNoCancel);

                if (res == System.Windows.Forms.DialogResult.Cancel)
                {
                    cont = false;
                    m_result = System.Windows.Forms.DialogResult.No;
                }
                else if (res != System.Windows.Forms.DialogResult.Yes)
                {
                    m_result = System.Windows.Forms.DialogResult.No;

                }
            }

            // The speaker is muted again, so that it is silent for the bowel check.
            data[0] = 0;
            // Sent unconditionally, like the mute at the end of the breath-rate test.
            FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_SOUND, getVolSig(idx), data);
        }

        /// <summary>
        /// Meaningful only after the constructor has returned. It is Yes only if every dialog that
        /// was shown got a Yes answer.
        /// </summary>
        public System.Windows.Forms.DialogResult TestResult
        {
            get
            {
                return m_result;
            }
        }

        /// <summary>
        /// Maps a speaker index to the label used in prompts and captions: 0 to 8 lungs, 9 to 12
        /// heart, 13 bowel, 14 vocal, 15 BP arm.
        /// </summary>
        private string getSpeakerName(byte idx)
        {
            switch (idx)
            {
                case 0:
                    return "Left upper lung";
                case 1:
                    return "Left lower lung";
                case 2:
                    return "Right upper lung";
                case 3:
                    return "Right lower lung";
                case 4:
                    return "Left back upper lung";
                case 5:
                    return "Right middle lung";
                case 6:
                    return "Left back lower lung";
                case 7:
                    return "Right back upper lung";
                case 8:
                    return "Right back lower lung";
                case 9:
                    return "Right upper sternum heart";
                case 10:
                    return "Left upper sternum heart";
                case 11:
                    return "Left lower sternum heart";
                case 12:
                    return "Apex heart";
                case 13:
                    return "Bowel";
                case 14:
                    return "Vocal";
                case 15:
                    return "BP arm";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Maps a speaker index to the signal that selects its sound. Lung indexes 0 to 8 give 3 to
        /// 11, heart indexes 9 to 12 give 21 to 24, and bowel gives 29; for example, index 5 gives
        /// 8.
        /// </summary>
        private byte getSoundSig(byte idx)
        {
            switch (idx)
            {
                case 0:
                    return 3;
                case 1:
                    return 4;
                case 2:
                    return 5;
                case 3:
                    return 6;
                case 4:
                    return 7;
                case 5:
                    return 8;
                case 6:
                    return 9;
                case 7:
                    return 10;
                case 8:
                    return 11;
                case 9:
                    return 21;
                case 10:
                    return 22;
                case 11:
                    return 23;
                case 12:
                    return 24;
                case 13:
                    return 29;
                default:
                    // No call in this class reaches this case. Vocal and BP arm are never passed
                    // here, so the only indexes that come in are 0 to 13.
                    return 0xff;
            }
        }

        /// <summary>
        /// Maps a speaker index to its volume signal. Lung signals are the sound signal plus 9
        /// (index 5: 8 gives 17), and heart signals are the sound signal plus 4 (index 9: 21 gives
        /// 25).
        /// </summary>
        private byte getVolSig(byte idx)
        {
            switch (idx)
            {
                case 0:
                    return 12;
                case 1:
                    return 13;
                case 2:
                    return 14;
                case 3:
                    return 15;
                case 4:
                    return 16;
                case 5:
                    return 17;
                case 6:
                    return 18;
                case 7:
                    return 19;
                case 8:
                    return 20;
                case 9:
                    return 25;
                case 10:
                    return 26;
                case 11:
                    return 27;
                case 12:
                    return 28;
                case 13:
                    // Bowel, vocal and BP arm use 33, 38 and 42. Every index from 0 to 15 has a
                    // volume signal, so InitSounds can mute all sixteen.
                    return 33;
                case 14:
                    return 38;
                case 15:
                    return 42;
                default:
                    return 0xff;
            }
        }
    }
}
