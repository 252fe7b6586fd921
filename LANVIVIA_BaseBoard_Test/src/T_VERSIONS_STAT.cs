/// <summary>
/// Holds one flag per board, recording whether that board has reported its software version.
/// </summary>
public struct T_VERSIONS_STAT
{
	public bool verBBrecieved;			//baseboard SW received
	public bool verIVBrecieved;			//IVboard SW received
	public bool verHeadBrecieved;		//Head SW received
	public bool verValveBrecieved;		//Valve SW received
	public bool verLegBrecieved;		//Leg SW received
	public bool verPulseBrecieved;		//Pulse SW received
	public bool verFPGArecieved;		//FPGA SW received
	public bool checkingOldLegBoard;	//If checking Old Leg Board
	public bool serialSDCReceived;
}
