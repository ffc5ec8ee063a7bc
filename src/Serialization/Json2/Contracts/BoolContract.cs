/*
 * Reads and writes booleans as the digits 1 and 0, not as true and false.
 */
using System.Text;
using Base.Common.Buffers;

namespace Assets.Serialization.Json2.Contracts
{
	public class BoolContract
	{
		public BoolContract()
		{

		}

        #region Create

        public static bool CreateBool(object value)
        {
            if(value is bool) return (bool)value;
            else
            {
                // Non-bool input must be a string holding an integer; any nonzero value is true,
                // so "0" gives false and "5" gives true.
                return NumberContract.CreateLong((string)value) != 0L;
            }
        }

        #endregion

        public static void Write (TextBuffer json, bool b)
        {
            json.Append(b? '1' : '0');
        }

        public static void WriteStr (StringBuilder json, object bObj)
        {
            bool b = (bool)bObj;
            json.Append(b? '1' : '0');
        }
	}
}
