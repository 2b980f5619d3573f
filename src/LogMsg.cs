namespace BCEngine
{	
	public sealed class LogMsg
	{
		//===============================================
		//  LogMsg Private Class Constructor
		//===============================================
		private LogMsg(){}
		public static System.IO.StreamWriter  _swLogMsg;
		private static System.IO.StreamWriter SwLogMsg
		{
			get {return _swLogMsg;}
		}
		//=========================================================
		// LogMsg Public Static Property MsgOutput
		//=========================================================
		public static LogMsg MsgOutput
		{
			get {return _msgOut;}
		}	
		//=========================================================
		// LogMsg Public Static Member Function OutputMessage()
		//=========================================================
		public static void OutputMessage ( string strMsg )
		{
			
			string strNCBarPath = MessageParser.GetInstallPath();
			// The path is joined by plain concatenation, so GetInstallPath must return a folder
			// ending in a separator or the log lands beside the folder.
			_swLogMsg = new System.IO.StreamWriter(strNCBarPath + "NCBarcode.log" , true);
			
			// Appending opens the file fresh on each call, so every message reaches the end of the
			// log even between separate runs.
			_swLogMsg.Write (strMsg + "\n\n");
			_swLogMsg.Close();
		}
		
		/// <summary>
		/// Sole instance, since the constructor is private.
		/// </summary>
		public static readonly LogMsg _msgOut = new LogMsg();
		
	}// end of class LogMsg....
}// end of namespace BCEngine....
