/*
 * Hooks the macro window into the host's commands. In UI setup mode, OnConnection registers the
 * MacrosManager command. QueryStatus and Exec answer only to its full name,
 * MacrosManager.Connect.MacrosManager, and Exec shows the single MainForm built on the stored
 * _DTE.
 */
using System;
using Extensibility;
using EnvDTE;

namespace MacrosManager
{
	/// <summary>
	/// Le complément que Visual Studio charge : sa commande ouvre le Macros Manager.
	/// </summary>
	public class Connect : IDTExtensibility2, IDTCommandTarget
	{
		private _DTE applicationObject=null;
		private AddIn addInInstance=null;

		public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
		{
			applicationObject=(_DTE)application;
			addInInstance=(AddIn)addInInst;
			if (connectMode==ext_ConnectMode.ext_cm_UISetup)
			{
				object[] contextGUIDS=new object[] { };
				// Supported and Enabled are separate flag bits, so adding them equals combining
				// them with |.
				applicationObject.Commands.AddNamedCommand(addInInstance,"MacrosManager","Macros Manager","Macros Manager",true,59,ref contextGUIDS,(int)vsCommandStatus.vsCommandStatusSupported+(int)vsCommandStatus.vsCommandStatusEnabled);
			}
		}

		public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
		{
			// Checking IsAlive first means disconnecting with no window open never calls
			// GetInstance.
			if (MainForm.IsAlive)
				MainForm.GetInstance(applicationObject).Close();
		}

		public void OnAddInsUpdate(ref Array custom)
		{
		}

		public void OnStartupComplete(ref Array custom)
		{
		}

		public void OnBeginShutdown(ref Array custom)
		{
		}

		public void QueryStatus(string commandName, vsCommandStatusTextWanted neededText, ref vsCommandStatus status, ref object commandText)
		{
			if (commandName=="MacrosManager.Connect.MacrosManager")
				status=vsCommandStatus.vsCommandStatusSupported|vsCommandStatus.vsCommandStatusEnabled;
		}

		public void Exec(string commandName, vsCommandExecOption executeOption, ref object varIn, ref object varOut, ref bool handled)
		{
			// Reset first, so any other command reports as not handled.
			handled=false;
			if (commandName=="MacrosManager.Connect.MacrosManager")
			{
				MainForm.GetInstance(applicationObject).Show();
				handled=true;
			}
		}
	}
}
