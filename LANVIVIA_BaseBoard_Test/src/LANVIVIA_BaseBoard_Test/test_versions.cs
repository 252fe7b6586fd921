/*
 * Shows the hardware and software versions of five boards in one dialog, plus the FPGA version of
 * the base board, and asks the operator whether they pass. The values come from getters on the
 * main form instance. As in the other tests, the constructor runs the test, and TestResult stays
 * Yes unless the answer is No or Cancel.
 */
using System;
using System.Windows.Forms;

namespace LANVIVIA_BaseBoard_Test
{
    class test_versions
    {
        private DialogResult m_result = DialogResult.Yes;
        private bool cont=true;
        private DialogResult res;
        // constructor
        public test_versions()
        {
            // cont was just initialized to true, so this check always passes and the dialog is
            // always shown.
            if (cont)
            {
                TestVersions();
            }
        }
        
        private void TestVersions()
        {
            if (cont)
            {
                // Every getter is called while the message is built, before the dialog appears.
                res = MessageBox.Show(
                    "BaseBoard:" + System.Environment.NewLine +
                    "\tHW ver: \t\t" + FrmMain.Instance.GetBBHWver() + System.Environment.NewLine +
                    "\tSW ver: \t\t" + FrmMain.Instance.GetBBSWver() + System.Environment.NewLine +
                    "\tFPGA ver: \t" + FrmMain.Instance.GetBBFPGAFwVer() + System.Environment.NewLine +
                    System.Environment.NewLine + "HeadBoard:" + System.Environment.NewLine +
                    "\tHW ver: \t\t" + FrmMain.Instance.GetHBHWver() + System.Environment.NewLine +
                    "\tSW ver: \t\t" + FrmMain.Instance.GetHBSWver() + System.Environment.NewLine +
                    System.Environment.NewLine + "ValveBoard:" + System.Environment.NewLine +
                    "\tHW ver: \t\t" + FrmMain.Instance.GetVBHWver() + System.Environment.NewLine +
                    "\tSW ver: \t\t" + FrmMain.Instance.GetVBSWver() + System.Environment.NewLine +
                    System.Environment.NewLine + "IVBoard:" + System.Environment.NewLine +
                    "\tHW ver: \t\t" + FrmMain.Instance.GetIVBHWver() + System.Environment.NewLine +
                    "\tSW ver: \t\t" + FrmMain.Instance.GetIVBSWver() + System.Environment.NewLine +
                    System.Environment.NewLine + "LegBoard:" + System.Environment.NewLine +
                    "\tHW ver: \t\t" + FrmMain.Instance.GetLBHWver() + System.Environment.NewLine +
                    "\tSW ver: \t\t" + FrmMain.Instance.GetLBSWver() + System.Environment.NewLine +
                    System.Environment.NewLine + System.Environment.NewLine + "Did test pass ?",
                    "Versions test", MessageBoxButtons.YesNoCancel);
                // Cancel and No give the same result here; clearing cont has no later effect
                // because no step follows.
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

        public DialogResult TestResult
        {
            get { return m_result; }
        }
    }
}
