/*
 * Writes any object as JSON into a TextBuffer by testing its runtime type in a fixed order and
 * handing it to the matching contract writer. Dictionaries, sequences and plain objects receive
 * the writer itself, so they can call Write again for nested values; the shared buffer, the
 * null-output flag and the public Depth counter travel with it. The order matters: string, char[]
 * and byte[] are matched before the generic IEnumerable case, and IDictionary is matched before
 * IEnumerable too. Anything not matched falls through to ObjectContract.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Assets.Serialization.Json2.Contracts;
using Assets.Serialization.Json2.Utils;
using Base.Common.Buffers;
namespace Assets.Serialization.Json2.Writers
{
    /// <summary>
    /// This class encapsulates the JSON serialization logic
    /// </summary>
    public class Json2Writer
    {
        public readonly bool SerializeNulls;
        public readonly TextBuffer Json;
        public int Depth;

        /// <summary>
        /// With no buffer given, a fresh one is created. With a buffer given, output goes into that
        /// buffer.
        /// </summary>
        public Json2Writer(TextBuffer buf = null, bool serializeNulls = false)
        {
            Json = buf ?? new TextBuffer(0);
            SerializeNulls = serializeNulls;
        }

        /// <summary>
        /// Returns the writer's own buffer after writing, not a separate copy.
        /// </summary>
        public TextBuffer Serialize(object obj)
        {
            Write(obj);
            return Json;
        }

        public void Write(object obj)
        {
            // DBNull is written the same way as a null reference.
            if (obj == null || obj is DBNull)
            {
                NullContract.Write(Json);
                return;
            }
            if (obj is string)
            {
                StringContract.WriteString(Json, (string)obj);
                return;
            }

            if (obj is char[])
            {
                StringContract.WriteCharArray(Json, (char[])obj);
                return;
            }
            if (obj is TextBuffer)
            {
                StringContract.WriteTextBuffer(Json, (TextBuffer)obj);
                return;
            }
            if (obj is char)
            {
                StringContract.WriteChar(Json, (char)obj);
                return;
            }

            if (obj is Guid)
            {
                GuidContract.Write(Json, (Guid)obj);
                return;
            }

            if (obj is bool)
            {
                BoolContract.Write(Json, (bool)obj);
                return;
            }
            if (obj is int || obj is long || obj is byte || obj is short || obj is sbyte || obj is ushort || obj is uint || obj is ulong)
            {
                NumberContract.WriteLong(Json, obj);
                return;
            }

            if (obj is double || obj is float)
            {
                NumberContract.WriteFloat(Json, obj);
                return;
            }
            if (obj is decimal)
            {
                NumberContract.WriteDecimal(Json, (Decimal)obj);
                return;
            }

            if (obj is DateTime)
            {
                DateTimeContract.Write(Json, (DateTime)obj);
                return;
            }
            if (obj is TimeSpan)
            {
                DateTimeContract.WriteTimeSpan(Json, (TimeSpan)obj);
                return;
            }

            if (obj is IDictionary)
            {
                DictionaryContract.Write(this, (IDictionary)obj);
                return;
            }

            if (obj is byte[])
            {
                ArrayContract.Write(Json, (byte[])obj);
                return;
            }

            if (obj is IEnumerable)
            {
                Type objectType = obj.GetType();
                // Stacks are copied before writing, because a stack enumerates from the top down.
                // Copying reverses that order: after pushing 1, 2, 3, the original enumerates 3,
                // 2, 1, the copy pushes them in that order and then enumerates 1, 2, 3, which is
                // push order.
                if (obj is Stack || (objectType.IsGenericType && 
                    objectType == typeof (Stack<>).MakeGenericType(new[]{objectType.GetGenericArguments()[0]})))
                {
                    ArrayContract.Write(this, new Stack((ICollection)obj));
                }
                else
                {
                    ArrayContract.Write(this, (IEnumerable)obj);
                }
                return;
            }

            // A boxed enum does not match any of the numeric checks above, so it reaches this
            // case.
            if (obj is Enum)
            {
                EnumContract.Write(Json, obj);
                return;
            }

            ObjectContract.Write(this, obj);
        }
    }
}
