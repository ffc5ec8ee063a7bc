/*
 * Maps a server fault, which may be null, to the message, the dialog buttons and the popup style
 * shown for it. Each query resolves a handler by asking a fixed list in order, falling back to an
 * unknown-error handler.
 */
using Assets.Model.Common.Errors.Handlers;
using Assets.Model.Common.Logging;
using Assets.Model.Gameplay;
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Assets.Model.Network.GameServer.Dto;
using Assets.Model.Network.GameServer.Utils;
using Assets.ViewModel.Popups;
using JetBrains.Annotations;

namespace Assets.Model.Common.Errors
{
    public class ErrorManager
    {
        private readonly ErrorHandler _unknownErrorHandler = new UnknownErrorHandler();
        /// <summary>
        /// Order is significant: the first handler whose CanProcess returns true wins. A more
        /// specific handler placed after a broader one would never be reached.
        /// </summary>
        private readonly ErrorHandler[] _handlers = new ErrorHandler[]
        {
            new ConnectionErrorHandler(), 
            new ServerErrorHandler(), 
            new SpecificLogicErrorHandler(), 
            new LogicErrorHandler()
        };

        public string SocialData;
        public string UserData;

        public CmdErrorMessage GetMessage(
            [CanBeNull] FaultDto faultDto, 
            ErrorSource source)
        {
            var handler = ResolveHandler(faultDto);
            return handler.GetMessage(faultDto, source);
        }

        public DialogResult GetButtons(
            [CanBeNull] FaultDto faultDto,
            ErrorSource source,
            bool forceRelogin)
        {
            // A forced relogin ignores the fault and always offers relogin plus support.
            if (forceRelogin)
            {
                return DialogResult.Relogin | DialogResult.Support;
            }

            var handler = ResolveHandler(faultDto);
            return handler.GetButtons(faultDto, source);
        }

        public bool NeedNativePopup(
            [CanBeNull] FaultDto faultDto,
            ErrorSource source)
        {
            var handler = ResolveHandler(faultDto);
            return handler.NeedNativePopup(faultDto, source);
        }

        /// <summary>
        /// A null fault is passed to CanProcess unchanged. If no handler accepts it, the unknown
        /// handler is returned, so the result is never null.
        /// </summary>
        public ErrorHandler ResolveHandler(
            FaultDto faultDto)
        {
            foreach (var handler in _handlers)
            {
                if (handler.CanProcess(faultDto))
                {
                    return handler;
                }
            }
            return _unknownErrorHandler;
        }
    }
}
