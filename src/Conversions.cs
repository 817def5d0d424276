/*
 * Static helpers that convert text between binary-digit and hexadecimal form, test whether a boxed
 * value has a numeric type, and parse strings into numbers. The methods are independent and keep
 * no state. The parse helpers return 0 or -1 instead of throwing on bad input, and
 * ConvertObjectToInt also reports bad input to the user in an error dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AutoEthernetAnalyser
{
    public static class Conversions
    {
        /// <summary>Converts input string of binary digits to corresponding hex values</summary>
        public static string BinaryToHex(string binary)
        {
            // Null, empty and the "N/A" placeholder that the table code writes for empty cells are
            // returned unchanged.
            if (string.IsNullOrEmpty(binary) || string.Compare(binary, "N/A") == 0)
            {
                return binary;
            }
            // Every character other than '0' or '1' is removed, so spaces or separators in the
            // input are ignored; i-- rechecks the character that shifts into the removed slot.
            for (int i = 0; i < binary.Length; i++)
            {
                char check = binary[i];
                if (check != '0' && check != '1')
                {
                    binary = binary.Remove(i, 1);
                    i--;
                }
            }
            var output = new StringBuilder(binary.Length / 8 + 1);
            // Left-padding to a whole number of bytes keeps the value: "10101" becomes "00010101",
            // which yields "15".
            if (binary.Length % 8 != 0)
            {
                binary = binary.PadLeft(((binary.Length / 8) + 1) * 8, '0');
            }
            for (var i = 0; i < binary.Length; i += 8)
            {
                if (binary.Length >= i + 8)
                {
                    String hexStr = binary.Substring(i, 8);
                    // Each 8-bit group becomes two upper-case hex digits.
                    output.AppendFormat("{0:X2}", Convert.ToByte(hexStr, 2));
                }
            }

            return output.ToString();
        }
        /// <summary>Converts input string data to binary values (from corresponding hex values)</summary>
        public static string HexToBinary(string hexvalue)
        {
            // Stays empty when parsing fails, because the joined result is only assigned after
            // every character has converted.
            string binval = "";
            try
            {
                // Each hex character expands to exactly four bits, so "A3" gives "1010" + "0011" =
                // "10100011"; a non-hex character throws FormatException, which is caught below
                // and printed to the console.
                binval = string.Join(string.Empty,
                              hexvalue.Select(
                                 c => Convert.ToString(Convert.ToUInt32(c.ToString(), 16), 2).PadLeft(4, '0')
                              )
                            );
            }
            catch (System.FormatException e)
            {
                Console.WriteLine(e);
            }
            return binval;
        }
        public static bool IsNumber(this object value)
        {
            // True only for a boxed value of one of the built-in numeric types; null and numeric
            // strings give false.
            return value is sbyte
                    || value is byte
                    || value is short
                    || value is ushort
                    || value is int
                    || value is uint
                    || value is long
                    || value is ulong
                    || value is float
                    || value is double
                    || value is decimal;
        }
        public static bool IsInteger(this object value)
        {
            // Same test as IsNumber but without float and double; every decimal counts, whatever
            // its value.
            return value is sbyte
                    || value is byte
                    || value is short
                    || value is ushort
                    || value is int
                    || value is uint
                    || value is long
                    || value is ulong
                    || value is decimal;
        }
        public static uint ConvertToUInt(string str)
        {
            uint uintVal = 0;
            if(!UInt32.TryParse(str, out uintVal))
            {
                // Failure returns 0, which callers cannot tell apart from a parsed "0".
                return 0;
            }
            return uintVal;
        }
        public static int ConvertToInt(string str)
        {
            int intVal = 0;
            // Out-of-range or non-numeric text also gives 0.
            if (!Int32.TryParse(str, out intVal))
            {
                return 0;
            }
            return intVal;
        }
        public static double ConvertToDouble(string str)
        {
            double dblVal = 0.0;
            // Parses with the current culture's number format; failure returns 0.
            if (!Double.TryParse(str, out dblVal))
            {
                return 0;
            }
            return dblVal;
        }
        public static bool ConvertObjectToInt(object input, out int outID)
        {
            // -1 is the output whenever false is returned; only string input is parsed, so a boxed
            // int is rejected as well.
            outID = -1;
            if (input.GetType() == typeof(string))
            {
                string inStr = input.ToString();
                if (int.TryParse(inStr, out int tempID))
                {
                    outID = tempID;
                    return true;
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Inserted number (\""+ inStr + "\") cannot be parsed to integer.", "ERROR", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("Inserted number cannot be parsed to integer.", "ERROR", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
            return false;
        }
        public static bool IsString(this object value)
        {
            return value is string;
        }
    }
}
