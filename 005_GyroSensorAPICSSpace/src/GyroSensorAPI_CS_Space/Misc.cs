using System;
using System.Globalization;

namespace GyroSensorAPI_CS_Space
{
    //! %Miscellaneous class
    class Misc
    {
        //!	Reads double values from a string
        /*! Reads and extracts double values from a string and saves
         * them in the given double array. The values should be spaced
         * using a space or a tab.
         * 
         * @param	str			    String to read double values from.
         * @param	nValues		    Number of values to read.
         * @param	values	    	Array to save the read values.
         * 
         * @return Returns true if the requested number of values was read. Otherwise, it returns false.
         */
        public static bool ReadDoublesFromString(string str, int nValues, double[] values)
        {
            char[] separator = { ' ', '\t' };
            // Consecutive separators produce empty entries. These are skipped below and do not
            // count as values.
            string[] strArr = str.Split(separator);

            int nStrValues = 0;
            for (int i = 0; i < strArr.Length; ++i)
            {
                if (strArr[i].Length != 0)
                    nStrValues++;
            }

            // Fails before any parsing, leaving values untouched, if there are too few tokens.
            // Extra tokens are ignored.
            if (nStrValues < nValues)
                return false;

            // Forces "." as the decimal separator regardless of the machine culture. A malformed
            // token still throws FormatException.
            NumberFormatInfo provider = new NumberFormatInfo();
            provider.NumberDecimalSeparator = ".";

            int j = 0;
            for (int i = 0; i < strArr.Length && j < nValues; ++i)
            {
                if (strArr[i].Length != 0)
                {
                    values[j++] = Convert.ToDouble(strArr[i], provider);
                }
            }

            return true;
        }

        //!	Converts an array of chars into a string
        /*! Assigns the elements of a byte array to a string
         *	which is returned.
         *	@param	values	Array of chars.
         *	@param	start	Index of values where to start.
         *	@param	size	Number of elements to process.
         *	@return	Returns a string with the elements.
         */
        public static string ConvertArrayToString(byte[] values, int start, int size)
        {
            String reply = "";
            char[] aux = new char[1];

            for (int i = 0; i < size; i++)
            {
                // Each byte maps directly to one char code, so there is no encoding conversion.
                // The range start to start+size must lie within the array.
                aux[0] = (char)values[i + start];
                string val = new string(aux);
                reply += val;
            }
            return reply;
        }

        //!	Converts an array of chars into an integer
        /*! Assigns the elements of a byte array to an integer of two bytes
         *	which is returned.
         *	@param	values	Array of chars.
         *	@param	start	Index of values where to start.
         *	@param	size	Number of elements to process.
         *	@return	Returns the integer.
         */
        public static int   ConvertArrayToInt(byte[] values, int start, int size)
        {
            double rad = 0;
            int j = size - 1;
            int k = 0;

            while (j >= 0)
            {
                // Each byte is treated as a decimal digit value, most significant first. Example:
                // bytes {1,2,3} give 123. These are digit values, not ASCII characters.
                rad += Math.Pow(10, j) * Convert.ToDouble(values[k + start]);
                j--;
                k++;
            }
            // Convert.ToInt16 throws OverflowException above 32767.
            return Convert.ToInt16(rad);
        }

        /// @brief	Convert integer into 3 digits
        /*!
         *	Gets an integer value and assigns it to the 3 digits array.
         *	@param	integer	Input value.
         *	@param	d		Result array.
         */
        public static void  FromIntegerTo3Digits(int integer, int []d)
        {
            // Splits into hundreds, tens and units. Example: 472 gives {4,7,2}. Values of 1000 or
            // more put more than 9 in d[0], and negative values give negative digits.
            d[0] = (int)Math.Floor(integer / 100.0);
	        d[1] = (int)Math.Floor((integer - 100*d[0]) / 10.0);
	        d[2] = integer - (100*d[0]) - (10*d[1]);
        }

        //! Clears a file path string
        /*! Cleans a path string removing double slashes, etc.
         * 
         * @param	filePathName	File path name to clean
         * 
         * @return	Returns the cleaned string
         */
        public static string    ClearPathFileName(string filePathName)
        {
            string reply = filePathName;

            reply = reply.Replace("/", "\\");
            int size;
            do
            {
                size = reply.Length;
                // Repeats until the length stops changing, so runs of any length shrink to one
                // backslash. Example: "a////b" becomes "a\b".
                reply = reply.Replace("\\\\", "\\");
            } while (reply.Length != size);

            return reply;
        }
    }

}
