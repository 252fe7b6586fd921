/*
 * Runs a guided blood-pressure test as soon as the object is constructed. It sends heart rate,
 * systolic, diastolic and a sound-volume setting to the board, then has the operator apply cuff
 * pressure three times, reading FrmMain.Instance.BP after each OK and checking it against a
 * window. A failed check shows the reading and sets the result to No, but the remaining checks
 * still run, so TestResult is Yes only when all three pass.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Zalrevel.SimManSettings.Classes.Communication.Host;

namespace LANVIVIA_BaseBoard_Test
{
    class test_BP
    {
        DialogResult m_result;
        bool cont;


        public test_BP()
        {
            cont = true;
            m_result = DialogResult.Yes;

            if (cont)
                TestSenValue();

        }

        private void TestSenValue()
        {
            UInt16 bpValue=0;

            if (cont)
            {
                byte[] data2Send = new byte[2];

                // Two-byte values are sent with a zero first byte and the value in the second:
                // here heart rate 80, then systolic 120 and diastolic 80.
                data2Send[0] = 0x00;//Byte1
                data2Send[1] = 80; //Byte2
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_PAT_VITAL_DATA, (byte)T_PAT_VITAL_DATA.M_SET_HEART_RATE, data2Send);

                data2Send[0] = 0x00;//Byte1
                data2Send[1] = 120; //Byte2
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_PAT_VITAL_DATA, (byte)T_PAT_VITAL_DATA.M_SET_SYSTOLIC_BP, data2Send);

                data2Send[0] = 0x00;//Byte1
                data2Send[1] = 80; //Byte2
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_PAT_VITAL_DATA, (byte)T_PAT_VITAL_DATA.M_SET_DIASTOLIC_BP, data2Send);

                // The sound message takes a one-byte payload, so a new array is made.
                data2Send = new byte[1];
                data2Send[0] = 5;
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_SOUND, (byte)T_SOUND_SUB_SIG.M_SETBPARM_VOL, data2Send);

                MessageBox.Show("Apply 100 mmHg at BP cuff input and click OK", "BP test - Sensor value", MessageBoxButtons.OK);

                // BP is read once, right after OK, with no polling, so it is whatever value
                // FrmMain last held.
                bpValue = FrmMain.Instance.BP;

                // The pass window is 100 ± 10, matching the 100 mmHg the operator was asked to
                // apply.
                if (bpValue < 90 || bpValue > 110)
                {
                    MessageBox.Show("BP sensor test failed" + System.Environment.NewLine + System.Environment.NewLine + "Value was:" + bpValue.ToString() + ". Should be >= 90 and <= 110", "BP test - Sensor value", MessageBoxButtons.OK);
                    m_result = DialogResult.No;
                }


                // New targets are systolic 160 and diastolic 120. The next two windows, 110–130
                // and 150–170, are each of these values ± 10.
                data2Send = new byte[2];
                data2Send[0] = 0x00;//Byte1
                data2Send[1] = 160; //Byte2
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_PAT_VITAL_DATA, (byte)T_PAT_VITAL_DATA.M_SET_SYSTOLIC_BP, data2Send);

                data2Send[0] = 0x00;//Byte1
                data2Send[1] = 120; //Byte2
                FrmMain.Instance.CommHandler.SendData((byte)T_SIGNAL.C_PAT_VITAL_DATA, (byte)T_PAT_VITAL_DATA.M_SET_DIASTOLIC_BP, data2Send);


                MessageBox.Show("Rise pressure at BP cuff input from zero until BP sound is first heard. Then click OK", "BP test - Diastolic pressure", MessageBoxButtons.OK);

                bpValue = FrmMain.Instance.BP;

                if (bpValue < 110 || bpValue > 130)
                {
                    MessageBox.Show("BP sound test failed" + System.Environment.NewLine + System.Environment.NewLine + "Value was:" + bpValue.ToString() + ". Should be >= 110 and <= 130", "BP test - Diastolic pressure", MessageBoxButtons.OK);
                    m_result = DialogResult.No;
                }

                MessageBox.Show("Rise pressure at BP cuff input from zero until BP sound just is disappearing. Then click OK", "BP test - Systolic pressure", MessageBoxButtons.OK);

                bpValue = FrmMain.Instance.BP;

                if (bpValue < 150 || bpValue > 170)
                {
                    MessageBox.Show("BP sound test failed" + System.Environment.NewLine + System.Environment.NewLine + "Value was:" + bpValue.ToString() + ". Should be >= 150 and <= 170", "BP test - Systolic pressure", MessageBoxButtons.OK);
                    m_result = DialogResult.No;
                }

            }

        }


        public System.Windows.Forms.DialogResult TestResult
        {
            get { return m_result; }
        }

    }
}
