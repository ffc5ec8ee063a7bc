using System;
using Assets.Model.Gameplay.Users;

namespace Assets.Model.Gameplay
{
    /// <summary>
    /// A reference to an object of the user's data that may be kept outside a context and read
    /// again under a later one. It belongs to the user session it was taken in: under another
    /// session's context it gives null.
    /// </summary>
    public struct UserRef<T> : IEquatable<UserRef<T>> where T : class
    {
        private T _object;
        private UserWrapper _owner;

        public UserRef(UserReadContext user, T obj)
        {
            _object = obj;
            _owner = obj == null ? null : user.Wrapper;
        }

        public bool IsNull
        {
            get { return _object == null; }
        }

        public T Get(UserReadContext user)
        {
            if (_object == null)
                return null;
            return ReferenceEquals(user.Owner, _owner) ? _object : null;
        }

        public void Set(UserReadContext user, T obj)
        {
            this = new UserRef<T>(user, obj);
        }

        public void Reset()
        {
            this = default(UserRef<T>);
        }

        public bool Equals(UserRef<T> other)
        {
            return ReferenceEquals(_object, other._object) && ReferenceEquals(_owner, other._owner);
        }

        public override bool Equals(object obj)
        {
            return obj is UserRef<T> && Equals((UserRef<T>) obj);
        }

        public override int GetHashCode()
        {
            return _object == null ? 0 : _object.GetHashCode();
        }

        public static bool operator ==(UserRef<T> a, UserRef<T> b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(UserRef<T> a, UserRef<T> b)
        {
            return !a.Equals(b);
        }
    }

    public static class UserRef
    {
        public static UserRef<T> Make<T>(UserReadContext user, T obj) where T : class
        {
            return new UserRef<T>(user, obj);
        }
    }
}
