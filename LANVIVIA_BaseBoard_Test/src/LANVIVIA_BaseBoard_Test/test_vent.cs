/*
 * Guided ventilation test run from the constructor. It runs four steps at normal compliance with
 * restriction levels 0–3, then four at normal restriction with compliance levels 0–3. Each step
 * sends the restriction and compliance settings, asks the operator for one full breath, and
 * samples FrmMain.Instance.VentR and VentL to find each side's minimum and peak. Failures set
 * TestResult to No without stopping. Only a Cancel in a compliance step clears cont, which skips
 * the remaining compliance steps.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Zalrevel.SimManSettings.Classes.Communication.Host;

namespace LANVIVIA_BaseBoard_Test
{
    class test_vent
    {
        DialogResult m_result;
        bool cont;
        DialogResult res;

        public test_vent()
        {
            cont = true;
            m_result = DialogResult.Yes;

            if (cont)
                TestRestriction(0, 0);

            if (cont)
                TestRestriction(0, 1);

            if (cont)
                TestRestriction(0, 2);

            if (cont)
                TestRestriction(0, 3);


            // Only these calls can be skipped, because only TestCompliance clears cont.
            if (cont)
                TestCompliance(0, 0);

            if (cont)
                TestCompliance(1, 0);

            if (cont)
                TestCompliance(2, 0);

            if (cont)
                TestCompliance(3, 0);


        }

        /// <summary>
        /// Sets both levels, records one breath and checks it against limits chosen by
        /// restrictionLevel. A level outside 0–3 returns at once, without sending anything or
        /// changing the result.
        /// </summary>
        private void TestRestriction(byte complianceLevel, byte restrictionLevel)
        {
            UInt16 rightValueMAX = 0;
            UInt16 rightValueMIN = 0xffff;
            UInt16 rightValue = 0;
            UInt16 leftValueMAX = 0;
            UInt16 leftValueMIN = 0xffff;
            UInt16 leftValue = 0;
            UInt16 compRestrValue1;
            UInt16 compRestrValue2;
            // ventDone marks that the breath passed the 400 start level, so the below-50 end check
            // cannot fire on resting samples taken before it.
            bool ventDone = false;
            UInt32 ventMax = 0;
            // One two-byte buffer is reused for all four setting messages.
            byte[] dataBuffer = new byte[2];
            String testTXT;

            // The compliance level only picks the label here; its value is sent as it is.
            switch (complianceLevel)
            {
                case 0:
                    testTXT = "Normal compliance";
                    break;
                case 1:
                    testTXT = "Compliance level1";
                    break;
                case 2:
                    testTXT = "Compliance level2";
                    break;
                case 3:
                    testTXT = "Compliance level3";
                    break;
                default:
                    return;
            }

            switch (restrictionLevel)
            {
                // Required peak per side is 1000 for restriction 0 and 1, 500 for 2, and 0 for
                // closed restriction, where the failure text expects both sides to stay at 0.
                case 0:
                    testTXT = testTXT + " - Normal restriction";
                    compRestrValue1 = 1000;
                    compRestrValue2 = 1000;
                    break;
                case 1:
                    testTXT = testTXT + " - Increased restriction";
                    compRestrValue1 = 1000;
                    compRestrValue2 = 1000;
                    break;
                case 2:
                    testTXT = testTXT + " - High restriction";
                    compRestrValue1 = 500;
                    compRestrValue2 = 500;
                    break;
                case 3:
                    testTXT = testTXT + " - Closed restriction";
                    compRestrValue1 = 0;
                    compRestrValue2 = 0;
                    break;
                default:
                    return;
            }

            //Set restriction
            dataBuffer[0] = 0x00;
            // Each setting is sent twice, with first byte 0x00 and then 0x01 and the level in the
            // second byte. Restriction is sent before compliance.
            dataBuffer[1] = restrictionLevel;
            FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_VALVE, (byte)T_VALVE.M_SET_AIRWAY_RESTRICTION, dataBuffer);
            dataBuffer[0] = 0x01;
            dataBuffer[1] = restrictionLevel;
            FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_VALVE, (byte)T_VALVE.M_SET_AIRWAY_RESTRICTION, dataBuffer);
            dataBuffer[0] = 0x00;
            dataBuffer[1] = complianceLevel;
            FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_VALVE, (byte)T_VALVE.M_SET_COMPLIANCE_STATUS, dataBuffer);
            dataBuffer[0] = 0x01;
            dataBuffer[1] = complianceLevel;
            FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_VALVE, (byte)T_VALVE.M_SET_COMPLIANCE_STATUS, dataBuffer);


            MessageBox.Show("Click OK and then perform a full ventilation", "Ventilation test - " + testTXT, MessageBoxButtons.OK);

            // Samples every 10 ms for at most 1000 tries, about 10 s. A break leaves ventMax at
            // 1000 or less, while running out leaves it at 1001, which is how the checks below
            // tell the two cases apart.
            while (ventMax++ < 1000)
            {
                rightValue = FrmMain.Instance.VentR;
                leftValue = FrmMain.Instance.VentL;
                // Minimums cover every sample, including those before and after the breath.
                // Starting at 0xffff lets the first sample replace them.
                if (rightValue < rightValueMIN)
                    rightValueMIN = rightValue;

                if (leftValue < leftValueMIN)
                    leftValueMIN = leftValue;

                //Check if ventilaion has passed start level
                if (rightValue > 400 && leftValue > 400)
                {
                    // Peaks count only samples where both sides exceed 400 at the same time. For
                    // example, right 900 with left 350 updates neither peak.
                    ventDone = true;
                    if (rightValue > rightValueMAX)
                        rightValueMAX = rightValue;
                    if (leftValue > leftValueMAX)
                        leftValueMAX = leftValue;
                }

                //Vent done after start level has passed. Check down level
                if ((ventDone == true) && rightValue < 50 && leftValue < 50)
                    break;

                Thread.Sleep(10);
            }

            // For restriction 0–2 a timeout fails the step. At closed restriction a timeout is the
            // expected outcome and falls through to the minimum checks.
            if (ventMax > 1000 && restrictionLevel < 3)
            {
                MessageBox.Show("Timeout while waiting for a full ventilation", "Ventilation test - " + testTXT, MessageBoxButtons.OK);
                m_result = DialogResult.No;
                return;
            }

            // A completed breath at closed restriction fails, since both peaks are expected to
            // stay at 0.
            if (ventMax <= 1000 && restrictionLevel == 3)
            {
                MessageBox.Show("Test failed for a full ventilation" + System.Environment.NewLine + System.Environment.NewLine
                    + "Minimum value right lung was: " + rightValueMIN.ToString() + ". Should be 0" + System.Environment.NewLine
                    + "Maximum value right lung was: " + rightValueMAX.ToString() + ". Should be 0" + System.Environment.NewLine
                    + "Minimum value left lung was: " + leftValueMIN.ToString() + ". Should be 0" + System.Environment.NewLine
                    + "Maximum value left lung was: " + leftValueMAX.ToString() + ". Should be 0", "Ventilation test - " + testTXT, MessageBoxButtons.OK);
                m_result = DialogResult.No;
                return;
            }


            // A pass needs each minimum ≤ 50 and each peak ≥ its limit. Example at restriction 2:
            // right 30/620 and left 40/480 fails on the left peak. At closed restriction the peak
            // limit is 0, so only the minimums decide.
            if (rightValueMIN > 50 || rightValueMAX < compRestrValue2 || leftValueMIN > 50 || leftValueMAX < compRestrValue1)
            {
                MessageBox.Show("Test failed for a full ventilation" + System.Environment.NewLine + System.Environment.NewLine
                    + "Minimum value right lung was: " + rightValueMIN.ToString() + ". Should be <= 50" + System.Environment.NewLine
                    + "Maximum value right lung was: " + rightValueMAX.ToString() + ". Should be >=" + compRestrValue2.ToString() + System.Environment.NewLine
                    + "Minimum value left lung was: " + leftValueMIN.ToString() + ". Should be <=50" + System.Environment.NewLine
                    + "Maximum value left lung was: " + leftValueMAX.ToString() + ". Should be >=" + compRestrValue1.ToString(), "Ventilation test - " + testTXT, MessageBoxButtons.OK);
                m_result = DialogResult.No;
            }

        }

        /// <summary>
        /// Same setup, sampling and limits as TestRestriction, but the prompt names the compliance,
        /// and a numeric pass still needs the operator's confirmation. The constructor calls it
        /// only with restriction 0.
        /// </summary>
        private void TestCompliance(byte complianceLevel, byte restrictionLevel)
        {
            UInt16 rightValueMAX = 0;
            UInt16 rightValueMIN = 0xffff;
            UInt16 rightValue = 0;
            UInt16 leftValueMAX = 0;
            UInt16 leftValueMIN = 0xffff;
            UInt16 leftValue = 0;
            UInt16 compRestrValue1;
            UInt16 compRestrValue2;
            bool ventDone = false;
            UInt32 ventMax = 0;
            byte[] dataBuffer = new byte[2];
            String testTXT;
            String testTXT2;

            switch (complianceLevel)
            {
                case 0:
                    testTXT = "Normal compliance";
                    testTXT2 = "Normal compliance";
                    break;
                case 1:
                    testTXT = "Compliance level1";
                    testTXT2 = "Compliance level1";
                    break;
                case 2:
                    testTXT = "Compliance level2";
                    testTXT2 = "Compliance level2";
                    break;
                case 3:
                    testTXT = "Compliance level3";
                    testTXT2 = "Compliance level3";
                    break;
                default:
                    return;
            }

            switch (restrictionLevel)
            {
                case 0:
                    testTXT = testTXT + " - Normal restriction";
                    compRestrValue1 = 1000;
                    compRestrValue2 = 1000;
                    break;
                case 1:
                    testTXT = testTXT + " - Increased restriction";
                    compRestrValue1 = 1000;
                    compRestrValue2 = 1000;
                    break;
                case 2:
                    testTXT = testTXT + " - High restriction";
                    compRestrValue1 = 500;
                    compRestrValue2 = 500;
                    break;
                case 3:
                    testTXT = testTXT + " - Closed restriction";
                    compRestrValue1 = 0;
                    compRestrValue2 = 0;
                    break;
                default:
                    return;
            }

            //Set restriction
            dataBuffer[0] = 0x00;
            dataBuffer[1] = restrictionLevel;
            FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_VALVE, (byte)T_VALVE.M_SET_AIRWAY_RESTRICTION, dataBuffer);
            dataBuffer[0] = 0x01;
            dataBuffer[1] = restrictionLevel;
            FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_VALVE, (byte)T_VALVE.M_SET_AIRWAY_RESTRICTION, dataBuffer);
            dataBuffer[0] = 0x00;
            dataBuffer[1] = complianceLevel;
            FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_VALVE, (byte)T_VALVE.M_SET_COMPLIANCE_STATUS, dataBuffer);
            dataBuffer[0] = 0x01;
            dataBuffer[1] = complianceLevel;
            FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_VALVE, (byte)T_VALVE.M_SET_COMPLIANCE_STATUS, dataBuffer);

            // testTXT2 is the compliance name alone. The title uses testTXT, which adds the
            // restriction label.
            MessageBox.Show("The compliance shall now be " + testTXT2 + System.Environment.NewLine + 
                "Click OK and then perform a full ventilation", "Ventilation test - " + testTXT, MessageBoxButtons.OK);

            // Identical breath detection: both sides above 400 start the breath and set the peaks,
            // both below 50 end it, and ventMax reaches 1001 only on timeout.
            while (ventMax++ < 1000)
            {
                rightValue = FrmMain.Instance.VentR;
                leftValue = FrmMain.Instance.VentL;
                if (rightValue < rightValueMIN)
                    rightValueMIN = rightValue;

                if (leftValue < leftValueMIN)
                    leftValueMIN = leftValue;

                //Check if ventilaion has passed start level
                if (rightValue > 400 && leftValue > 400)
                {
                    ventDone = true;
                    if (rightValue > rightValueMAX)
                        rightValueMAX = rightValue;
                    if (leftValue > leftValueMAX)
                        leftValueMAX = leftValue;
                }

                //Vent done after start level has passed. Check down level
                if ((ventDone == true) && rightValue < 50 && leftValue < 50)
                    break;

                Thread.Sleep(10);
            }


            // Same timeout rule as TestRestriction for restriction 0–2.
            if (ventMax > 1000 && restrictionLevel < 3)
            {
                MessageBox.Show("Timeout while waiting for a full ventilation", "Ventilation test - " + testTXT, MessageBoxButtons.OK);
                m_result = DialogResult.No;
                return;
            }

            // A timeout at closed restriction passes here: m_result is set to Yes and the step
            // ends.
            if (ventMax > 1000 && restrictionLevel == 3)
            {
                m_result = DialogResult.Yes;
                return;
            }

            res = DialogResult.None;
            // Numeric limits are checked first; the operator is asked only when they pass.
            if (rightValueMIN > 50 || rightValueMAX < compRestrValue2 || leftValueMIN > 50 || leftValueMAX < compRestrValue1 || res == DialogResult.No)
            {
                MessageBox.Show("Test failed for a full ventilation" + System.Environment.NewLine + System.Environment.NewLine
                    + "Minimum value right lung was: " + rightValueMIN.ToString() + ". Should be <= 50" + System.Environment.NewLine
                    + "Maximum value right lung was: " + rightValueMAX.ToString() + ". Should be >=" + compRestrValue2.ToString() + System.Environment.NewLine
                    + "Minimum value left lung was: " + leftValueMIN.ToString() + ". Should be <= 50" + System.Environment.NewLine
                    + "Maximum value left lung was: " + leftValueMAX.ToString() + ". Should be >=" + compRestrValue1.ToString(), "Ventilation test - " + testTXT, MessageBoxButtons.OK);
                m_result = DialogResult.No;
            }
            else
            {
                // Yes passes. No fails and continues. Cancel fails and clears cont, so the
                // constructor skips the remaining compliance levels.
                res = MessageBox.Show("Did test pass ?", "Ventilation test - " + testTXT, MessageBoxButtons.YesNoCancel);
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
        /// Starts as Yes and is set to No by each failed step.
        /// </summary>
        public System.Windows.Forms.DialogResult TestResult
        {
            get { return m_result; }
        }



    }
}
