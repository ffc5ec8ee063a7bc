/*
 * Base for commands that wrap other work behind the ICmd interface. Each instance carries its
 * command name as Tag and a CmdNotifier bound to itself, and callers register handlers fluently
 * before calling Execute. Subclasses implement Execute, set FaultDto or the Dto result, and drive
 * the notifier through its state calls. The non-generic form uses Void as its output type.
 */
using Assets.Model.Network.GameServer.Dto;
using Assets.Model.Network.GameServer.Utils;
using System;

namespace Assets.Model.Network.GameServer
{
   public abstract class WrapperCmd : WrapperCmd<Void>
   {
      protected WrapperCmd(string commandName) : base(commandName)
      {
      }
   }

   public abstract class WrapperCmd<TOutput> : ICmd
   {
      private readonly string _tag;

      protected readonly CmdNotifier<WrapperCmd<TOutput>> Notifier;

      protected WrapperCmd(string commandName)
      {
         _tag = commandName;
         Notifier = new CmdNotifier<WrapperCmd<TOutput>>(this);
      }

      public FaultDto FaultDto { get; protected set; }
      public TOutput Dto { get; protected set; }

      #region Notifier subscription

      /// <summary>
      /// Each If method can be used once per command; the notifier throws on a second handler of
      /// the same kind.
      /// </summary>
      public WrapperCmd<TOutput> IfStarting(Action<WrapperCmd<TOutput>> handler)
      {
         Notifier.SetOnStarting(handler);
         return this;
      }

      public WrapperCmd<TOutput> IfOk(Action<WrapperCmd<TOutput>> handler)
      {
         Notifier.SetOnOk(handler);
         return this;
      }

      public WrapperCmd<TOutput> IfError(Action<WrapperCmd<TOutput>> handler)
      {
         Notifier.SetOnError(handler);
         return this;
      }

      public WrapperCmd<TOutput> IfFinished(Action<WrapperCmd<TOutput>> handler)
      {
         Notifier.SetOnFinished(handler);
         return this;
      }
      
      public WrapperCmd<TOutput> SwitchNotifierToSyncMode ()
      {
         Notifier.SwitchToSyncMode ();
         return this;
      }

      #endregion

      #region ICmd

      public string Tag { get { return _tag; } }
      public abstract void Execute();

      #endregion
   }
}
