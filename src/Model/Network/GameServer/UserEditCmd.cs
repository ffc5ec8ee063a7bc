/*
 * Adapts UserEditCmd<Void, TOut> for commands that send no input. Init builds a request with a
 * null Void value. Each hook of the two-argument base (validate, pre-edit, edit, full-refresh
 * edit, undo) is sealed and forwards to an overload without the input parameter, which subclasses
 * override instead.
 */
using Assets.Model.Gameplay;

namespace Assets.Model.Network.GameServer
{
   public abstract class UserEditCmd<TOut> : UserEditCmd<Void, TOut>
   {
      protected UserRequest<Void> Init (string method)
      {
         return Request = new UserRequest<Void> (method, null);
      }

      protected virtual void Validate (UserReadContext user)
      {
      }

      protected virtual void PreEdit (UserEditContext user)
      {
      }

      protected virtual void Edit (UserEditContext user, TOut output)
      {
      }

      protected virtual void EditOnFullUserRefresh(UserEditContext user, TOut output)
      {
      }

      protected virtual void Undo (UserEditContext user)
      {
      }

      protected sealed override void Validate (UserReadContext user, Void input)
      {
         Validate (user);
      }

      protected sealed override void PreEdit (UserEditContext user, Void input)
      {
         PreEdit (user);
      }

      protected sealed override void Edit (UserEditContext user, Void input, TOut output)
      {
         Edit (user, output);
      }

      protected sealed override void EditOnFullUserRefresh(UserEditContext user, Void input, TOut output)
      {
         EditOnFullUserRefresh(user, output);
      }

      protected sealed override void Undo (UserEditContext user, Void input)
      {
         Undo (user);
      }
   }
}
