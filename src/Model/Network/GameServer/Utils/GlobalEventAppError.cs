/*
 * Data for a global command error event, in one form for auth commands and one for game commands.
 * It carries the message, display options and an action that takes the chosen DialogResult. Tag
 * and FaultDto are read from the command and its response when present, and are null otherwise.
 */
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

      private string _tag;
      private FaultDto _faultDto;

      /// <summary>
      /// Set directly when the error comes from a wrapper command that holds no auth command.
      /// </summary>
      public string Tag
      {
         // A Tag set explicitly takes precedence over the command's tag; with neither, the result
         // is null.
         get { return _tag ?? (Command == null ? null : Command.Tag); }
         set { _tag = value; }
      }

      public FaultDto FaultDto
      {
         // The fault follows the same precedence: an explicit value first, then the response's
         // FaultDto.
         get { return _faultDto ?? (Command == null || Command.Response == null ? null : Command.Response.FaultDto); }
         set { _faultDto = value; }
      }
   }

   public class GlobalEventGameCmdError : GlobalEventCmdError
   {
      public IGameCmd Command;

      public string Tag { get { return Command == null ? null : Command.Tag; } }
      public FaultDto FaultDto { get { return Command == null || Command.Response == null ? null : Command.Response.FaultDto; } }
   }
}
