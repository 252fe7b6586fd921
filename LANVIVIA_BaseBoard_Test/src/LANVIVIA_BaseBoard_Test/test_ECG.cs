/*
 * Guided ECG check run from the constructor. It sets FrmMain.Instance.HR to 40, 150 and 320 in
 * turn and asks the operator whether the ECG is NSR at each rate.
 */
using System;
using System.Windows.Forms;

namespace LANVIVIA_BaseBoard_Test
{
    class test_ECG
    {
        DialogResult m_result;
        bool cont;
        DialogResult res;

        public test_ECG()
        {
            cont = true;
            m_result = DialogResult.Yes;


            if (cont)
                TestECG();

        }

        private void TestECG()
        {
            if (cont)
            {
                // Answers: Yes passes. No sets the result to No and moves on. Cancel also sets No
                // and clears cont, so the remaining rates are skipped. Closing a Yes/No/Cancel box
                // with its close button also returns Cancel.
                FrmMain.Instance.HR = 40;
                res = MessageBox.Show("The ECG shall be NSR and the HR shall be 40" + System.Environment.NewLine + System.Environment.NewLine + "Did test pass ?", "ECG test", MessageBoxButtons.YesNoCancel);
                if (res == DialogResult.Cancel)
                {
                    cont = false;
                    m_result = DialogResult.No;
                }
                else if (res != DialogResult.Yes)
                    m_result = DialogResult.No;

            }

            if (cont)
            {
                FrmMain.Instance.HR = 150;
                res = MessageBox.Show("The ECG shall be NSR and the HR shall be 150" + System.Environment.NewLine + System.Environment.NewLine + "Did test pass ?", "ECG test", MessageBoxButtons.YesNoCancel);
                if (res == DialogResult.Cancel)
                {
                    cont = false;
                    m_result = DialogResult.No;
                }
                else if (res != DialogResult.Yes)
                    m_result = DialogResult.No;

            }

            if (cont)
            {
                FrmMain.Instance.HR = 320;
                res = MessageBox.Show("The ECG shall be NSR and the HR shall be 320" + System.Environment.NewLine + System.Environment.NewLine + "Did test pass ?", "ECG test", MessageBoxButtons.YesNoCancel);
                if (res == DialogResult.Cancel)
                {
                    cont = false;
                    m_result = DialogResult.No;
                    return;
                }
                else if (res != DialogResult.Yes)
                    m_result = DialogResult.No;

            }


        }



        /// <summary>
        /// Yes only when all three prompts were answered Yes.
        /// </summary>
        public System.Windows.Forms.DialogResult TestResult
        {
            get { return m_result; }
        }


    }
}
