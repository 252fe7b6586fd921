/*
 * Runs an operator-guided head check. Three cyanosis intensities are commanded and judged by eye,
 * then the neck tilt and jaw thrust sensors are read at prompted positions. Commands go out
 * through the main form's communication handler as a signal byte, a message-type byte and a
 * one-byte payload. Sensor values are read from properties on the same singleton. All steps run
 * from the constructor, and TestResult gives the verdict afterwards; only the cyanosis steps offer
 * Cancel, which skips the steps after it.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using ZalrevelSimulatorAPI;
using Common;
using System.Threading;
using Zalrevel.SimManSettings.Classes.Communication.Host;

namespace LANVIVIA_BaseBoard_Test
{
    class test_headFunctions
    {
        /// <summary>
        /// Starts as Yes. Any failed or cancelled step sets it to No for good.
        /// </summary>
        DialogResult m_result;
        /// <summary>
        /// Cleared only by Cancel in a cyanosis step. The neck tilt and jaw thrust steps never
        /// clear it, so once reached they both run.
        /// </summary>
        Boolean cont;
        /// <summary>
        /// Holds the last Yes/No/Cancel answer and is shared by the three cyanosis steps.
        /// </summary>
        DialogResult res;

        /// <summary>
        /// Intensity goes half, full, then zero, so cyanosis is left at zero before the sensor
        /// steps begin.
        /// </summary>
        public test_headFunctions()
        {
            cont = true;
            m_result = DialogResult.Yes;

            if(cont)
                TestCyanosis50();

            if(cont)
                TestCyanosis100();

            if(cont)
                TestCyanosis0();

            
            if(cont)
                TestNeckTilt();


            if(cont)
                TestJawThrust();
        }

        private void TestCyanosis50()
        {
            byte[] b = new byte[1];

            // The strength is a single payload byte; 50 and 100 are the values used here for half
            // and full.
            b[0] = 50;

            FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_MOUTH, (byte)T_MOUTH_TYPES.M_SET_BLUELIP_STRENGTH, b);
            // Blocks the calling thread for one second between sending the command and asking the
            // operator.
            Thread.Sleep(1000);
            res = MessageBox.Show("Cyanosis shall now have half intensity." + System.Environment.NewLine + Environment.NewLine +
                "Did test pass ?", "Head test - Cyanosis half intensity", MessageBoxButtons.YesNoCancel);

            // Cancel both fails the test and skips every later step. No fails it but lets the
            // sequence go on.
            if (res == DialogResult.Cancel)
            {
                cont = false;
                m_result = DialogResult.No;
            }
            else if(res != DialogResult.Yes)
            {
                m_result = DialogResult.No;
            }
        }
        
        private void TestCyanosis100()
        {
            byte[] b = new byte[1];

            b[0] = 100;

            FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_MOUTH, (byte)T_MOUTH_TYPES.M_SET_BLUELIP_STRENGTH, b);
            Thread.Sleep(1000);
            res = MessageBox.Show("Cyanosis shall now have full intensity." + System.Environment.NewLine + Environment.NewLine +
                "Did test pass ?", "Head test - Cyanosis full intensity", MessageBoxButtons.YesNoCancel);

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

        private void TestCyanosis0()
        {
            byte[] b = new byte[1];

            b[0] = 0;

            FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_MOUTH, (byte)T_MOUTH_TYPES.M_SET_BLUELIP_STRENGTH, b);
            Thread.Sleep(1000);
            res = MessageBox.Show("Cyanosis shall now have zero intensity." + System.Environment.NewLine + Environment.NewLine +
                "Did test pass ?", "Head test - Cyanosis zero intensity", MessageBoxButtons.YesNoCancel);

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

        private void TestNeckTilt()
        {
            ushort val;
            byte[] b = new byte[1];

            MessageBox.Show("Move head as much forward as possible." + System.Environment.NewLine + Environment.NewLine +
                            "Click OK when done", "Head test - Neck tilt", MessageBoxButtons.OK);
            Thread.Sleep(1000);

            // With the head fully forward, the reading must be at least 90: 89 fails and 90
            // passes.
            val = FrmMain.Instance.Necktilt;
            if (val < 90)
            {
                MessageBox.Show("Test failed." + System.Environment.NewLine + "Neck tilt value when head at max forward position: " + val
                               , "Head test - Neck tilt", MessageBoxButtons.OK);
                m_result = DialogResult.No;
            }

            // The backward check runs even if the forward one failed, so both readings can be
            // reported.
            MessageBox.Show("Move head as much backwards as possible." + System.Environment.NewLine + Environment.NewLine +
                            "Click OK when done", "Head test - Neck tilt", MessageBoxButtons.OK);
            Thread.Sleep(1000);

            val = FrmMain.Instance.Necktilt;
            // With the head fully back, the reading must be at most 10.
            if (val > 10)
            {
                MessageBox.Show("Test failed." + System.Environment.NewLine + "Neck tilt value when head at max backward position: " + val
                               , "Head test - Neck tilt", MessageBoxButtons.OK);
                m_result = DialogResult.No;
            }
        }

        private void TestJawThrust()
        {
            ushort val;
            byte[] b = new byte[1];
            
            // This first reading is taken with no prompt, so the jaw must already be released when
            // this step starts.
            val = FrmMain.Instance.Jawthrust;
            // Any reading other than 0 counts as a failure here.
            if (val != 0)
            {
                MessageBox.Show("Test failed." + System.Environment.NewLine + "Jaw thrust value when jaw released: " + val
                               , "Head test - Jaw thrust", MessageBoxButtons.OK);
                m_result = DialogResult.No;
            }

            MessageBox.Show("Apply jaw thrust." + System.Environment.NewLine + Environment.NewLine +
                            "Click OK when done", "Head test - Jaw thrust", MessageBoxButtons.OK);

            val = FrmMain.Instance.Jawthrust;
            // After the prompt, any nonzero reading passes and only 0 fails.
            if (val == 0)
            {
                MessageBox.Show("Test failed." + System.Environment.NewLine + "Jaw thrust value when jaw thrust: " + val
                               , "Head test - Jaw thrust", MessageBoxButtons.OK);
                m_result = DialogResult.No;
            }
        }

        /// <summary>
        /// Yes only if every step passed and no Cancel was chosen.
        /// </summary>
        public DialogResult TestResult
        {
            get { return m_result; }
        }
    }
}
