/*
 * Drives the eyelids through seven fixed positions on an operator's word: each step sends one or
 * two REQ_SET_EYELID commands on the C_EYE signal and then asks a Yes/No/Cancel question. All of
 * the work happens in the constructor, so the sequence has finished by the time a caller holds the
 * object and reads TestResult. The steps share a local Continue flag, the m_result field and a
 * single two-byte payload array. Both eyelids are sent back to fully open after the last step or a
 * Cancel.
 */
using System;
using System.Windows.Forms;
using LANVIVIA_BaseBoard_Test;
using Zalrevel.SimManSettings.Classes.Communication.Host;

namespace LANVIVIA_BaseBoard_Test
{
    /// <summary>
    /// Steps the eyelids through fixed positions and asks the operator to confirm each; a Cancel
    /// skips the remaining steps.
    /// </summary>
    class test_eyePosition
    {
        public test_eyePosition()
        {
            // Continue is local to the constructor; once a Cancel clears it, every later guarded
            // block is skipped, but the final reopen below still runs.
            bool Continue = true;
            DialogResult res;

            // m_result starts at Yes and only ever moves to No; a later Yes never restores it, so
            // answering Yes, No, Yes leaves TestResult at No.
            m_result = DialogResult.Yes;
            // Byte 0 selects the eye and byte 1 the displacement; both bytes are rewritten before
            // every send, so no step relies on what an earlier step left in the array.
            byte[] data_o = new byte[2];
            data_o[0] = (byte)(FrmMain.EYELID_Eye.BOTH);
            data_o[1] = (byte)(FrmMain.EYELID_Displacement.CLOSED);
            // Starts from both eyelids closed, so the first check shows the opposite of the open
            // resting position the test leaves behind.
            FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_EYE, (byte)FrmMain.EYELID_ISC.REQ_SET_EYELID, data_o);

            // The prompt follows the send with no pause; the modal dialog blocks this thread until
            // the operator answers, which is when the eyelids are judged.
            res = MessageBox.Show("Both eyelids shall be closed." + Environment.NewLine + Environment.NewLine +
                                  "Did test pass ?",
                                  "Eyelid manual position test - Both closed", MessageBoxButtons.YesNoCancel);

            // Cancel stops the sequence and fails the test; any answer other than Yes fails this
            // step but lets the next one run.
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
            // A No at an earlier prompt still lets this step run; only a Cancel skips it, so
            // answering No once and Yes to the rest gives all seven prompts and a result of No.
            if (Continue)
            {
                data_o[0] = (byte)(FrmMain.EYELID_Eye.BOTH);
                data_o[1] = (byte)(FrmMain.EYELID_Displacement.HALF);
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_EYE, (byte)FrmMain.EYELID_ISC.REQ_SET_EYELID, data_o);

                res = MessageBox.Show("Both eyelids shall be partially open." + Environment.NewLine + Environment.NewLine +
                                      "Did test pass ?",
                                      "Eyelid manual position test - Both partially open", MessageBoxButtons.YesNoCancel);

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
                data_o[0] = (byte)(FrmMain.EYELID_Eye.BOTH);
                data_o[1] = (byte)(FrmMain.EYELID_Displacement.OPEN);
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_EYE, (byte)FrmMain.EYELID_ISC.REQ_SET_EYELID, data_o);

                res = MessageBox.Show("Both eyelids shall be fully open." + Environment.NewLine + Environment.NewLine +
                                      "Did test pass ?",
                                  "Eyelid manual position test - Both fully open", MessageBoxButtons.YesNoCancel);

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
                // Each eye gets its own command, left then right, before the operator is asked;
                // the shared payload is rewritten for each.
                data_o[0] = (byte)(FrmMain.EYELID_Eye.LEFT);
                data_o[1] = (byte)(FrmMain.EYELID_Displacement.HALF);
                // The two eyelid commands go out back to back with no wait between them, and the
                // prompt appears only after both have been sent.
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_EYE, (byte)FrmMain.EYELID_ISC.REQ_SET_EYELID, data_o);

                data_o[0] = (byte)(FrmMain.EYELID_Eye.RIGHT);
                data_o[1] = (byte)(FrmMain.EYELID_Displacement.OPEN);
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_EYE, (byte)FrmMain.EYELID_ISC.REQ_SET_EYELID, data_o);

                res = MessageBox.Show("Left eyelid shall be partially open." + Environment.NewLine +
                                      "Right eyelid shall be fully open" + Environment.NewLine + Environment.NewLine +
                                      "Did test pass ?",
                                   "Eyelid manual position test - Right fully open, left partially open", MessageBoxButtons.YesNoCancel);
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
            // Returns both eyelids to half open between the two mixed-position checks, so each
            // mixed check starts from a common position.
            if (Continue)
            {
                data_o[0] = (byte)(FrmMain.EYELID_Eye.BOTH);
                data_o[1] = (byte)(FrmMain.EYELID_Displacement.HALF);
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_EYE, (byte)FrmMain.EYELID_ISC.REQ_SET_EYELID, data_o);

                res = MessageBox.Show("Both eyelids shall be partially open." + Environment.NewLine + Environment.NewLine +
                                      "Did test pass ?",
                                  "Eyelid manual position test - Both partially open", MessageBoxButtons.YesNoCancel);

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
            // Left closed and right half open is the mirror of the earlier mixed check, with the
            // closed position in place of fully open.
            if (Continue)
            {
                data_o[0] = (byte)(FrmMain.EYELID_Eye.LEFT);
                data_o[1] = (byte)(FrmMain.EYELID_Displacement.CLOSED);
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_EYE, (byte)FrmMain.EYELID_ISC.REQ_SET_EYELID, data_o);

                data_o[0] = (byte)(FrmMain.EYELID_Eye.RIGHT);
                data_o[1] = (byte)(FrmMain.EYELID_Displacement.HALF);
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_EYE, (byte)FrmMain.EYELID_ISC.REQ_SET_EYELID, data_o);

                res = MessageBox.Show("Left eyelid shall be closed." + Environment.NewLine +
                                      "Right eyelid shall be partially open" + Environment.NewLine + Environment.NewLine +
                                      "Did test pass ?",
                                   "Eyelid manual position test - Right partially open, left closed", MessageBoxButtons.YesNoCancel);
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
            // The last check closes both eyelids, so the unconditional reopen that follows moves
            // them from closed to fully open.
            if (Continue)
            {
                data_o[0] = (byte)(FrmMain.EYELID_Eye.BOTH);
                data_o[1] = (byte)(FrmMain.EYELID_Displacement.CLOSED);
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_EYE, (byte)FrmMain.EYELID_ISC.REQ_SET_EYELID, data_o);

                res = MessageBox.Show("Both eyelids shall be closed." + Environment.NewLine + Environment.NewLine +
                                      "Did test pass ?",
                                  "Eyelid manual position test - Both closed", MessageBoxButtons.YesNoCancel);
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
            // Always reopens both eyelids, even after a Cancel, so the manikin is left in the open
            // position.
            data_o[0] = (byte)(FrmMain.EYELID_Eye.BOTH);
            data_o[1] = (byte)(FrmMain.EYELID_Displacement.OPEN);
            // If the operator cancelled at the first prompt, this is the only command sent after
            // the initial closed position.
            FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_EYE, (byte)FrmMain.EYELID_ISC.REQ_SET_EYELID, data_o);
        }

        /// <summary>
        /// Reading this after construction gives the final answer of the whole sequence, unless a
        /// caller has since written the public m_result field.
        /// </summary>
        public DialogResult TestResult
        {
            get
            {
                return m_result;
            }
        }
        /// <summary>
        /// Public and writable, so a caller can change the result that TestResult returns.
        /// </summary>
        public DialogResult m_result;
    }
}
