/*
 * Runs an operator-judged check of the right and left convulsion outputs entirely inside the
 * constructor. For each side it sends the value 127, then 255, then an off step, each as a pair of
 * commands on the C_ARM signal. After each step a Yes/No/Cancel box asks the operator whether the
 * actuator behaved as the message describes. The fields m_result and cont carry the verdict and
 * the stop flag from step to step, and the caller reads the verdict through TestResult once
 * construction returns. The calling thread is blocked by the sleeps and dialogs for the whole run.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using LANVIVIA_BaseBoard_Test;
using Zalrevel.SimManSettings.Classes.Communication.Host;

namespace LANVIVIA_BaseBoard_Test
{
    internal class test_Convulsion
    {
        /// <summary>
        /// The six steps run right side first, then left, in a fixed order. Once a Cancel has
        /// cleared cont, every later step is skipped, so a Cancel on the first dialog leaves the
        /// other five unrun and goes straight to the cleanup below.
        /// </summary>
        public test_Convulsion()
        {
            cont = true;
            // The verdict starts as a pass and the steps can only lower it to No, so one failed or
            // cancelled step fails the whole test whatever the later answers.
            m_result = DialogResult.Yes;
            if (cont)
            {
                TestConvulsionR127();
            }
            if (cont)
            {
                TestConvulsionR255();
            }
            if (cont)
            {
                TestConvulsionR0();
            }
            if (cont)
            {
                TestConvulsionL127();
            }
            if (cont)
            {
                TestConvulsionL255();
            }
            if (cont)
            {
                TestConvulsionL0();
            }
            // A Cancel may have stopped the checks with an actuator running: both sides are turned
            // off.
            if (!cont)
            {
                byte[] data = new byte[1];
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_ARM, 0x05, data);
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_ARM, 0x02, data);
            }
        }

        /// <summary>
        /// Sends command 0x06 and then 0x04 on the C_ARM signal, both carrying the single byte 127,
        /// 50 ms apart, and lets a further second pass before the dialog appears.
        /// </summary>
        private void TestConvulsionR127()
        {
            byte[] data = new byte[1];
            data[0] = 127;

            FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_ARM, 0x06, data);
            Thread.Sleep(50);
            FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_ARM, 0x04, data);
            Thread.Sleep(1000);
            
            res = MessageBox.Show("Right convulsion shall now have half strength." + Environment.NewLine +
                                  Environment.NewLine + "Did test pass ?",
                                  "Convulsion test - Right half strength", MessageBoxButtons.YesNoCancel);
            // Cancel both fails the test and stops the sequence, No fails it but lets the next
            // step run, and Yes leaves the verdict unchanged. Closing a Yes/No/Cancel box with its
            // title-bar button also returns Cancel.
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

        /// <summary>
        /// Uses the same right-side command pair as the half-strength step but with the byte 255;
        /// only the dialog wording differs otherwise.
        /// </summary>
        private void TestConvulsionR255()
        {
            byte[] data = new byte[1];
            data[0] = 255;

            FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_ARM, 0x06, data);
            Thread.Sleep(50);
            FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_ARM, 0x04, data);
            Thread.Sleep(1000);

            res = MessageBox.Show("Right convulsion shall now have full strength." + Environment.NewLine +
                                  Environment.NewLine + "Did test pass ?",
                                  "Convulsion test - Right full strength", MessageBoxButtons.YesNoCancel);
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

        /// <summary>
        /// The value byte is 255, as in the full-strength step, but the second command is 0x05
        /// instead of 0x04, the same code the cancel cleanup sends.
        /// </summary>
        private void TestConvulsionR0()
        {
            // Maximize strength, but turn convulsions off
            byte[] data = new byte[1];
            data[0] = 255;

            FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_ARM, 0x06, data);
            Thread.Sleep(50);
            FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_ARM, 0x05, data);
            Thread.Sleep(1000);

            res = MessageBox.Show("Right convulsion shall now be off." + Environment.NewLine +
                                  Environment.NewLine + "Did test pass ?",
                                  "Convulsion test - Right off", MessageBoxButtons.YesNoCancel);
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

        /// <summary>
        /// Left-side counterpart of the right half-strength step: the pair is 0x03 then 0x01
        /// instead of 0x06 then 0x04, with the same byte, timing and answer handling.
        /// </summary>
        private void TestConvulsionL127()
        {
            byte[] data = new byte[1];
            data[0] = 127;

            FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_ARM, 0x03, data);
            Thread.Sleep(50);
            FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_ARM, 0x01, data);
            Thread.Sleep(1000);

            res = MessageBox.Show("Left convulsion shall now have half strength." + Environment.NewLine +
                                  Environment.NewLine + "Did test pass ?",
                                  "Convulsion test - Left half strength", MessageBoxButtons.YesNoCancel);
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

        private void TestConvulsionL255()
        {
            byte[] data = new byte[1];
            data[0] = 255;

            FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_ARM, 0x03, data);
            Thread.Sleep(50);
            FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_ARM, 0x01, data);
            Thread.Sleep(1000);

            res = MessageBox.Show("Left convulsion shall now have full strength." + Environment.NewLine +
                                  Environment.NewLine + "Did test pass ?",
                                  "Convulsion test - Left full strength", MessageBoxButtons.YesNoCancel);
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

        /// <summary>
        /// The second command here is 0x02, the other code the cancel cleanup sends. When no Cancel
        /// occurs, both sides have had their off step by the end and the constructor sends nothing
        /// further.
        /// </summary>
        private void TestConvulsionL0()
        {
            // Maximize strength, but turn convulsions off
            byte[] data = new byte[1];
            data[0] = 255;

            FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_ARM, 0x03, data);
            Thread.Sleep(50);
            FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_ARM, 0x02, data);
            Thread.Sleep(1000);

            res = MessageBox.Show("Left convulsion shall now be off."     + Environment.NewLine + 
                                  Environment.NewLine + "Did test pass ?", 
                                  "Convulsion test - Left off", MessageBoxButtons.YesNoCancel);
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


        /// <summary>
        /// Yes only if all six steps ran and each was answered Yes, because a Cancel also sets No.
        /// </summary>
        public DialogResult TestResult
        {
            get
            {
                return m_result;
            }
        }
        private DialogResult m_result;
        /// <summary>
        /// Cleared only by a Cancel answer, after which every remaining step is skipped.
        /// </summary>
        private bool cont;
        /// <summary>
        /// Each step overwrites this before reading it, so no answer carries over between steps.
        /// </summary>
        private DialogResult res;
    }
}
