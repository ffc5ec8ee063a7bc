/*
 * Builds, caches and runs per-type delegates that append a value's JSON text to a StringBuilder.
 * Write(object) picks a writer by the value's runtime type and Write<T> by the static type T;
 * GetWriter wraps classes and Nullable<T> so that null becomes a JSON null before the
 * type-specific raw writer from GetRawWriter runs. MakeRawWriter picks that raw writer from the
 * contract classes by type. All caches are static and shared by every instance, and while the
 * constrained serialization context reports skipped members, the type-keyed caches are bypassed
 * and raw writers are cached under a constraint key instead. Raw writers are built under one lock,
 * and a placeholder is registered first so that a type reached again during its own build gets a
 * working delegate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Assets.Serialization.Json2.Contracts;
using Base.Common.Buffers;

namespace Assets.Serialization.Json2.Writers
{
    public class Json2WriterStrT
    {
        /// <summary>
        /// The output buffer. Serialize returns this same instance, so each call appends after
        /// whatever is already there.
        /// </summary>
        public readonly StringBuilder Json;

        public Json2WriterStrT(StringBuilder sb = null)
        {
            Json = sb ?? new StringBuilder();
        }

        #region Writer cache

        /// <summary>
        /// Null-handling writers from GetWriter, keyed by static type and filled only while nothing
        /// is skipped.
        /// </summary>
        private static readonly Utils.ConcurrentDictionaryCustom<Type, Object> TypeToWriter = new Utils.ConcurrentDictionaryCustom<Type, Object>();
        /// <summary>
        /// Root writers for the runtime types used by Write(object), filled only while nothing is
        /// skipped.
        /// </summary>
        private static readonly Utils.ConcurrentDictionaryCustom<Type, Action<StringBuilder, object>> TypeToObjWriter = new Utils.ConcurrentDictionaryCustom<Type, Action<StringBuilder, object>>();

        /// <summary>
        /// Guards the two plain Dictionary fields below, which are read and written only inside
        /// this lock.
        /// </summary>
        private static readonly object WriterMakerLock = new object();
        /// <summary>
        /// Under the lock, holds a placeholder while a type's raw writer is being built and the
        /// finished writer afterwards.
        /// </summary>
        private static readonly Dictionary<Type, Object> TypeToRawWriterImpl = new Dictionary<Type, object>();
        /// <summary>
        /// Finished raw writers, read without the lock on the fast path of GetRawWriter.
        /// </summary>
        private static readonly Utils.ConcurrentDictionaryCustom<Type, Object> TypeToRawWriter = new Utils.ConcurrentDictionaryCustom<Type, Object>();
        /// <summary>
        /// These two have the same roles as the two type-keyed caches above, but are keyed by the
        /// current constraints for a type while members are skipped.
        /// </summary>
        private static readonly Dictionary<Utils.SerializationConstraints, Object> TypeToConstrainedWriterImpl = new Dictionary<Utils.SerializationConstraints, Object>();
        private static readonly Utils.ConcurrentDictionaryCustom<Utils.SerializationConstraints, Object> TypeToConstrainedWriter = new Utils.ConcurrentDictionaryCustom<Utils.SerializationConstraints, Object>();
        #endregion

        /// <summary>
        /// Calling Serialize twice on one instance appends two values back to back with no
        /// separator.
        /// </summary>
        public StringBuilder Serialize(object obj)
        {
            Write(obj);
            return Json;
        }

        public void Write(object obj)
        {
            // A null has no runtime type to look up, so the null literal is written directly.
            if (obj == null)
            {
                NullContract.WriteStr(Json);
                return;
            }

            // Because the runtime type is used, an instance of a derived class passed as its base
            // type is written with its own writer.
            var writer = GetObjWriter(obj.GetType());
            writer(Json, obj);
        }

        public void Write<T>(T obj)
        {
            // For a value-type T the cast boxes obj; for a class or Nullable<T>, the writer from
            // GetWriter handles null itself.
            var writer = GetWriter(typeof(T));
            writer(Json, (object)obj);
        }

        public static Action<StringBuilder, object> GetWriter(Type type)
        {
            Object writer;
            // Read once so the lookup and the store below follow the same mode. While something is
            // skipped, a new wrapper is made on every call and is not stored.
            var skipped = Utils.ConstrainedSerializationContext.IsAnythingSkipped();
            if (!skipped && TypeToWriter.TryGetValue(type, out writer))
            {
                return (Action<StringBuilder, object>)writer;
            }
            writer = MakeWriter(type);
            if (!skipped)
            {
                TypeToWriter.TryAdd(type, writer);
            }
            return (Action<StringBuilder, object>)writer;
        }

        private static Action<StringBuilder, object> MakeWriter(Type type)
        {
            // For int? the underlying type is int, so the int raw writer is wrapped with a null
            // check.
            var underlyingType = Nullable.GetUnderlyingType(type);
            if (underlyingType != null)
            {
                return MakeWriter_Nullable(type, underlyingType);
            }
            // Classes get a null check too; the remaining value types cannot be null and go to the
            // raw writer as they are.
            if (type.IsClass)
            {
                return MakeWriter_Class(type);
            }
            return Json2WriterStrT.GetRawWriter(type);
        }

        private static Action<StringBuilder, object> MakeWriter_Nullable(Type nullableType, Type underlyingType)
        {
            if (!underlyingType.IsValueType)
            {
                throw new Exception("should be value type");
            }

            var writer = Json2WriterStrT.GetRawWriter(underlyingType);
            return (json, obj) =>
            {
                // A boxed Nullable<T> with no value arrives here as null.
                if (obj != null)
                {
                    writer(json, obj);
                }
                else
                {
                    NullContract.WriteStr(json);
                }
            };
        }

        private static Action<StringBuilder, object> MakeWriter_Class(Type type)
        {
            if (!type.IsClass)
            {
                throw new Exception("should be class");
            }

            var writer = Json2WriterStrT.GetRawWriter(type);
            return (json, obj) =>
            {
                if (obj != null)
                {
                    writer(json, obj);
                }
                else
                {
                    NullContract.WriteStr(json);
                }
            };
        }

        /// <summary>
        /// No null wrapper is added, because Write(object) has already written null before calling
        /// this.
        /// </summary>
        private static Action<StringBuilder, object> GetObjWriter(Type type)
        {
            Action<StringBuilder, object> action;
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

        private static Action<StringBuilder, object> MakeObjRootWriter(Type type)
        {
            var writer = Json2WriterStrT.GetRawWriter(type);
            return writer;
        }

        /// <summary>
        /// Checks the published cache without the lock, then again under the lock, because another
        /// thread may have finished the same writer while this one waited.
        /// </summary>
        public static Action<StringBuilder, object> GetRawWriter(Type type)
        {
            Object writer;
            Utils.SerializationConstraints constraintKey = null;
            if (!Utils.ConstrainedSerializationContext.IsAnythingSkipped())
            {
                if (TypeToRawWriter.TryGetValue(type, out writer))
                {
                    return (Action<StringBuilder, object>)writer;
                }
            }
            else
            {
                // A non-null constraintKey marks the constrained path through the rest of this
                // method.
                constraintKey = Utils.ConstrainedSerializationContext.GetCurrentConstraints(type);
                if (TypeToConstrainedWriter.TryGetValue(constraintKey, out writer))
                {
                    return (Action<StringBuilder, object>)writer;
                }
            }

            lock (WriterMakerLock)
            {
                if (constraintKey == null)
                {
                    if (TypeToRawWriter.TryGetValue(type, out writer))
                    {
                        return (Action<StringBuilder, object>)writer;
                    }
                }
                else
                {
                    if (TypeToConstrainedWriter.TryGetValue(constraintKey, out writer))
                    {
                        return (Action<StringBuilder, object>)writer;
                    }
                }

                try
                {
                    if (constraintKey == null)
                    {
                        // A hit here can be the placeholder of a type that is still being built.
                        // The lock is reentrant, so a type that refers to itself, directly or
                        // through a member, reaches this point on the same thread.
                        if (TypeToRawWriterImpl.TryGetValue(type, out writer))
                        {
                            return (Action<StringBuilder, object>)writer;
                        }
                    }
                    else
                    {
                        if (TypeToConstrainedWriterImpl.TryGetValue(constraintKey, out writer))
                        {
                            return (Action<StringBuilder, object>)writer;
                        }
                    }

                    Action<StringBuilder, object> realWriter = null;
                    // On its first call the placeholder runs GetRawWriter again, which by then
                    // finds the finished writer, and it keeps that writer in realWriter for later
                    // calls.
                    var placeholder = new Action<StringBuilder, object>((sb, v) => (realWriter ?? (realWriter = GetRawWriter(type)))(sb, v));
                    if (constraintKey == null)
                    {
                        TypeToRawWriterImpl.Add(type, placeholder);
                    }
                    else
                    {
                        TypeToConstrainedWriterImpl.Add(constraintKey, placeholder);
                    }

                    // Building may recurse into GetRawWriter for member or element types, which is
                    // why the placeholder is registered first.
                    writer = MakeRawWriter(type);

                    if (constraintKey == null)
                    {
                        // Replace the placeholder with the real writer, then publish it for
                        // lookups made without the lock.
                        TypeToRawWriterImpl[type] = writer;
                        TypeToRawWriter.TryAdd(type, writer);
                    }
                    else
                    {
                        TypeToConstrainedWriterImpl[constraintKey] = writer;
                        TypeToConstrainedWriter.SetValue(constraintKey, writer);
                    }

                    return (Action<StringBuilder, object>)writer;
                }
                catch
                {
                    // Dropping the placeholder lets a later call start a fresh build instead of
                    // finding an entry for a writer that never completed.
                    if (constraintKey == null)
                    {
                        TypeToRawWriterImpl.Remove(type);
                    }
                    else
                    {
                        TypeToConstrainedWriterImpl.Remove(constraintKey);
                    }
                    throw;
                }
            }
        }

        private static Action<StringBuilder, object> MakeRawWriter(Type type)
        {
            // Nullable types are wrapped by MakeWriter_Nullable, which passes only the underlying
            // type here.
            var underlyingType = Nullable.GetUnderlyingType(type);

            if (underlyingType != null)
            {
                throw new ArgumentException("Nullable type must be processed by JSON non raw writer");
            }

            Action<StringBuilder, object> writer = null;

            try
            {
                // Branch order matters. String, char[] and byte[] are IEnumerable, and every
                // IDictionary is IEnumerable, so each is tested before the general IEnumerable
                // branch.
                if (type == typeof(string))
                {
                    writer = StringContract.WriteStringStr;
                }
                else if (type == typeof(char[]))
                {
                    writer = StringContract.WriteCharArrayStr;
                }
                else if (type == typeof(TextBuffer))
                {
                    writer = StringContract.WriteTextBufferStr;
                }
                else if (type == typeof(char))
                {
                    writer = StringContract.WriteCharStr;
                }
                else if (type == typeof(Guid))
                {
                    writer = GuidContract.WriteStr;
                }
                else if (type == typeof(bool))
                {
                    writer = BoolContract.WriteStr;
                }
                else if (type == typeof(int) || type == typeof(long) || type == typeof(byte)
                    || type == typeof(short) || type == typeof(sbyte) || type == typeof(ushort)
                    || type == typeof(uint) || type == typeof(ulong))
                {
                    // All eight integer types share one writer, which receives the boxed value.
                    writer = NumberContract.WriteIntStr;
                }
                else if (type == typeof(double) || type == typeof(float))
                {
                    writer = NumberContract.WriteDoubleStr;
                }
                else if (type == typeof(decimal))
                {
                    writer = NumberContract.WriteDecimalStr;
                }
                else if (type == typeof(DateTime))
                {
                    writer = DateTimeContract.WriteStr;
                }
                else if (type == typeof(TimeSpan))
                {
                    writer = DateTimeContract.WriteTimeSpanStr;
                }
                else if (type.IsEnum)
                {
                    writer = EnumContract.WriteEnumStr;
                }
                else if (type == typeof(byte[]))
                {
                    writer = ArrayContract.WriteStr;
                }
                else if (typeof(IDictionary).IsAssignableFrom(type))
                {
                    // Returns directly and skips the null and type checks after the try;
                    // exceptions from it are still wrapped below.
                    return DictionaryContract.MakeWriterStr(type);
                }
                else if (typeof(IEnumerable).IsAssignableFrom(type))
                {
                    writer = ArrayContract.MakeWriterStr(type);
                }
                else if (type.IsClass)
                {
                    // Any other class gets its writer from ObjectContract. A struct not listed
                    // above leaves writer null and ends in the unsupported-type exception.
                    writer = ObjectContract.MakeWriterStr(type);
                }
            }
            catch (Exception exc)
            {
                // Any exception from a contract, including a Json2Exception, is wrapped again with
                // this type's name.
                throw new Json2Exception($"Unexpected error during JSON writer generation for type {type.FullName}:\r\n{exc}", exc);
            }

            if (writer == null)
            {
                throw new Json2Exception("Unable to generate JSON writer for unsupported type " + type.FullName, null);
            }

            var result = writer as Action<StringBuilder, object>;
            if (result == null)
            {
                throw new Json2Exception("Invalid JSON writer was generated for type " + type.FullName, null);
            }

            return result;
        }
    }
}
