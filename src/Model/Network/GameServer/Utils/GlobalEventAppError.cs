using Assets.Model.Network.AuthServer;
using Assets.Model.Network.GameServer.Dto;
using Assets.ViewModel.Common.Navigation;
using Assets.ViewModel.Popups;
using System;

namespace Assets.Model.Network.GameServer.Utils
{
   public abstract class GlobalEventCmdError
   {
      public CmdErrorMessage Message;
      public int TimeoutMs;
      public bool NativePopup;

      public DialogResult Buttons = DialogResult.Ok;
      public Action<DialogResult> ResultProcessingAction;
   }

   public class GlobalEventAuthCmdError : GlobalEventCmdError
   {
      public IAuthCmd Command;

      public string Tag { get { return Command == null ? null : Command.Tag; } }
      public FaultDto FaultDto { get { return Command == null || Command.Response == null ? null : Command.Response.FaultDto; } }
   }

   public class GlobalEventGameCmdError : GlobalEventCmdError
   {
      public IGameCmd Command;

      public string Tag { get { return Command == null ? null : Command.Tag; } }
      public FaultDto FaultDto { get { return Command == null || Command.Response == null ? null : Command.Response.FaultDto; } }
   }
}
