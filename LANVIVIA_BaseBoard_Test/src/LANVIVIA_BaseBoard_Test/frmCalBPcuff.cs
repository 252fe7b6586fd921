/*
 * Dialog whose Calibrate and Cancel buttons only record that they were clicked: their handlers,
 * wired in InitializeComponent, set flags read through the two properties, and neither handler
 * closes the form. Both flags start false and this class never clears them.
 */
using System;
using System.Windows.Forms;

namespace LANVIVIA_BaseBoard_Test
{
    public partial class frmCalBPcuff : Form
    {
        public bool m_cancelBtn;
        private bool m_calibrateBtn;

        public frmCalBPcuff()
        {
            InitializeComponent();
            m_cancelBtn = false;
            m_calibrateBtn=false;
        }

        public bool cancelBtnClicked
        {
            get { return m_cancelBtn; }
        }
        public bool calibrateBtnClicked
        {
            get { return m_calibrateBtn; }
        }



        private void btnCalibrate_Click(object sender, EventArgs e)
        {
            m_calibrateBtn = true;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            m_cancelBtn = true;
        }

        private void frmCalBPcuff_Load(object sender, EventArgs e)
        {

        }
    }
}
