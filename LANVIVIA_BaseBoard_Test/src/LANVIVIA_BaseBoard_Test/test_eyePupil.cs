/*
 * Walks an operator through ten eye pupil checks, all run from the constructor, so creating the
 * object blocks until every dialog is answered. Each check sends iris settings through
 * FrmMain.Instance.CommHandler, tells the operator what to do or look for, and asks whether the
 * check passed. A No answer fails the overall verdict but lets later checks run, while Cancel
 * fails it and skips every check after it. The two direct-light checks also compare a light sensor
 * reading against a baseline taken before light is applied. Several checks resend only part of the
 * iris settings and rely on what earlier checks sent, so the order in the constructor matters.
 */
using System;
using System.Windows.Forms;
using System.Threading;

using System.Runtime.CompilerServices;

namespace LANVIVIA_BaseBoard_Test
{
  class test_eyePupil
  {
    /// <summary>
    /// Message group passed as the first argument of every SendData call in this class. The three
    /// constants below are commands within this group.
    /// </summary>
    const byte          eyeMsgGroup          = 5;
    const byte          irisResponseSettings = 6;
    const byte          irisSimMode          = 7;
    const byte          irisManualSize       = 8;

    /// <summary>
    /// Starts as Yes, and a failing check sets it to No. The only other assignment of Yes happens
    /// in the first check before any answer is given, so once No, it stays No for the rest of the
    /// run.
    /// </summary>
    public DialogResult m_result;
    /// <summary>
    /// Checked before each call in the constructor. Only a Cancel answer clears it.
    /// </summary>
    bool                cont;
    /// <summary>
    /// Holds the operator's latest answer to a "Did test pass ?" dialog.
    /// </summary>
    DialogResult        res;

    /// <summary>
    /// Baseline sensor readings taken before the operator applies light. The two direct-light
    /// checks use them.
    /// </summary>
    ushort              lightSenvalR, lightSenvalL;

    public test_eyePupil()
    {
	    cont		 = true;
      m_result = DialogResult.Yes;

      lightSenvalR = 0;
      lightSenvalL = 0;

      // The first two checks send sim mode 0 and the response sizes 1, 5 and 8 mm for both eyes.
      // Check 3 resends sim mode 0 but reuses those sizes. Checks 4 and 5 send only response sizes
      // and run in the sim mode left by check 3, so reordering these calls changes the settings
      // each check runs under.
      if (cont )       TestIrisModeAutoSyncronousDirectL();                                                //Test 1
      if (cont )       TestIrisModeAutoSyncronousDirectR();                                                //Test 2
      if (cont )       TestIrisModeAutoSyncronousNoLight();                                                //Test 3
      if (cont )       TestIrisModeAutoAsyncronousDirectL();                                               //Test 4
      if (cont )       TestIrisModeAutoAsyncronousDirectR();                                               //Test 5
      if (cont )       TestIrisModeManualNoResp();                                                         //Test 6

      // Checks 7 to 9 switch to sim mode 1 and set each eye's size directly with the manual-size
      // command.
      if (cont )       TestIrisModeManualSizeB8();                                                         //Test 7
      if (cont )       TestIrisModeManualSizeL8R1();                                                       //Test 8
      if (cont )       TestIrisModeManualSizeL1R8();                                                       //Test 9
      
      // The last check resets the response sizes for both eyes, then switches to sim mode 2.
      if (cont )       TestIrisModeAutoSlowAsyncronousDirect();                                            //Test 10
    }

    void TestIrisModeAutoSlowAsyncronousDirect()
    {
      // One four-byte buffer is reused for two messages. The first is the response settings with
      // selector 2 and sizes 1, 5 and 8 mm. The second is sim mode 2.
      Byte[] data = new Byte[4];
      data[0] = 2;                                                  //Iris responce to light test. See SimMan3G document 1527729.01 chapter 4.2.3.1
      data[1] = (byte)eyePupilSizeLevel.mm1;                        //Constricted
      data[2] = (byte)eyePupilSizeLevel.mm5;                        //Standard
      data[3] = (byte)eyePupilSizeLevel.mm8;                        //Dilated
      FrmMain.Instance.CommHandler.SendData(eyeMsgGroup, irisResponseSettings, data);
      // Only byte 0 changes, so the sim-mode message still carries the three sizes in bytes 1 to
      // 3.
      data[0] = 2;                                                  //Iris responce to light test. See SimMan3G document 1527729.01 chapter 4.2.3.1
      FrmMain.Instance.CommHandler.SendData(eyeMsgGroup, irisSimMode, data);

      System.Windows.Forms.MessageBox.Show("Apply direct light on the left eye, then the right. " + Environment.NewLine +
                                           "Then remove light." + Environment.NewLine +
                                           "The pupil diameter shall be constricted and then retracted slowly" + Environment.NewLine + Environment.NewLine +
                                           "Click OK when done", "Eye pupil test - Auto sync slow responce, direct light", MessageBoxButtons.OK);

      // Pauses one second after the operator's OK before the verdict question appears.
      // Thread.Sleep blocks the calling thread for that time.
      Thread.Sleep(1000);
      // The verdict pattern is shared by every check. Cancel fails the run and stops the sequence.
      // No fails the run but continues. Yes leaves the verdict unchanged, so an earlier failure
      // stands.
      res = System.Windows.Forms.MessageBox.Show("Did test pass ?", "Eye pupil test - Auto sync slow responce, direct light", MessageBoxButtons.YesNoCancel);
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

    void TestIrisModeManualSizeL1R8()
    {
      // Byte 1 of this new two-byte buffer is still zero when the sim-mode message is sent.
      Byte[] data = new Byte[2];
      data[0] = 1;                                                            //Iris responce to light test. See SimMan3G document 1527729.01 chapter 4.2.3.1                         
      FrmMain.Instance.CommHandler.SendData(eyeMsgGroup, irisSimMode, data);
      // In the manual-size message, byte 0 selects the eye and byte 1 carries the size. The prompt
      // below pairs selector 0 with the left eye and selector 1 with the right, so left gets 1 mm
      // and right gets 8 mm.
      data[0] = 0;
      data[1] = (byte)eyePupilSizeLevel.mm1;
      FrmMain.Instance.CommHandler.SendData(eyeMsgGroup, irisManualSize, data);
      data[0] = 1;
      data[1] = (byte)eyePupilSizeLevel.mm8;
      FrmMain.Instance.CommHandler.SendData(eyeMsgGroup, irisManualSize, data);

      System.Windows.Forms.MessageBox.Show("The pupil diameter in the left eye shall be close to 1mm" + Environment.NewLine + 
                                           "The pupil diameter in the right eye shall be close to 8mm" + Environment.NewLine + Environment.NewLine + 
                                           "Click OK when done", "Eye pupil test - Manual, left 1mm, right 8mm", MessageBoxButtons.OK);

      Thread.Sleep(1000);
      res = System.Windows.Forms.MessageBox.Show("Did test pass ?", "Eye pupil test - Manual, left 1mm, right 8mm", MessageBoxButtons.YesNoCancel);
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

    /// <summary>
    /// Mirror of the left-1-mm check: selector 0 gets 8 mm and selector 1 gets 1 mm. This matches
    /// the prompt's left 8 mm and right 1 mm.
    /// </summary>
    void TestIrisModeManualSizeL8R1()
    {
      Byte[] data = new Byte[2];
      data[0] = 1;                                                            //Iris responce to light test. See SimMan3G document 1527729.01 chapter 4.2.3.1                         
      FrmMain.Instance.CommHandler.SendData(eyeMsgGroup, irisSimMode, data);
      data[0] = 0;
      data[1] = (byte)eyePupilSizeLevel.mm8;
      FrmMain.Instance.CommHandler.SendData(eyeMsgGroup, irisManualSize, data);
      data[0] = 1;
      data[1] = (byte)eyePupilSizeLevel.mm1;
      FrmMain.Instance.CommHandler.SendData(eyeMsgGroup, irisManualSize, data);

      System.Windows.Forms.MessageBox.Show("The pupil diameter in the left eye shall be close to 8mm" + Environment.NewLine +
                                           "The pupil diameter in the right eye shall be close to 1mm" + Environment.NewLine + Environment.NewLine +
                                           "Click OK when done", "Eye pupil test - Manual, left 8mm, right 1mm", MessageBoxButtons.OK);

      Thread.Sleep(1000);
      res = System.Windows.Forms.MessageBox.Show("Did test pass ?", "Eye pupil test - Manual, left 8mm, right 1mm", MessageBoxButtons.YesNoCancel);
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

    void TestIrisModeManualSizeB8()
    {
      Byte[] data = new Byte[2];
      data[0] = 1;                                                            //Iris responce to light test. See SimMan3G document 1527729.01 chapter 4.2.3.1                         
      FrmMain.Instance.CommHandler.SendData(eyeMsgGroup, irisSimMode, data);
      // Selector 2 sets both eyes in a single manual-size message, unlike the per-eye checks that
      // send two messages.
      data[0] = 2;                                                            //Both
      data[1] = (byte)eyePupilSizeLevel.mm8;
      FrmMain.Instance.CommHandler.SendData(eyeMsgGroup, irisManualSize, data);

      System.Windows.Forms.MessageBox.Show("The pupil diameter in both eyes shall be close to 8mm" + Environment.NewLine + Environment.NewLine +
                                           "Click OK when done", "Eye pupil test - Manual, both 8mm", MessageBoxButtons.OK);

      Thread.Sleep(1000);
      res = System.Windows.Forms.MessageBox.Show("Did test pass ?", "Eye pupil test - Manual, both 8mm", MessageBoxButtons.YesNoCancel);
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

    /// <summary>
    /// Holds both eyes at 5 mm in sim mode 1. The operator then shines light into each eye to
    /// confirm that the size stays fixed.
    /// </summary>
    void TestIrisModeManualNoResp()
    {
      Byte[] data = new Byte[2];
      data[0] = 1;                                                            //Iris responce to light test. See SimMan3G document 1527729.01 chapter 4.2.3.1
      FrmMain.Instance.CommHandler.SendData(eyeMsgGroup, irisSimMode, data);
      data[0] = 2;                                                            //Both
      data[1] = (byte)eyePupilSizeLevel.mm5;
      FrmMain.Instance.CommHandler.SendData(eyeMsgGroup, irisManualSize, data);

      System.Windows.Forms.MessageBox.Show("Apply direct light to the left eye. Then remove the light." + Environment.NewLine + 
                                           "Apply direct light to the right eye. Then remove the light" + Environment.NewLine + 
                                           "The pupil diameter in both eyes shall be stable at about 5mm" + Environment.NewLine + Environment.NewLine + 
                                           "Click OK when done", "Eye pupil test - Manual, both 5mm", MessageBoxButtons.OK);

      Thread.Sleep(1000);
      res = System.Windows.Forms.MessageBox.Show("Did test pass ?", "Eye pupil test - Manual, both 5mm", MessageBoxButtons.YesNoCancel);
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

    void TestIrisModeAutoAsyncronousDirectR()
    {
      // Sets the left response (selector 0) to 5 mm at all three levels, so light produces no
      // change in that eye. The right eye (selector 1) gets the 1, 5 and 8 mm range. No sim-mode
      // message is sent, so the mode from the previous check stays in effect.
      Byte[] data = new Byte[4];
      data[0] = 0;                                                  //Iris responce to light test. See SimMan3G document 1527729.01 chapter 4.2.3.1
      data[1] = (byte)eyePupilSizeLevel.mm5;                        //Constricted
      data[2] = (byte)eyePupilSizeLevel.mm5;                        //Standard
      data[3] = (byte)eyePupilSizeLevel.mm5;                        //Dilated
      FrmMain.Instance.CommHandler.SendData(eyeMsgGroup, irisResponseSettings, data);
      data[0] = 1;                                                  //Responce in the right iris
      data[1] = (byte)eyePupilSizeLevel.mm1;                        //Constricted
      data[2] = (byte)eyePupilSizeLevel.mm5;                        //Standard
      data[3] = (byte)eyePupilSizeLevel.mm8;                        //Dilated
      FrmMain.Instance.CommHandler.SendData(eyeMsgGroup, irisResponseSettings, data);

      System.Windows.Forms.MessageBox.Show("Apply direct light on the left eye, then the right. " + Environment.NewLine + 
                                           "The pupil diameter in the right eye shall be contracted close to 1mm " + Environment.NewLine + 
                                           "The pupil diameter in the left eye shall not change." + Environment.NewLine + Environment.NewLine + 
                                           "Click OK when done", "Eye pupil test - Auto async right, direct light", MessageBoxButtons.OK);

      Thread.Sleep(1000);
      res = System.Windows.Forms.MessageBox.Show("Did test pass ?", "Eye pupil test - Auto async right, direct light", MessageBoxButtons.YesNoCancel);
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

    void TestIrisModeAutoAsyncronousDirectL()
    {
      // Inverse of the right-eye check: selector 0 gets the 1, 5 and 8 mm range, and selector 1 is
      // held at 5 mm for every level.
      Byte[] data = new Byte[4];
      data[0] = 0;                                                  //Iris responce to light test. See SimMan3G document 1527729.01 chapter 4.2.3.1
      data[1] = (byte)eyePupilSizeLevel.mm1;                        //Constricted
      data[2] = (byte)eyePupilSizeLevel.mm5;                        //Standard
      data[3] = (byte)eyePupilSizeLevel.mm8;                        //Dilated
      FrmMain.Instance.CommHandler.SendData(eyeMsgGroup, irisResponseSettings, data);
      data[0] = 1;                                                  //Responce in the right iris
      data[1] = (byte)eyePupilSizeLevel.mm5;                        //Constricted
      data[2] = (byte)eyePupilSizeLevel.mm5;                        //Standard
      data[3] = (byte)eyePupilSizeLevel.mm5;                        //Dilated
      FrmMain.Instance.CommHandler.SendData(eyeMsgGroup, irisResponseSettings, data);

      System.Windows.Forms.MessageBox.Show("Apply direct light on the left eye, then the right. " + Environment.NewLine + 
                                           "The pupil diameter in the left eye shall be contracted close to 1mm " + Environment.NewLine + 
                                           "The pupil diameter in the right eye shall not change." + Environment.NewLine + Environment.NewLine + 
                                           "Click OK when done", "Eye pupil test - Auto async left, direct light", MessageBoxButtons.OK);

      Thread.Sleep(1000);
      res = System.Windows.Forms.MessageBox.Show("Did test pass ?", "Eye pupil test - Auto async left, direct light", MessageBoxButtons.YesNoCancel);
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

    void TestIrisModeAutoSyncronousNoLight()
    {
      // Sends only sim mode 0 and keeps the response sizes set by the first two checks. With no
      // light, the prompt expects the dilated 8 mm size in both eyes.
      Byte[] data = new Byte[1];
      data[0] = 0;                                                  //Both iris responce to light test. See SimMan3G document 1527729.01 chapter 4.2.3.1
      FrmMain.Instance.CommHandler.SendData(eyeMsgGroup, irisSimMode, data);
      
      System.Windows.Forms.MessageBox.Show("Remove light from the eyes." + Environment.NewLine + 
				                                "The pupil diameter in both eyes shall be dilated close to 8mm" + Environment.NewLine + Environment.NewLine + 
				                                "Click OK when done", "Eye pupil test - Auto sync, no light", MessageBoxButtons.OK);

      Thread.Sleep(1000);
      res = System.Windows.Forms.MessageBox.Show("Did test pass ?", "Eye pupil test - Auto sync, no light", MessageBoxButtons.YesNoCancel);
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

    void TestIrisModeAutoSyncronousDirectL()
    {
      // Records the left sensor reading before asking for light. After the operator's OK, it
      // requires that reading to have risen by at least 2000 before asking the visual question.
      Byte[] data = new Byte[4];
      data[0] = 0;                                                  //Both iris responce to light test. See SimMan3G document 1527729.01 chapter 4.2.3.1
      FrmMain.Instance.CommHandler.SendData(eyeMsgGroup, irisSimMode, data);
      
      // The baseline is taken after the sim-mode message and before the operator is told to apply
      // light.
      lightSenvalL = (UInt16)FrmMain.Instance.LightSenValL;
      // This is the first check in the constructor's sequence, so this matches the Yes the
      // constructor already set.
      m_result = DialogResult.Yes;

      data[0] = 2;                                                  //Responce in both eye iris
      data[1] = (byte)eyePupilSizeLevel.mm1;                        //Constricted
      data[2] = (byte)eyePupilSizeLevel.mm5;                        //Standard
      data[3] = (byte)eyePupilSizeLevel.mm8;                        //Dilated
      FrmMain.Instance.CommHandler.SendData(eyeMsgGroup, irisResponseSettings, data);

      System.Windows.Forms.MessageBox.Show("Apply direct light in the left eye and click OK." + Environment.NewLine + 
				                                "The pupil diameter in both eyes shall be contracted close to 1mm ", "Pupil test - Auto sync left, direct light", MessageBoxButtons.OK);

      Thread.Sleep(1000);
      // Example: a baseline of 1500 needs a reading of at least 3500, so 3499 fails. The sum is
      // computed as int, so a baseline near 65535 does not wrap.
      if (FrmMain.Instance.LightSenValL < (lightSenvalL + 2000))
      {
        System.Windows.Forms.MessageBox.Show("Test failed." + Environment.NewLine + "Left light sensor value before direct light applied: " + lightSenvalL 
        + Environment.NewLine + "Left light sensor value after direct light applied: " + FrmMain.Instance.LightSenValL + Environment.NewLine, 
		    "Eye pupil test - Auto sync left, direct light", MessageBoxButtons.OK);
        m_result = DialogResult.No;
        // A sensor failure returns without clearing cont, so later checks still run. The visual
        // pass question is skipped.
        return;
      }

      res = System.Windows.Forms.MessageBox.Show("Did test pass ?", "Eye pupil test - Auto sync left, direct light", MessageBoxButtons.YesNoCancel);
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

    void TestIrisModeAutoSyncronousDirectR()
    {
      // Right-eye counterpart of the left direct-light check, using the right sensor and its own
      // baseline field. It does not reassign the verdict first.
      Byte[] data = new Byte[4];
      data[0] = 0;                                                  //Both iris responce to light test. See SimMan3G document 1527729.01 chapter 4.2.3.1
      FrmMain.Instance.CommHandler.SendData(eyeMsgGroup, irisSimMode, data);

      lightSenvalR = (UInt16)FrmMain.Instance.LightSenValR;

      data[0] = 2;                                                  //Responce in both eye iris
      data[1] = (byte)eyePupilSizeLevel.mm1;                        //Constricted
      data[2] = (byte)eyePupilSizeLevel.mm5;                        //Standard
      data[3] = (byte)eyePupilSizeLevel.mm8;                        //Dilated
      FrmMain.Instance.CommHandler.SendData(eyeMsgGroup, irisResponseSettings, data);

      System.Windows.Forms.MessageBox.Show("Apply direct light in the right eye and click OK." + Environment.NewLine + 
				                                "The pupil diameter in both eyes shall be contracted close to 1mm ", "Pupil test - Auto sync right, direct light", MessageBoxButtons.OK);

      Thread.Sleep(1000);
      // Same threshold as the left check: the right reading must reach the baseline plus 2000.
      if (FrmMain.Instance.LightSenValR < (lightSenvalR + 2000))
      {
        System.Windows.Forms.MessageBox.Show("Test failed." + Environment.NewLine + "Right light sensor value before direct light applied: " + lightSenvalR 
        + Environment.NewLine + "Right light sensor value after direct light applied: " + FrmMain.Instance.LightSenValR + Environment.NewLine, 
		    "Eye pupil test - Auto sync right, direct light", MessageBoxButtons.OK);
        m_result = DialogResult.No;
        return;
      }


      res = System.Windows.Forms.MessageBox.Show("Did test pass ?", "Eye pupil test - Auto sync right, direct light", MessageBoxButtons.YesNoCancel);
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

    /// <summary>
    /// Read after the constructor returns, when every check has already run.
    /// </summary>
    public DialogResult TestResult
    {
      get
      {
        return (m_result);
      }
    }
  }
}
