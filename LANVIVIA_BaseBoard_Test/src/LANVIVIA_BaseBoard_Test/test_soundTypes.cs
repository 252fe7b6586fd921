/*
 * Runs an interactive sound check on the manikin. Constructing the object performs the whole test,
 * so TestResult is final as soon as the constructor returns. InitSounds first sends sound 0 to
 * every lung and heart speaker and sets the volumes. Each Test call then sends one sound selection
 * through the main form's communication handler and asks the operator whether it was heard
 * correctly. Lung sounds are checked on speaker 0, heart sounds on speaker 9 and bowel sounds on
 * speaker 13. Any No makes the result No; Cancel also makes it No and stops every remaining step
 * through the shared cont flag.
 */
using System;
using System.Windows.Forms;
using Zalrevel.SimManSettings.Classes.Communication.Host;

namespace LANVIVIA_BaseBoard_Test
{
    /// <summary>
    /// Not reusable: the test sequence runs once for each instance, from the constructor.
    /// </summary>
    class test_soundTypes
    {
        /// <summary>
        /// Starts as Yes and is only ever lowered to No, so one failed or cancelled step fails the
        /// whole run.
        /// </summary>
        private DialogResult m_result = DialogResult.Yes;
        /// <summary>
        /// Cleared only by Cancel; once it is false, each later step in the constructor is skipped.
        /// </summary>
        private bool cont = true;
        /// <summary>
        /// The operator's last answer, shared by the three Test methods and read only right after
        /// it is set.
        /// </summary>
        private DialogResult res;
        // constructor
        public test_soundTypes()
        {
            // Runs before any check so that every speaker starts from sound 0 with a known volume,
            // and only the speaker under test is changed.
            InitSounds();

            // 0x03
            if (cont) TestLungSound(0, 0);
            // Sound indexes 0 to 7 cover every case of getLungSoundName; an index outside them
            // would be shown in the prompt with an empty name.
            if (cont) TestLungSound(0, 1);
            if (cont) TestLungSound(0, 2);
            if (cont) TestLungSound(0, 3);
            if (cont) TestLungSound(0, 4);
            if (cont) TestLungSound(0, 5);
            if (cont) TestLungSound(0, 6);
            if (cont) TestLungSound(0, 7);
            // 0x15
            if (cont) TestHeartSound(9, 0);
            // Speaker 9 maps to message 21 (0x15) in getSoundSig; indexes 0 to 7 cover
            // getHeartSoundName.
            if (cont) TestHeartSound(9, 1);
            if (cont) TestHeartSound(9, 2);
            if (cont) TestHeartSound(9, 3);
            if (cont) TestHeartSound(9, 4);
            if (cont) TestHeartSound(9, 5);
            if (cont) TestHeartSound(9, 6);
            if (cont) TestHeartSound(9, 7);
            // 0x1D
            if (cont) TestBowelSound(13, 1);
            // Bowel indexes start at 1 because getBowelSoundName has no case 0; speaker 13 maps to
            // message 29 (0x1D).
            if (cont) TestBowelSound(13, 2);
            if (cont) TestBowelSound(13, 3);
            if (cont) TestBowelSound(13, 4);
            if (cont) TestBowelSound(13, 5);
            if (cont) TestBowelSound(13, 6);
            if (cont) TestBowelSound(13, 7);
            if (cont) TestBowelSound(13, 8);
            if (cont) TestBowelSound(13, 9);
            if (cont) TestBowelSound(13, 10);
            if (cont) TestBowelSound(13, 11);
            if (cont) TestBowelSound(13, 12);
            if (cont) TestBowelSound(13, 13);
        }

        private void InitSounds()
        {
            byte[] send = new byte[1];
            FrmMain.Instance.SetBreathRate(12);
            FrmMain.Instance.SetHeartRate(80);
            // init lung/heart sounds
            send[0] = 0;
            // Covers speaker indexes 0 to 12, which getSpeakerName gives as nine lung and four
            // heart speakers, sending sound 0 to each with a 50 ms pause between messages.
            for (byte i = 0; i <= 12; i++)
            {
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_SOUND, getSoundSig(i), send);
                System.Threading.Thread.Sleep(50);
            }
            // init lung/heart volume
            send[0] = 5;
            // Same 13 speakers, now through getVolSig, which maps index 0 to message 12 and index
            // 12 to message 28.
            for (byte i = 0; i <= 12; i++)
            {
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_SOUND, getVolSig(i), send);
                System.Threading.Thread.Sleep(50);
            }
            // init bowel volume
            send = new byte[1];
            // Only the single byte is used; volume 5 goes to the bowel speaker through
            // getVolSig(13), which is message 33.
            send[0] = 5;
            FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_SOUND, getVolSig(13), send);
            // init vocal & bp volume
            send[0] = 0;
            // Vocal (index 14, message 38) and BP arm (index 15, message 42) get volume 0; unlike
            // the loops, these two sends have no pause between them.
            FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_SOUND, getVolSig(14), send);
            FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_SOUND, getVolSig(15), send);
        }
        /// <summary>
        /// Sends the selection before it checks cont, then asks the operator; the answer can only
        /// lower m_result or, on Cancel, clear cont.
        /// </summary>
        private void TestHeartSound(byte spIdx, byte soundIdx)
        {
            byte[] data = new byte[1];
            data[0] = soundIdx;
            // The one data byte is the sound index, sent with the message id of the chosen
            // speaker.
            FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_SOUND, getSoundSig(spIdx), data);
            if (cont)
            {
                res = MessageBox.Show("Check sound on " + getSpeakerName(spIdx) + " speaker" +
                    System.Environment.NewLine + "The sound shall be " + getHeartSoundName(soundIdx) +
                    System.Environment.NewLine + System.Environment.NewLine + "Did test pass ?",
                    "Sound type test - " + getSpeakerName(spIdx), MessageBoxButtons.YesNoCancel);
                // user cancel
                if (res == DialogResult.Cancel)
                {
                    // Cancel stops all later steps and counts as a failure.
                    cont = false;
                    m_result = DialogResult.No;
                    return;
                }
                else if (res != DialogResult.Yes)
                {
                    // Any answer other than Yes or Cancel fails the test but lets the sequence go
                    // on.
                    m_result = DialogResult.No;
                }
            }
        }
        /// <summary>
        /// Same flow as TestHeartSound; only the names used in the prompt differ.
        /// </summary>
        private void TestLungSound(byte spIdx, byte soundIdx)
        {
            byte[] data = new byte[1];
            data[0] = soundIdx;
            FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_SOUND, getSoundSig(spIdx), data);
            if (cont)
            {
                res = MessageBox.Show("Check sound on " + getSpeakerName(spIdx) + " speaker" +
                    System.Environment.NewLine + "The sound shall be " + getLungSoundName(soundIdx) +
                    System.Environment.NewLine + System.Environment.NewLine + "Did test pass ?",
                    "Sound type test - " + getSpeakerName(spIdx), MessageBoxButtons.YesNoCancel);
                // user cancel
                if (res == DialogResult.Cancel)
                {
                    cont = false;
                    m_result = DialogResult.No;
                    return;
                }
                else if (res != DialogResult.Yes)
                {
                    m_result = DialogResult.No;
                }
            }
        }
        private void TestBowelSound(byte spIdx, byte soundIdx)
        {
            // Bowel selections carry three bytes instead of one.
            byte[] data = new byte[3];
            data[0] = soundIdx;
            data[1] = 1; // single sound
            data[2] = 10; // repeat every 10 sec
            FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_SOUND, getSoundSig(spIdx), data);
            if (cont)
            {
                res = MessageBox.Show("Check sound on " + getSpeakerName(spIdx) + " speaker" +
                    System.Environment.NewLine + "The sound shall be " + getBowelSoundName(soundIdx) +
                    " and shall be repeated every 10 sec" +
                    System.Environment.NewLine + System.Environment.NewLine + "Did test pass ?",
                    "Sound type test - " + getSpeakerName(spIdx), MessageBoxButtons.YesNoCancel);
                // user cancel
                if (res == DialogResult.Cancel)
                {
                    cont = false;
                    m_result = DialogResult.No;
                    return;
                }
                else if (res != DialogResult.Yes)
                {
                    m_result = DialogResult.No;
                }
            }
        }
        /// <summary>
        /// Read after construction; it is Yes only if every prompt shown was answered Yes.
        /// </summary>
        public DialogResult TestResult
        {
            get { return m_result; }
        }
        /// <summary>
        /// Speaker index lookup shared in meaning with getSoundSig and getVolSig: 0 to 8 are lung,
        /// 9 to 12 heart, 13 bowel, 14 vocal and 15 BP arm, and any other index gives an empty
        /// name.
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
        /// Used only for the prompt text, so an unknown index gives an empty name rather than an
        /// error.
        /// </summary>
        private string getHeartSoundName(byte idx)
        {
            switch (idx)
            {
                case 0:
                    return "Normal";
                case 1:
                    return "Systolic Murmur";
                case 2:
                    return "Diastolic Murmur";
                case 3:
                    return "Friction Rub";
                case 4:
                    return "Mitral valve Prolapse";
                case 5:
                    return "Aortic Stenosis";
                case 6:
                    return "Austin Flint Murmur";
                case 7:
                    return "OS70";
                default:
                    return "";
            }
        }
        private string getLungSoundName(byte idx)
        {
            switch (idx)
            {
                case 0:
                    return "Normal";
                case 1:
                    return "Crackles";
                case 2:
                    return "Gurgling Rhonchi";
                case 3:
                    return "Pneumonia";
                case 4:
                    return "Stridor";
                case 5:
                    return "Wheeses";
                case 6:
                    return "Pleural Rub";
                case 7:
                    return "Rhonchi";
                default:
                    return "";
            }
        }
        /// <summary>
        /// Starts at 1, so index 0 has no name.
        /// </summary>
        private string getBowelSoundName(byte idx)
        {
            switch (idx)
            {
                case 1:
                    return "Hypoactive";
                case 2:
                    return "Hyperactive";
                case 3:
                    return "Borborygmus";
                case 4:
                    return "Normal Bowel 20 Year Old";
                case 5:
                    return "Normal Bowel 60 Year Old";
                case 6:
                    return "Crohns Disease";
                case 7:
                    return "Diarrhea";
                case 8:
                    return "Hyperactive Bowel 16 Year Old";
                case 9:
                    return "Hypoactive Bowel Codeine";
                case 10:
                    return "Hypoactive Bowel Postop";
                case 11:
                    return "Hypoactive Bowel Preop";
                case 12:
                    return "Irritable Bowel Syndrome";
                case 13:
                    return "Ulcerative Colitis";
                default:
                    return "";
            }
        }
        /// <summary>
        /// Maps a speaker index to the message id that selects its sound: 0 to 8 give 3 to 11, 9 to
        /// 12 give 21 to 24, and 13 gives 29. Indexes 14 and 15 have no sound message here and,
        /// like any other index, yield 255.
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
                    return byte.MaxValue;
            }
        }
        /// <summary>
        /// Maps a speaker index to its volume message id: 0 to 8 give 12 to 20, 9 to 12 give 25 to
        /// 28, and 13, 14 and 15 give 33, 38 and 42; any other index yields 255.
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
                    return 33;
                case 14:
                    return 38;
                case 15:
                    return 42;
                default:
                    return byte.MaxValue;
            }
        }
    }
}
