// Stand-in for Visual Studio, the host program that loads the MacrosManager add-in: not Visual Studio.
// One object serves as its _DTE, AddIn and Commands, and answers only the members that Connect and
// MainForm call; ExecuteCommand prints the macro that Visual Studio would run, and runs none.
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Windows.Forms;
using EnvDTE;
using Extensibility;
using MacrosManager;

namespace VisualStudio
{
	public class VisualStudio : RealProxy, IRemotingTypeInfo
	{
		private string progID;
		public string Command=null;

		public VisualStudio(string addInProgID) : base(typeof(_DTE))
		{
			progID=addInProgID;
		}

		public string TypeName
		{
			get
			{
				return typeof(_DTE).FullName;
			}
			set
			{
			}
		}

		public bool CanCastTo(Type type, object o)
		{
			return true;
		}

		public override IMessage Invoke(IMessage msg)
		{
			IMethodCallMessage call=(IMethodCallMessage)msg;
			object result=null;
			if (call.MethodName=="get_Commands")
				result=GetTransparentProxy();
			else if (call.MethodName=="get_ProgID")
				result=progID;
			else if (call.MethodName=="AddNamedCommand")
				Command=progID+"."+call.GetArg(1);
			else if (call.MethodName=="ExecuteCommand")
				Console.WriteLine("ExecuteCommand("+call.GetArg(0)+", \""+call.GetArg(1)+"\")");
			else
				return new ReturnMessage(new NotSupportedException(call.MethodName),call);
			return new ReturnMessage(result,call.Args,call.ArgCount,call.LogicalCallContext,call);
		}

		[STAThread]
		public static void Main()
		{
			VisualStudio vs=new VisualStudio(typeof(Connect).FullName);
			object dte=vs.GetTransparentProxy();
			Connect addIn=new Connect();
			Array custom=new object[0];
			vsCommandStatus status=vsCommandStatus.vsCommandStatusUnsupported;
			object text=null, varIn=null, varOut=null;
			bool handled=false;
			addIn.OnConnection(dte,ext_ConnectMode.ext_cm_UISetup,dte,ref custom);
			addIn.QueryStatus(vs.Command,vsCommandStatusTextWanted.vsCommandStatusTextWantedNone,ref status,ref text);
			if ((status&vsCommandStatus.vsCommandStatusEnabled)!=0)
				addIn.Exec(vs.Command,vsCommandExecOption.vsCommandExecOptionDoDefault,ref varIn,ref varOut,ref handled);
			if (MainForm.IsAlive)
				Application.Run(MainForm.GetInstance((_DTE)dte));
			addIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown,ref custom);
		}
	}
}
