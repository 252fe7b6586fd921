/// <summary>
/// Test board sub-signals, numbered from 1; members get consecutive values, so inserting one
/// renumbers everything after it.
/// </summary>
public enum T_TEST_SUB_SIG
{
	M_DRUG_EV_TEST_LED = 1,								//Set drug/eval board test LED
	M_GET_DRUG_EV_EVENTS,							    //Get selection indicated by drug/eval board
	M_EVAL_B_TEST_LED_TOGGLE,                            //Toggle eval board test led
	M_HEAD_B_TEST_LED_TOGGLE,                           //Toggle Head board test led	
	M_GET_NODE_PACKAGE_STATUS,							//Get node package status messages
	M_NODE_PACKAGE_STATUS,								//Node package status messages
	M_TEST_NODE_COMM,									//Start node test
	M_TEST_NODE_COMM_RESULT,		    				//Node test result
	M_TEST_SHOCK,                                       //Start a shock, if all necessary conditions are met
	M_RESET_NODE_PACKAGE_STATUS,                        //Resets node package status
	/// <summary>
	/// Last code, 11; add new codes after it so existing numbers stay unchanged.
	/// </summary>
	M_PACING_VALUE                                      //The milliamphere value of the pacing
}
