/*
 * Runs an operator-guided RFID check on two reader sites, the arm and the head. Each site is
 * checked with one, two and three tags and then with none. Each step shows a modal prompt and
 * waits for the operator to place or remove tags and click OK. It then reads the site's tag string
 * from the main form's singleton and compares its size with the expected count, treating every two
 * characters as one received byte. The whole sequence runs inside the constructor, so creating the
 * object blocks until every dialog is closed, and TestResult is read afterwards.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using ZalrevelSimulatorAPI;
using Common;

namespace LANVIVIA_BaseBoard_Test
{
    class test_RFID
    {
        /// <summary>
        /// Overall verdict. It starts as Yes and is only ever set to No, so one failed step is
        /// enough to fail the whole RFID test.
        /// </summary>
        DialogResult m_result;
        /// <summary>
        /// Gate checked before each step. Within this class it is only set at construction, so all
        /// eight steps run in sequence regardless of earlier failures.
        /// </summary>
        Boolean cont;

        /// <summary>
        /// Arm steps run before head steps, each in the order one, two, three tags and then none,
        /// with a prompt for every change.
        /// </summary>
        public test_RFID()
        {
            cont = true;
            m_result = DialogResult.Yes;

            if (cont)
                TestArmRFID1();

            if (cont)
                TestArmRFID2();

            if (cont)
                TestArmRFID3();

            if (cont)
                TestArmRFID0();

            if (cont)
                TestHeadRFID1();

            if (cont)
                TestHeadRFID2();

            if (cont)
                TestHeadRFID3();

            if (cont)
                TestHeadRFID0();
        }

        private void TestArmRFID1()
        {
            string arm;

            MessageBox.Show("Apply 1 RFID tag on the arm." + System.Environment.NewLine + Environment.NewLine +
                        "Click OK when done", "RFID test - Arm, 1 tag", MessageBoxButtons.OK);

            arm = FrmMain.Instance.ArmTagIds;
            // The string length is halved to get a byte count, and 12 bytes are expected per tag.
            // A 24-character string passes, and because of integer division so does a 25-character
            // one.
            if (arm.Length / 2 != 12)
            {
                m_result = DialogResult.No;
                // The reported figure is the same halved length that was compared, so the operator
                // sees a byte count rather than a character count.
                MessageBox.Show("Wrong number of arm tags detected." + System.Environment.NewLine + Environment.NewLine +
                    "No bytes recieved:" + (arm.Length / 2).ToString() + System.Environment.NewLine + "Should be 12", "RFID test - Arm, 1 tag", MessageBoxButtons.OK);
            }
        }

        private void TestArmRFID2()
        {
            string arm;

            MessageBox.Show("Apply 2 RFID tags on the arm." + System.Environment.NewLine + Environment.NewLine +
                        "Click OK when done", "RFID test - Arm, 2 tags", MessageBoxButtons.OK);

            arm = FrmMain.Instance.ArmTagIds;
            // Two tags must give 24 bytes, so the string must be 48 or 49 characters long.
            if (arm.Length / 2 != 24)
            {
                m_result = DialogResult.No;
                MessageBox.Show("Wrong number of arm tags detected." + System.Environment.NewLine + Environment.NewLine +
                    "No bytes recieved:" + (arm.Length / 2).ToString() + System.Environment.NewLine + "Should be 24", "RFID test - Arm, 2 tags", MessageBoxButtons.OK);
            }
        }


        private void TestArmRFID3()
        {
            string arm;

            MessageBox.Show("Apply 3 RFID tags on the arm." + System.Environment.NewLine + Environment.NewLine +
                        "Click OK when done", "RFID test - Arm, 3 tags", MessageBoxButtons.OK);

            arm = FrmMain.Instance.ArmTagIds;
            // Three tags must give 36 bytes, so the string must be 72 or 73 characters long.
            if (arm.Length / 2 != 36)
            {
                m_result = DialogResult.No;
                MessageBox.Show("Wrong number of arm tags detected." + System.Environment.NewLine + Environment.NewLine +
                    "No bytes recieved:" + (arm.Length / 2).ToString() + System.Environment.NewLine + "Should be 36", "RFID test - Arm, 3 tags", MessageBoxButtons.OK);
            }
        }

        private void TestArmRFID0()
        {
            string arm;

            MessageBox.Show("Remove all tags from the arm." + System.Environment.NewLine + Environment.NewLine +
                        "Click OK when done", "RFID test - Arm, no tags", MessageBoxButtons.OK);

            arm = FrmMain.Instance.ArmTagIds;
            // Unlike the counted steps, the empty case compares the raw string length, so a single
            // stray character already fails.
            if (arm.Length != 0)
            {
                m_result = DialogResult.No;
                // Here the raw character count is shown under the bytes label, without halving.
                MessageBox.Show("Wrong number of arm tags detected." + System.Environment.NewLine + Environment.NewLine +
                    "No bytes recieved:" + arm.Length.ToString() + System.Environment.NewLine + "Should be 0", "RFID test - Arm, no tags", MessageBoxButtons.OK);
            }
        }

        private void TestHeadRFID1()
        {
            string head;

            MessageBox.Show("Apply 1 RFID tag on the head." + System.Environment.NewLine + Environment.NewLine +
                        "Click OK when done", "RFID test - Head, 1 tag", MessageBoxButtons.OK);

            head = FrmMain.Instance.HeadTagIds;
            // Head readings follow the same rule as the arm: 12 bytes per tag, taken from a string
            // twice that long.
            if (head.Length / 2 != 12)
            {
                m_result = DialogResult.No;
                MessageBox.Show("Wrong number of head tags detected." + System.Environment.NewLine + Environment.NewLine +
                    "No bytes recieved:" + (head.Length / 2).ToString() + System.Environment.NewLine + "Should be 12", "RFID test - Head, 1 tag", MessageBoxButtons.OK);
            }
        }

        private void TestHeadRFID2()
        {
            string head;

            MessageBox.Show("Apply 2 RFID tags on the head." + System.Environment.NewLine + Environment.NewLine +
                        "Click OK when done", "RFID test - Head, 2 tags", MessageBoxButtons.OK);

            head = FrmMain.Instance.HeadTagIds;
            if (head.Length / 2 != 24)
            {
                m_result = DialogResult.No;
                MessageBox.Show("Wrong number of head tags detected." + System.Environment.NewLine + Environment.NewLine +
                    "No bytes recieved:" + (head.Length / 2).ToString() + System.Environment.NewLine + "Should be 24", "RFID test - Head, 2 tags", MessageBoxButtons.OK);
            }
        }

        private void TestHeadRFID3()
        {
            string head;

            MessageBox.Show("Apply 3 RFID tags on the head." + System.Environment.NewLine + Environment.NewLine +
                        "Click OK when done", "RFID test - Head, 3 tags", MessageBoxButtons.OK);

            head = FrmMain.Instance.HeadTagIds;
            if (head.Length / 2 != 36)
            {
                m_result = DialogResult.No;
                MessageBox.Show("Wrong number of head tags detected." + System.Environment.NewLine + Environment.NewLine +
                    "No bytes recieved:" + (head.Length / 2).ToString() + System.Environment.NewLine + "Should be 36", "RFID test - Head, 3 tags", MessageBoxButtons.OK);
            }
        }

        private void TestHeadRFID0()
        {
            string head;

            MessageBox.Show("Remove all tags from the head." + System.Environment.NewLine + Environment.NewLine +
                        "Click OK when done", "RFID test - Head, no tags", MessageBoxButtons.OK);

            head = FrmMain.Instance.HeadTagIds;
            // As on the arm, the empty case needs a zero-length string.
            if (head.Length != 0)
            {
                m_result = DialogResult.No;
                MessageBox.Show("Wrong number of head tags detected." + System.Environment.NewLine + Environment.NewLine +
                    "No bytes recieved:" + head.Length.ToString() + System.Environment.NewLine + "Should be 0", "RFID test - Head, no tags", MessageBoxButtons.OK);
            }
        }



        /// <summary>
        /// Read after the constructor returns. Yes means every one of the eight steps matched its
        /// expected count.
        /// </summary>
        public DialogResult TestResult
        {
            get { return m_result; }
        }

    }
}
