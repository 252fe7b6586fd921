/*
 * Runs an operator-guided pulse check over thirteen sites, then a heart-rate check on one site.
 * For each site index, three parallel switches supply a display name, a signal number and a live
 * palpation flag. The code sends manual strength settings (full, weak, absent) through the main
 * form's communication handler. It asks the operator to judge each one while also reading the
 * site's palpation state. The constructor sets the heart rate to 80 beforehand and back to 80
 * afterwards, and a Cancel answer anywhere clears the shared cont flag, which skips every later
 * stage and site.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using ZalrevelSimulatorAPI;
using Common;
using Zalrevel.SimManSettings.Classes.Communication.Host;

namespace LANVIVIA_BaseBoard_Test
{
    class test_pulses
    {
        /// <summary>
        /// Starts as Yes and can only be set to No, so TestResult is Yes only if no stage failed.
        /// </summary>
        DialogResult m_result;
        /// <summary>
        /// Shared by TestPulse and TestPulseRate. Once Cancel clears it, the remaining stages of
        /// the current site and all later sites are skipped.
        /// </summary>
        Boolean cont;
        const byte NO_PULSES = 13;
        /// <summary>
        /// Holds the latest Yes/No/Cancel answer.
        /// </summary>
        DialogResult res;

        public test_pulses()
        {
            cont = true;
            m_result = DialogResult.Yes;

            // Set before any site is tested, so every strength stage is judged at the same rate.
            FrmMain.Instance.SetHeartRate(80);

            // Site indexes run from 0 to 12. Each index must mean the same site in getPulsename,
            // getPulseSig and getPulsePalp.
            if (cont)
                TestPulse(0);

            if (cont)
                TestPulse(1);

            if (cont)
                TestPulse(2);

            if (cont)
                TestPulse(3);

            if (cont)
                TestPulse(4);

            if (cont)
                TestPulse(5);

            if (cont)
                TestPulse(6);

            if (cont)
                TestPulse(7);

            if (cont)
                TestPulse(8);

            if (cont)
                TestPulse(9);

            if (cont)
                TestPulse(10);

            if (cont)
                TestPulse(11);

            if (cont)
                TestPulse(12);

            // Only index 0 gets the rate test. The call after it sets the rate back to 80 whether
            // or not the run was cancelled.
            if (cont)
                TestPulseRate(0);


            //Back to normal
            FrmMain.Instance.SetHeartRate(80);
        }

        /// <summary>
        /// Each site goes through a pre-check and then three stages in fixed order: strength 2
        /// (full), 1 (weak) and 0 (absent), matching the prompt wording.
        /// </summary>
        private void TestPulse(byte idx)
        {
            // Payload layout: byte 0 is the site's signal number and byte 1 is the strength level.
            byte[] b = new byte[2];

            // The pre-check runs before anything is sent, and the site must not report palpated. A
            // failure here sets No but does not stop the stages that follow.
            if(getPulsePalp(idx) == true)
            {
                m_result = DialogResult.No;
                MessageBox.Show("Pulse is palpated" + System.Environment.NewLine + Environment.NewLine + 
                        "Should be not palpated", "Pulse test - " + getPulsename(idx), MessageBoxButtons.OK);

            }

            if(cont)
            {
                // For index 2 this sends {5, 2}, meaning signal 5 at strength 2, which the prompt
                // calls full.
                b[0] = getPulseSig(idx);
                b[1] = 2;

                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_PULSE, (byte)T_PULSE.M_MANUAL_PULSESTR_SETTING, b);
                MessageBox.Show("Check strength on " + getPulsename(idx) + System.Environment.NewLine + "The pulse strength shall be full" + System.Environment.NewLine + Environment.NewLine +
                            "Click OK to start test", "Pulse test - " + getPulsename(idx), MessageBoxButtons.OK);
                // The first dialog tells the operator what to check; this second one collects the
                // verdict.
                res = MessageBox.Show("Did test pass ?", "Pulse test - " + getPulsename(idx), MessageBoxButtons.YesNoCancel);

                // Checks run in the order Cancel, palpation, answer. Cancel stops everything.
                // Otherwise a false palpation reading fails the stage without looking at the
                // answer, and only when the site reports palpated does a non-Yes answer fail it.
                if (res == DialogResult.Cancel)
                {
                    cont = false;
                    m_result = DialogResult.No;
                }
                else if (getPulsePalp(idx) == false)
                {
                    MessageBox.Show("Pulse is not palpated" + System.Environment.NewLine + Environment.NewLine +
                        "Should be palpated", "Pulse test - " + getPulsename(idx), MessageBoxButtons.OK);
                    m_result = DialogResult.No;

                }
                else if (res != DialogResult.Yes)
                {
                    m_result = DialogResult.No;
                }
            }

            if(cont)
            {
                b[0] = getPulseSig(idx);
                // Weak stage: same payload layout with strength 1.
                b[1] = 1;

                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_PULSE, (byte)T_PULSE.M_MANUAL_PULSESTR_SETTING, b);
                MessageBox.Show("Check strength on " + getPulsename(idx) + System.Environment.NewLine + "The pulse strength shall be weak" + System.Environment.NewLine + Environment.NewLine +
                            "Click OK to start test", "Pulse test - " + getPulsename(idx), MessageBoxButtons.OK);
                res = MessageBox.Show("Did test pass ?", "Pulse test - " + getPulsename(idx), MessageBoxButtons.YesNoCancel);

                if (res == DialogResult.Cancel)
                {
                    cont = false;
                    m_result = DialogResult.No;
                }
                else if (getPulsePalp(idx) == false)
                {
                    MessageBox.Show("Pulse is not palpated" + System.Environment.NewLine + Environment.NewLine +
                        "Should be palpated", "Pulse test - " + getPulsename(idx), MessageBoxButtons.OK);
                    m_result = DialogResult.No;

                }
                else if (res != DialogResult.Yes)
                {
                    m_result = DialogResult.No;
                }
            }


            if(cont)
            {
                b[0] = getPulseSig(idx);
                // Absent stage uses strength 0. The palpation check is the same as in the other
                // two stages.
                b[1] = 0;

                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_PULSE, (byte)T_PULSE.M_MANUAL_PULSESTR_SETTING, b);
                MessageBox.Show("Check strength on " + getPulsename(idx) + System.Environment.NewLine + "The pulse strength shall be absent" + System.Environment.NewLine + Environment.NewLine +
                            "Click OK to start test", "Pulse test - " + getPulsename(idx), MessageBoxButtons.OK);
                res = MessageBox.Show("Did test pass ?", "Pulse test - " + getPulsename(idx), MessageBoxButtons.YesNoCancel);

                if (res == DialogResult.Cancel)
                {
                    cont = false;
                    m_result = DialogResult.No;
                    return;
                }
                else if (getPulsePalp(idx) == false)
                {
                    MessageBox.Show("Pulse is not palpated" + System.Environment.NewLine + Environment.NewLine +
                        "Should be palpated", "Pulse test - " + getPulsename(idx), MessageBoxButtons.OK);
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
        /// Called only for index 0, after its strength stages, so the site is at strength 0 if all
        /// three ran. It is set back to 2 here and then judged at heart rates 95, 135, 265 and 320
        /// in turn.
        /// </summary>
        private void TestPulseRate(byte idx)
        {
            byte[] b = new byte[2];


            //send back to normal again
            b[0] = getPulseSig(idx);
            b[1] = 2;

            // This send happens before cont is checked, but the caller only enters this method
            // when cont is true.
            FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_PULSE, (byte)T_PULSE.M_MANUAL_PULSESTR_SETTING, b);

            if (cont)
            {
                // Each rate step asks one Yes/No/Cancel question and does not read the palpation
                // state.
                FrmMain.Instance.SetHeartRate(95);

                res = MessageBox.Show("Check strength on " + getPulsename(idx) + System.Environment.NewLine + "The pulse strength shall be full" + System.Environment.NewLine + Environment.NewLine +
                            "Did test pass ?", "Pulse test - " + getPulsename(idx) + "Pulse rate 95", MessageBoxButtons.YesNoCancel);

                if (res == DialogResult.Cancel)
                {
                    cont = false;
                    m_result = DialogResult.No;
                }
                else if (res != DialogResult.Yes)
                {
                    m_result = DialogResult.No;
                }
            }

            if (cont)
            {
                FrmMain.Instance.SetHeartRate(135);

                res = MessageBox.Show("Check strength on " + getPulsename(idx) + System.Environment.NewLine + "The pulse strength shall be full" + System.Environment.NewLine + Environment.NewLine +
                            "Did test pass ?", "Pulse test - " + getPulsename(idx) + "Pulse rate 135", MessageBoxButtons.YesNoCancel);

                if (res == DialogResult.Cancel)
                {
                    cont = false;
                    m_result = DialogResult.No;
                }
                else if (res != DialogResult.Yes)
                {
                    m_result = DialogResult.No;
                }
            }

            if (cont)
            {
                FrmMain.Instance.SetHeartRate(265);

                res = MessageBox.Show("Check strength on " + getPulsename(idx) + System.Environment.NewLine + "The pulse strength shall be full" + System.Environment.NewLine + Environment.NewLine +
                            "Did test pass ?", "Pulse test - " + getPulsename(idx) + "Pulse rate 265", MessageBoxButtons.YesNoCancel);

                if (res == DialogResult.Cancel)
                {
                    cont = false;
                    m_result = DialogResult.No;
                }
                else if (res != DialogResult.Yes)
                {
                    m_result = DialogResult.No;
                }
            }

            if (cont)
            {
                // This is the last rate step; afterwards the constructor restores the rate to 80.
                FrmMain.Instance.SetHeartRate(320);

                res = MessageBox.Show("Check strength on " + getPulsename(idx) + System.Environment.NewLine + "The pulse strength shall be full" + System.Environment.NewLine + Environment.NewLine +
                            "Did test pass ?", "Pulse test - " + getPulsename(idx) + "Pulse rate 320", MessageBoxButtons.YesNoCancel);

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
        /// Read after the constructor returns.
        /// </summary>
        public DialogResult TestResult
        {
            get { return m_result; }
        }

        /// <summary>
        /// Maps a site index to the name shown in prompt text and titles. An index above 12 gives
        /// an empty string.
        /// </summary>
        private string getPulsename(byte idx)
        {
            switch (idx)
            {
                case 0:
                    return "Left Carotid";
                case 1:
                    return "Right Carotid";
                case 2:
                    return "Left Radial";
                case 3:
                    return "Left Brachial";
                case 4:
                    return "Left Femoral";
                case 5:
                    return "Right Femoral";
                case 6:
                    return "Left Dorsalis";
                case 7:
                    return "Left Posterior tibial";
                case 8:
                    return "Left Popliteal";
                case 9:
                    return "Right Popliteal";
                case 10:
                    return "Right Dorsalis";
                case 11:
                    return "Right Posterior tibial";
                case 12:
                    return "Right Radial";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Maps a site index to the signal number sent in payload byte 0. The numbering differs
        /// from the index order, for example index 0 gives 1, index 1 gives 0 and index 12 gives 9.
        /// An unknown index gives 0xff.
        /// </summary>
        private byte getPulseSig(byte idx)
        {
            switch(idx)
            {
                case 0:
                    return 1;
                case 1:
                    return 0;
                case 2:
                    return 5;
                case 3:
                    return 4;
                case 4:
                    return 3;
                case 5:
                    return 2;
                case 6:
                    return 6;
                case 7:
                    return 7;
                case 8:
                    return 8;
                case 9:
                    return 10;
                case 10:
                    return 12;
                case 11:
                    return 11;
                case 12:
                    return 9;
                default:
                    return 0xff;
            }
        }

        /// <summary>
        /// Reads the site's palpation flag from the main form's pulse state at the moment of the
        /// call, so each check sees the current value. An unknown index gives false, which the
        /// stage checks treat as not palpated.
        /// </summary>
        private bool getPulsePalp(byte idx)
        {
            switch(idx)
            {
                case 0:
                    return FrmMain.Instance.PulseState.lCarPalpated;
                case 1:
                    return FrmMain.Instance.PulseState.rCarPalpated;
                case 2:
                    return FrmMain.Instance.PulseState.lRadPalpated;
                case 3:
                    return FrmMain.Instance.PulseState.lBraPalpated;
                case 4:
                    return FrmMain.Instance.PulseState.lFemPalpated;
                case 5:
                    return FrmMain.Instance.PulseState.rFemPalpated;
                case 6:
                    return FrmMain.Instance.PulseState.lDorPalpated;
                case 7:
                    return FrmMain.Instance.PulseState.lPosPalpated;
                case 8:
                    return FrmMain.Instance.PulseState.lPopPalpated;
                case 9:
                    return FrmMain.Instance.PulseState.rPopPalpated;
                case 10:
                    return FrmMain.Instance.PulseState.rDorPalpated;
                case 11:
                    return FrmMain.Instance.PulseState.rPosPalpated;
                case 12:
                    return FrmMain.Instance.PulseState.rRadPalpated;
                default:
                    return false;

            }
        }

    }
}
