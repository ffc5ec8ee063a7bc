/*
 * Builds, caches and runs per-type delegates that append a value's JSON text to a TextBuffer, in
 * the same layers as the StringBuilder writer. Write(object) uses the runtime type, Write<T> uses
 * the static type, GetWriter adds null handling for classes and Nullable<T>, and GetRawWriter
 * supplies the type-specific writers made by MakeRawWriter. Caches are static and shared, and
 * while the constrained serialization context reports skipped members, both GetWriter and
 * GetRawWriter key their caches by the current constraints instead of by type. No lock is taken,
 * so two threads may build a writer for the same key at once, and each returns the one it built.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Serialization.Json2.Contracts;
using Base.Common.Buffers;

namespace Assets.Serialization.Json2.Writers
{
    public class Json2WriterT
    {
        /// <summary>
        /// The output buffer, created when none is passed. Serialize returns this same instance, so
        /// each call appends to it.
        /// </summary>
        public readonly TextBuffer Json;

        public Json2WriterT(TextBuffer buf = null)
        {
            Json = buf ?? new TextBuffer(0);
        }

        #region Writer cache

        /// <summary>
        /// GetWriter results keyed by static type, used only while nothing is skipped.
        /// </summary>
        private static readonly Utils.ConcurrentDictionaryCustom<Type, Object> TypeToWriter = new Utils.ConcurrentDictionaryCustom<Type, Object>();
        /// <summary>
        /// GetWriter results keyed by constraints, used while members are skipped.
        /// </summary>
        private static readonly Utils.ConcurrentDictionaryCustom<Utils.SerializationConstraints, Object> ConstrainedKeyToWriter = new Utils.ConcurrentDictionaryCustom<Utils.SerializationConstraints, object>();

        /// <summary>
        /// Root writers for Write(object), keyed by runtime type and stored only while nothing is
        /// skipped.
        /// </summary>
        private static readonly Utils.ConcurrentDictionaryCustom<Type, Action<TextBuffer, object>> TypeToObjWriter = new Utils.ConcurrentDictionaryCustom<Type, Action<TextBuffer, object>>();

        private static readonly Utils.ConcurrentDictionaryCustom<Type, Object> TypeToRawWriterImpl = new Utils.ConcurrentDictionaryCustom<Type, Object>();
        /// <summary>
        /// Raw writers keyed by type when nothing is skipped; the next field holds them keyed by
        /// constraints when something is.
        /// </summary>
        private static readonly Utils.ConcurrentDictionaryCustom<Type, Object> TypeToRawWriter = new Utils.ConcurrentDictionaryCustom<Type, Object>();
        private static readonly Utils.ConcurrentDictionaryCustom<Utils.SerializationConstraints, Object> TypeToConstrainedWriter = new Utils.ConcurrentDictionaryCustom<Utils.SerializationConstraints, Object>();
        #endregion

        public TextBuffer Serialize(object obj)
        {
            Write(obj);
            return Json;
        }

        public void Write(object obj)
        {
            // A null has no runtime type to look up, so the null literal is written directly.
            if (obj == null)
            {
                NullContract.Write(Json);
                return;
            }

            var writer = GetObjWriter(obj.GetType());
            writer(Json, obj);
        }

        public void Write<T>(T obj)
        {
            var writer = GetWriter(typeof(T));
            // For a value-type T the cast boxes obj; for a class or Nullable<T>, the writer
            // handles null itself.
            writer(Json, (object)obj);
        }

        public static Action<TextBuffer, object> GetWriter(Type type)
        {
            Object writer;

            // Writers made while members are skipped are cached here too, under the constraint
            // key, not bypassed.
            Utils.SerializationConstraints constraintKey = null;
            if (!Utils.ConstrainedSerializationContext.IsAnythingSkipped())
            {
                if (TypeToWriter.TryGetValue(type, out writer))
                {
                    return (Action<TextBuffer, object>)writer;
                }
            }
            else
            {
                constraintKey = Utils.ConstrainedSerializationContext.GetCurrentConstraints(type);
                if (ConstrainedKeyToWriter.TryGetValue(constraintKey, out writer))
                {
                    return (Action<TextBuffer, object>)writer;
                }
            }

            // MakeWriter runs outside any lock, so concurrent callers may each build a writer for
            // the same key.
            writer = MakeWriter(type);

            if (constraintKey == null)
            {
                TypeToWriter.TryAdd(type, writer);
            }
            else
            {
                ConstrainedKeyToWriter.TryAdd(constraintKey, writer);
            }

            return (Action<TextBuffer, object>)writer;
        }

        private static Action<TextBuffer, object> MakeWriter(Type type)
        {
            // For example, for long? the long raw writer is wrapped with a null check. Classes get
            // the same check, and other value types use the raw writer directly.
            var underlyingType = Nullable.GetUnderlyingType(type);
            if (underlyingType != null)
            {
                return MakeWriter_Nullable(type);
            }
            if (type.IsClass)
            {
                return MakeWriter_Class(type);
            }
            return Json2WriterT.GetRawWriter(type);
        }

        private static Action<TextBuffer, object> MakeWriter_Nullable(Type type)
        {
            var underlyingType = Nullable.GetUnderlyingType(type);
            if (! underlyingType.IsValueType)
            {
                throw new Exception("should be value type");
            }

            var writer = Json2WriterT.GetRawWriter(underlyingType);
            return (json, obj) =>
                       {
                           // A boxed Nullable<T> without a value arrives here as null.
                           if (obj != null)
                           {
                               writer(json, obj);
                           }
                           else
                           {
                               NullContract.Write(json);
                           }
                       };
        }

        private static Action<TextBuffer, object> MakeWriter_Class(Type type)
        {
            if (!type.IsClass)
            {
                throw new Exception("Should be class");
            }

            var writer = Json2WriterT.GetRawWriter(type);
            return (json, obj) =>
                       {
                           if (obj != null)
                           {
                               writer(json, obj);
                           }
                           else
                           {
                               NullContract.Write(json);
                           }
                       };
        }

        /// <summary>
        /// No null wrapper is added, because Write(object) handles null before calling this.
        /// </summary>
        private static Action<TextBuffer, object> GetObjWriter(Type type)
        {
            Action<TextBuffer, object> action;
            var skipped = Utils.ConstrainedSerializationContext.IsAnythingSkipped();
            if (!skipped && TypeToObjWriter.TryGetValue(type, out action))
            {
                return action;
            }

            action = MakeObjRootWriter(type);

            if (!skipped)
            {
                TypeToObjWriter.TryAdd(type, action);
            }
            return action;
        }

        private static Action<TextBuffer, object> MakeObjRootWriter(Type type)
        {
            var writer = Json2WriterT.GetRawWriter(type);
            return writer;
        }

        /// <summary>
        /// Looks up by type or by constraint key, then builds and stores; nothing is registered for
        /// the type while its writer is being built.
        /// </summary>
        public static Action<TextBuffer, object> GetRawWriter(Type type)
        {
            Object writer;
            Utils.SerializationConstraints constraintKey = null;
            if (!Utils.ConstrainedSerializationContext.IsAnythingSkipped())
            {
                if (TypeToRawWriter.TryGetValue(type, out writer))
                {
                    return (Action<TextBuffer, object>) writer;
                }
            }
            else
            {
                constraintKey = Utils.ConstrainedSerializationContext.GetCurrentConstraints(type);
                if (TypeToConstrainedWriter.TryGetValue(constraintKey, out writer))
                {
                    return (Action<TextBuffer, object>)writer;
                }
            }

            writer = MakeRawWriter(type);

            if (constraintKey != null)
            {
                TypeToConstrainedWriter.TryAdd(constraintKey, writer);
            }
            else
            {
                TypeToRawWriter.TryAdd(type, writer);
            }
            return (Action<TextBuffer, object>)writer;
        }

        private static Action<TextBuffer, object> MakeRawWriter(Type type)
        {
            var underlyingType = Nullable.GetUnderlyingType(type);

            if (underlyingType != null)
            {
                throw new ArgumentException("Nullable type must be processed by JSON non raw writer");
            }

            // Typed as object so the as-cast after the try checks what each branch produced.
            object writer = null;

            try
            {
                // Branch order matters. String, char[] and byte[] are IEnumerable, and every
                // IDictionary is IEnumerable, so each is tested before the general IEnumerable
                // branch.
                if (type == typeof(string))
                {
                    // Each lambda unboxes to the exact type its branch tested, which unboxing
                    // requires.
                    writer = new Action<TextBuffer, object>((json, obj) => StringContract.WriteString(json, (string)obj));
                }
                else if (type == typeof(char[]))
                {
                    writer = new Action<TextBuffer, object>((json, obj) => StringContract.WriteCharArray(json, (char[])obj));
                }
                else if (type == typeof(TextBuffer))
                {
                    writer = new Action<TextBuffer, object>((json, obj) => StringContract.WriteTextBuffer(json, (TextBuffer)obj));
                }
                else if (type == typeof(char))
                {
                    writer = new Action<TextBuffer, object>((json, obj) => StringContract.WriteChar(json, (char)obj));
                }
                else if (type == typeof(Guid))
                {
                    writer = new Action<TextBuffer, object>((json, obj) => GuidContract.Write(json, (Guid)obj));
                }
                else if (type == typeof(bool))
                {
                    writer = new Action<TextBuffer, object>((json, obj) => BoolContract.Write(json, (bool)obj));
                }
                else if (type == typeof(int)  || type == typeof(long)  || type == typeof(byte) 
                      || type == typeof(short)|| type == typeof(sbyte) || type == typeof(ushort) 
                      || type == typeof(uint) || type == typeof(ulong))
                {
                    // The method group takes the boxed value as it is, so one writer serves all
                    // eight integer types.
                    writer = new Action<TextBuffer, object>(NumberContract.WriteInt);
                }
                else if (type == typeof(double) || type == typeof(float))
                {
                    writer = new Action<TextBuffer, object>(NumberContract.WriteDouble);
                }
                else if (type == typeof(DateTime))
                {
                    writer = new Action<TextBuffer, object>((json, obj) => DateTimeContract.Write(json, (DateTime)obj));
                }
                else if (type == typeof(TimeSpan))
                {
                    writer = new Action<TextBuffer, object>((json, obj) => DateTimeContract.WriteTimeSpan(json, (TimeSpan)obj));
                }
                else if (type.IsEnum)
                {
                    // Binds the static EnumContract.WriteEnum as the delegate. If that method is
                    // missing or its signature differs, the exception is caught and wrapped below.
                    writer = Delegate.CreateDelegate(typeof(Action<TextBuffer, object>), typeof(EnumContract).GetMethod("WriteEnum")) as Action<TextBuffer, object>;
                }
                else if (type == typeof(byte[]))
                {
                    writer = new Action<TextBuffer, object>((json, obj) => ArrayContract.Write(json, (byte[])obj));
                }
                else if (typeof(IDictionary).IsAssignableFrom(type))
                {
                    // Returned directly, skipping the null and cast checks after the try.
                    return DictionaryContract.MakeWriter(type);
                }
                else if (typeof(IEnumerable).IsAssignableFrom(type))
                {
                    writer = ArrayContract.MakeWriter(type);
                }
                else if (type.IsClass)
                {
                    // Value types not matched above, including decimal and unlisted structs, leave
                    // writer null and reach the unsupported-type exception.
                    writer = ObjectContract.MakeWriter(type);
                }
            }
            catch (Exception exc)
            {
                // Any exception from a contract, including a Json2Exception, is wrapped with this
                // type's name.
                throw new Json2Exception($"Unexpected error during JSON writer generation for type {type.FullName}:\r\n{exc}", exc);
            }

            if (writer == null)
            {
                throw new Json2Exception("Unable to generate JSON writer for unsupported type " + type.FullName, null);
            }

            var result = writer as Action<TextBuffer, object>;
            if (result == null)
            {
                throw new Json2Exception("Invalid JSON writer was generated for type " + type.FullName, null);
            }

            return result;
        }
    }
}
