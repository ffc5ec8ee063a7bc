/*
 * Alliance command bases over BaseGameCmd in three shapes: no input or output, input only, and
 * input with output. Each has an Init that builds the AllianceRequest for a server method.
 * BaseAllianceCmd tags the command with the Alliance event category. It sends a successful
 * response to OnOkFull or OnOkPartial, depending on whether the server reports a full alliance
 * refresh.
 */
using Assets.Model.Common.Analytics;
using Assets.Model.Common.Logging;
using Assets.Model.Network.GameServer.Dto;
using Assets.Serialization;

namespace Assets.Model.Network.GameServer
{
    public class AllianceCmd : BaseAllianceCmd<Void, Void>
    { 
        public AllianceCmd()
        {
        }

        protected AllianceRequest<Void> Init(string method)
        {
            return Request = new AllianceRequest<Void>(method, null);
        }
    }

    public class AllianceCmd<TIn> : BaseAllianceCmd<TIn, Void>
    {
        public AllianceCmd()
        {
        }

        protected AllianceRequest<TIn> Init(string method, TIn data)
        {
            return Request = new AllianceRequest<TIn>(method, data);
        }
    }

    public class AllianceCmd<TIn, TOut> : BaseAllianceCmd<TIn, TOut>
    {
        public AllianceCmd()
        {
        }

        protected AllianceRequest<TIn> Init(string method, TIn data)
        {
            return Request = new AllianceRequest<TIn>(method, data);
        }

        protected virtual void OnOkFull(TOut output)
        {
        }

        protected virtual void OnOkPartial(TOut output)
        {
        }

        /// <summary>
        /// Sealed so that subclasses of the typed form override the overloads that receive
        /// Response.Value instead.
        /// </summary>
        protected sealed override void OnOkFull()
        {
            OnOkFull(Response.Value);
        }

        protected sealed override void OnOkPartial()
        {
            OnOkPartial(Response.Value);
        }
    }

    public abstract class BaseAllianceCmd<TIn, TOut> : BaseGameCmd<AllianceRequest<TIn>, AllianceResponse<TOut>>
    {
        protected BaseAllianceCmd()
        {
            EventCategory = EventCategory.Alliance;
        }

        protected virtual void OnOkFull()
        {
        }

        protected virtual void OnOkPartial()
        {
        }

        protected sealed override void OnOk()
        {
            if (Response.FullAllianceRefresh)
            {
                OnOkFull();
            }
            else
            {
                OnOkPartial();
            }
        }
    }
}
