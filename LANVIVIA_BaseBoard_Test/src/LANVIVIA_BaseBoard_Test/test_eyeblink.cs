/*
 * Runs seven operator-judged eyelid blink tests inside the constructor. Each test sends eyelid
 * requests on the C_EYE signal through the main form's communication handler, then asks the
 * operator whether the eyelids moved as described. A single two-byte buffer, data_o, is reused for
 * every request: byte 0 selects the eye and byte 1 the displacement, and some tests rely on what
 * earlier ones left in it. A Cancel answer skips all remaining tests, while any answer other than
 * Yes fails the verdict, which the caller reads through TestResult or the public m_result field. A
 * final set request for both eyes is sent whether or not the sequence was cancelled.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using LANVIVIA_BaseBoard_Test;
using Zalrevel.SimManSettings.Classes.Communication.Host;

namespace LANVIVIA_BaseBoard_Test
{
    class test_eyeblink
    {
        /// <summary>
        /// Each test blocks for about six seconds: one second to settle after the set requests,
        /// then five blink requests one second apart, before the answer box appears.
        /// </summary>
        public test_eyeblink()
        {
            m_result = DialogResult.Yes;
            // Cleared only by a Cancel answer. Every later test checks it, but the pause and reset
            // at the end do not.
            bool Continue = true;
            DialogResult res;

            // Byte 0 carries the eye selector and byte 1 the displacement for set-eyelid requests.
            // Blink requests are sent with the same two bytes exactly as they stand.
            byte[] data_o = new byte[2];

            MessageBox.Show("Both eyelids shall blink 5 times fully open -> closed -> fully open." +
                            Environment.NewLine + Environment.NewLine +
                            "Click OK to start test",
                            "Eyelid blink test - Normal blink, both eyes", MessageBoxButtons.OK);

            // Both eyelids are set open first. The second byte stays OPEN through the second and
            // third tests, which send no set request of their own.
            data_o[0] = (byte)(FrmMain.EYELID_Eye.BOTH);
            data_o[1] = (byte)(FrmMain.EYELID_Displacement.OPEN);
            FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_EYE, (byte)FrmMain.EYELID_ISC.REQ_SET_EYELID, data_o);
            Thread.Sleep(1000);
            // Sends five blink requests one second apart, matching the five blinks the prompt
            // announced.
            for (int i = 0; i < 5; i++)
            {
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_EYE, (byte)FrmMain.EYELID_ISC.REQ_SET_BLINK, data_o);
                Thread.Sleep(1000);
            }

            res = MessageBox.Show("Did test pass ?",
                                  "Eyelid blink test - Normal blink, both eyes", MessageBoxButtons.YesNoCancel);

            // Cancel fails the test and stops the sequence, No fails it but lets the next test
            // run, and Yes leaves the verdict unchanged, so the verdict can only move from Yes to
            // No. Closing the box with its title-bar button also yields Cancel.
            switch (res)
            {
                case DialogResult.Cancel:
                    Continue = false;
                    m_result = DialogResult.No;
                    break;
                default:
                    if (res != DialogResult.Yes)
                        m_result = DialogResult.No;
                    break;
            }
            if (Continue)
            {
                // Second test
                MessageBox.Show("Left eyelid shall blink 5 times fully open -> closed -> fully open." +
                                Environment.NewLine +
                                "Right eyelid shall remain open" + Environment.NewLine + Environment.NewLine +
                                "Click OK to start test",
                                "Eyelid blink test - Normal blink, left only", MessageBoxButtons.OK);
                // Only the eye byte changes here. The expectation that the right eyelid stays open
                // rests on the open setting sent at the start of the first test.
                data_o[0] = (byte)(FrmMain.EYELID_Eye.LEFT);
                Thread.Sleep(1000);
                for (int i = 0; i < 5; i++)
                {
                    FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_EYE, (byte)FrmMain.EYELID_ISC.REQ_SET_BLINK, data_o);
                    Thread.Sleep(1000);
                }
                res = MessageBox.Show("Did test pass ?",
                                      "Eyelid blink test - Normal blink, left only", MessageBoxButtons.YesNoCancel);
                switch (res)
                {
                    case DialogResult.Cancel:
                        Continue = false;
                        m_result = DialogResult.No;
                        break;
                    default:
                        if (res != DialogResult.Yes)
                            m_result = DialogResult.No;
                        break;
                }
            }
            if (Continue)
            {
                // Third test
                MessageBox.Show("Right eyelid shall blink 5 times fully open -> closed -> fully open." +
                                Environment.NewLine +
                                "Left eyelid shall remain open" + Environment.NewLine + Environment.NewLine +
                                "Click OK to start test",
                                "Eyelid blink test - Normal blink, right only", MessageBoxButtons.OK);
                // Same as the left-only test, with the selector switched to the right eye and no
                // new set request.
                data_o[0] = (byte)(FrmMain.EYELID_Eye.RIGHT);
                Thread.Sleep(1000);
                for (int i = 0; i < 5; i++)
                {
                    FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_EYE, (byte)FrmMain.EYELID_ISC.REQ_SET_BLINK, data_o);
                    Thread.Sleep(1000);
                }
                res = MessageBox.Show("Did test pass ?",
                                      "Eyelid blink test - Normal blink, right only", MessageBoxButtons.YesNoCancel);
                switch (res)
                {
                    case DialogResult.Cancel:
                        Continue = false;
                        m_result = DialogResult.No;
                        break;
                    default:
                        if (res != DialogResult.Yes)
                            m_result = DialogResult.No;
                        break;
                }
            }
            if (Continue)
            {
                // Fourth test
                MessageBox.Show("Left eyelid shall blink 5 times partially open -> closed -> partially open." +
                                Environment.NewLine +
                                "Right eyelid shall blink 5 times fully open -> closed -> fully open" + Environment.NewLine + Environment.NewLine +
                                "Click OK to start test",
                                "Eyelid blink test - Normal blink right, half blink left", MessageBoxButtons.OK);
                // From here on, each test sets both eyes' resting positions itself, left then
                // right, before blinking both together, so it does not depend on the positions the
                // previous test left behind. For example, the fifth test must send LEFT with OPEN
                // because this test leaves the left eyelid at HALF.
                data_o[0] = (byte)(FrmMain.EYELID_Eye.LEFT);
                data_o[1] = (byte)(FrmMain.EYELID_Displacement.HALF);
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_EYE, (byte)FrmMain.EYELID_ISC.REQ_SET_EYELID, data_o);
                data_o[0] = (byte)(FrmMain.EYELID_Eye.RIGHT);
                data_o[1] = (byte)(FrmMain.EYELID_Displacement.OPEN);
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_EYE, (byte)FrmMain.EYELID_ISC.REQ_SET_EYELID, data_o);
                // The selector goes back to BOTH after the two set requests, so the blink requests
                // target both eyes while the second byte still holds the right eye's displacement
                // from the line above, here OPEN.
                data_o[0] = (byte)(FrmMain.EYELID_Eye.BOTH);
                Thread.Sleep(1000);
                for (int i = 0; i < 5; i++)
                {
                    FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_EYE, (byte)FrmMain.EYELID_ISC.REQ_SET_BLINK, data_o);
                    Thread.Sleep(1000);
                }
                res = MessageBox.Show("Did test pass ?",
                                      "Eyelid blink test - Normal blink right, half blink left", MessageBoxButtons.YesNoCancel);
                switch (res)
                {
                    case DialogResult.Cancel:
                        Continue = false;
                        m_result = DialogResult.No;
                        break;
                    default:
                        if (res != DialogResult.Yes)
                            m_result = DialogResult.No;
                        break;
                }
            }
            if (Continue)
            {
                // Fifth test
                MessageBox.Show("Right eyelid shall blink 5 times partially open -> closed -> partially open." +
                                Environment.NewLine +
                                "Left eyelid shall blink 5 times fully open -> closed -> fully open" + Environment.NewLine + Environment.NewLine +
                                "Click OK to start test",
                                "Eyelid blink test - Normal blink left, half blink right", MessageBoxButtons.OK);
                // Mirror of the fourth test: left is reopened to OPEN and right set to HALF. The
                // blink requests again go to both eyes, now carrying HALF in the second byte.
                data_o[0] = (byte)(FrmMain.EYELID_Eye.LEFT);
                data_o[1] = (byte)(FrmMain.EYELID_Displacement.OPEN);
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_EYE, (byte)FrmMain.EYELID_ISC.REQ_SET_EYELID, data_o);
                data_o[0] = (byte)(FrmMain.EYELID_Eye.RIGHT);
                data_o[1] = (byte)(FrmMain.EYELID_Displacement.HALF);
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_EYE, (byte)FrmMain.EYELID_ISC.REQ_SET_EYELID, data_o);
                data_o[0] = (byte)(FrmMain.EYELID_Eye.BOTH);
                Thread.Sleep(1000);
                for (int i = 0; i < 5; i++)
                {
                    FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_EYE, (byte)FrmMain.EYELID_ISC.REQ_SET_BLINK, data_o);
                    Thread.Sleep(1000);
                }
                res = MessageBox.Show("Did test pass ?",
                                      "Eyelid blink test - Normal blink left, half blink right", MessageBoxButtons.YesNoCancel);
                switch (res)
                {
                    case DialogResult.Cancel:
                        Continue = false;
                        m_result = DialogResult.No;
                        break;
                    default:
                        if (res != DialogResult.Yes)
                            m_result = DialogResult.No;
                        break;
                }
            }
            if (Continue)
            {
                // Sixth test
                MessageBox.Show("Left eyelid shall blink 5 times partially open -> closed -> partially open." +
                                Environment.NewLine +
                                "Right eyelid shall remain closed" + Environment.NewLine + Environment.NewLine +
                                "Click OK to start test",
                                "Eyelid blink test - Half blink left, right closed", MessageBoxButtons.OK);
                // Left is set half-open and right CLOSED. Per the prompt, the right eyelid should
                // stay shut even though blink requests are addressed to both eyes.
                data_o[0] = (byte)(FrmMain.EYELID_Eye.LEFT);
                data_o[1] = (byte)(FrmMain.EYELID_Displacement.HALF);
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_EYE, (byte)FrmMain.EYELID_ISC.REQ_SET_EYELID, data_o);
                data_o[0] = (byte)(FrmMain.EYELID_Eye.RIGHT);
                data_o[1] = (byte)(FrmMain.EYELID_Displacement.CLOSED);
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_EYE, (byte)FrmMain.EYELID_ISC.REQ_SET_EYELID, data_o);
                data_o[0] = (byte)(FrmMain.EYELID_Eye.BOTH);
                Thread.Sleep(1000);
                for (int i = 0; i < 5; i++)
                {
                    FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_EYE, (byte)FrmMain.EYELID_ISC.REQ_SET_BLINK, data_o);
                    Thread.Sleep(1000);
                }
                res = MessageBox.Show("Did test pass ?",
                                      "Eyelid blink test - Half blink left, right closed", MessageBoxButtons.YesNoCancel);
                switch (res)
                {
                    case DialogResult.Cancel:
                        Continue = false;
                        m_result = DialogResult.No;
                        break;
                    default:
                        if (res != DialogResult.Yes)
                            m_result = DialogResult.No;
                        break;
                }
            }
            if (Continue)
            {
                // Seventh test
                MessageBox.Show("Right eyelid shall blink 5 times partially open -> closed -> partially open." +
                                Environment.NewLine +
                                "Left eyelid shall remain closed" + Environment.NewLine + Environment.NewLine +
                                "Click OK to start test",
                                "Eyelid blink test - Half blink right, left closed", MessageBoxButtons.OK);
                // Mirror of the sixth test: left CLOSED and right HALF, with the blink requests
                // carrying HALF in the second byte.
                data_o[0] = (byte)(FrmMain.EYELID_Eye.LEFT);
                data_o[1] = (byte)(FrmMain.EYELID_Displacement.CLOSED);
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_EYE, (byte)FrmMain.EYELID_ISC.REQ_SET_EYELID, data_o);
                data_o[0] = (byte)(FrmMain.EYELID_Eye.RIGHT);
                data_o[1] = (byte)(FrmMain.EYELID_Displacement.HALF);
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_EYE, (byte)FrmMain.EYELID_ISC.REQ_SET_EYELID, data_o);
                data_o[0] = (byte)(FrmMain.EYELID_Eye.BOTH);
                Thread.Sleep(1000);
                for (int i = 0; i < 5; i++)
                {
                    FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_EYE, (byte)FrmMain.EYELID_ISC.REQ_SET_BLINK, data_o);
                    Thread.Sleep(1000);
                }
                res = MessageBox.Show("Did test pass ?",
                                      "Eyelid blink test - Half blink right, left closed", MessageBoxButtons.YesNoCancel);
                switch (res)
                {
                    case DialogResult.Cancel:
                        Continue = false;
                        m_result = DialogResult.No;
                        break;
                    default:
                        if (res != DialogResult.Yes)
                            m_result = DialogResult.No;
                        break;
                }
            }

            // This pause and the reset below run after the last test or straight after a Cancel,
            // because they sit outside every Continue check.
            Thread.Sleep(1000);

            data_o[0] = (byte)(FrmMain.EYELID_Eye.BOTH);
            data_o[1] = 0;      // Open eyelids
            // The reset targets both eyes. The last answer box has already closed, so the operator
            // is not asked to judge this step.
            FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_EYE, (byte)FrmMain.EYELID_ISC.REQ_SET_EYELID, data_o);

        }

        /// <summary>
        /// Yes only if every test ran and each was answered Yes, because a Cancel also sets No.
        /// </summary>
        public DialogResult TestResult
        {
            get
            {
                return m_result;
            }
        }
        /// <summary>
        /// Public and writable, so code outside this class can change the verdict that TestResult
        /// returns.
        /// </summary>
        public DialogResult m_result;
    }
}
