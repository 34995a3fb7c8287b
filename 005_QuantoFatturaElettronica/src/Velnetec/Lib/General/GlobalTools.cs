using System;
using System.Data;
using System.IO;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Windows.Media;

namespace Velnetec.Lib.General
{
    /// <summary>
    /// Process-wide helpers. StringConnection is one static value shared by every caller, with no
    /// locking around reads or writes.
    /// </summary>
    public static class GlobalTools
    {
        static string stringConnection;

        /// <summary>
        /// Gets and sets current sql connection string
        /// </summary>
        public static string StringConnection
        {
            get { return stringConnection; }
            set { stringConnection = value; }
        }

        #region To simplify null checking

        /// <summary>
        /// Return the string value of a given object if not null, else return a default string value
        /// </summary>
        /// <param name="objString">Input string</param>
        /// <returns>String representation of input</returns>
        public static string DBObjectToString(object objString)
        {
            // DBNull gives an empty string. A null reference passes through the cast as null. Any
            // non-string value throws InvalidCastException.
            if (objString == System.DBNull.Value)
                return "";
            return (string)objString;
        }

        #endregion

        #region Various Type Conversions

        /// <summary>
        /// Converts string to stream
        /// </summary>
        /// <param name="s">String to be converted to stream</param>
        /// <returns>String as an equivalent stream</returns>
        public static Stream StringToStream(string s)
        {
            // Convert string to stream
            MemoryStream ms = new MemoryStream();
            // The writer is left undisposed because disposing it would close the memory stream
            // handed to the caller. Flush pushes the buffered bytes into the stream, and the
            // position is rewound to 0 so readers start at the first byte. The caller owns the
            // returned stream.
            StreamWriter sw = new StreamWriter(ms);
            sw.Write(s);
            sw.Flush();
            ms.Position = 0;
            return ms;
        }

        /// <summary>
        /// If the parameter is null, returns an empty guid. Else returns its value.
        /// </summary>
        /// <param name="uId">Guid to check</param>
        /// <returns>Empty guid or input value</returns>
        public static Guid NullableGuidToGuid(Guid? uId)
        {
            if (uId == null)
                return Guid.Empty;

            return uId.GetValueOrDefault();
        }

        /// <summary>
        /// Check if the input guid is empty or null
        /// </summary>
        /// <param name="uId">Guid to check</param>
        /// <returns>true if the input is null or empty</returns>
        public static bool GuidIsNullOrEmpty(Guid? uId)
        {
            // Both null and Guid.Empty count as empty.
            if (uId != null)
                if (uId == Guid.Empty)
                    return true;
                else
                    return false;
            else
                return true;
        }

        /// <summary>
        /// Check if the input guid is empty or null
        /// </summary>
        /// <param name="uId">Guid to check</param>
        /// <returns>true if the input is null or empty</returns>
        public static bool GuidIsNullOrEmpty(Guid uId)
        {
            if (uId == Guid.Empty)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Converts a nullable bool to bool, null gives false
        /// </summary>
        /// <param name="b">The nullable bool object to convert</param>
        /// <returns>value of the converted object</returns>
        public static bool NullableBoolToBool(bool? b)
        {
            if (b == null)
                return false;

            return b.GetValueOrDefault();
        }

        /// <summary>
        /// Gets the integer value of the given bool
        /// </summary>
        /// <param name="b">The bool object to convert</param>
        /// <returns>value of the converted object</returns>
        public static int BoolToInt(bool b)
        {
            int iB = 0;
            if (b == true)
                iB = 1;
            return iB;
        }

        /// <summary>
        /// Gets the integer value of the given nullable bool
        /// </summary>
        /// <param name="b">The bool object to convert</param>
        /// <returns>value of the converted object</returns>
        public static int BoolToInt(bool? b)
        {
            return BoolToInt(NullableBoolToBool(b));
        }

        /// <summary>
        /// Gets the boolean value of the given int
        /// </summary>
        /// <param name="i">The int object to convert</param>
        /// <returns>value of the converted object</returns>
        public static bool IntToBool(int i)
        {
            // Any non-zero value is true, e.g. -1 and 2 both give true.
            return System.Convert.ToBoolean(i);
        }

        /// <summary>
        /// Gets the boolean value of the given nullable int
        /// </summary>
        /// <param name="i">The nullable int object to convert</param>
        /// <returns>value of the converted object</returns>
        public static bool IntToBool(int? i)
        {
            // Null maps to 0 and therefore to false.
            return IntToBool(i.GetValueOrDefault());
        }

        /// <summary>
        /// Converts one destination to another, type passed as a parameter
        /// </summary>
        /// <typeparam name="T">Type of the objToConvert to be converted to</typeparam>
        /// <param name="objToConvert">The object to convert</param>
        /// <returns>Converted object as a destination type instance</returns>
        public static T GenericConvert<T>(object objToConvert)
        {
            // Every conversion failure (null to a value type, bad format, overflow, a type that is
            // not IConvertible) yields default(T) instead of throwing. For example, "abc"
            // converted to int gives 0. ChangeType formats with the current culture.
            try
            {
                return (T)Convert.ChangeType(objToConvert, typeof(T));
            }
            catch
            {
                return default(T);
            }
        }

        /// <summary>
        /// Evaluates a math expression
        /// </summary>
        /// <param name="sExpression">Math expression to evaluate squenced as string</param>
        /// <returns>Returned value by the eval expression</returns>
        public static double EvalExpression(string sExpression)
        {
            // The text is evaluated as a DataColumn computed expression, so only that expression
            // syntax is understood. The result is stored as a string and then parsed with the
            // current culture, e.g. "2*3+1" gives 7.0. An invalid expression throws instead of
            // returning a value.
            DataTable table = new DataTable
            {
                Columns = { { "expression", string.Empty.GetType(), sExpression } }
            };

            DataRow row = table.NewRow();
            table.Rows.Add(row);

            return double.Parse((string)row["expression"]);
        }

        #endregion

        #region Colors Lerp

        /// <summary>
        /// Performs a linear interpolation between two given colors in argb format
        /// </summary>
        /// <param name="color1">Color to start the interpolation</param>
        /// <param name="color2">Color to end the interpolation</param>
        /// <param name="percentage">The percentage at which the interpolation will be realized, must be beteen 0.0f and 1.0f</param>
        /// <returns>The interpolated color</returns>
        public static System.Windows.Media.Color InterpolateColors(System.Windows.Media.Color color1, System.Windows.Media.Color color2, float percentage)
        {
            // Each channel is scaled to 0..1, interpolated linearly, and scaled back to 0..255.
            // For example, red 0 to 255 at 0.5 gives 127.5.
            double a1 = (double)color1.A / 255.0f;
            double r1 = (double)color1.R / 255.0f;
            double g1 = (double)color1.G / 255.0f;
            double b1 = (double)color1.B / 255.0f;

            double a2 = (double)color2.A / 255.0f;
            double r2 = (double)color2.R / 255.0f;
            double g2 = (double)color2.G / 255.0f;
            double b2 = (double)color2.B / 255.0f;

            double drA = ((a1 + (a2 - a1) * percentage) * 255.0f);
            double drR = ((r1 + (r2 - r1) * percentage) * 255.0f);
            double drG = ((g1 + (g2 - g1) * percentage) * 255.0f);
            double drB = ((b1 + (b2 - b1) * percentage) * 255.0f);

            // Convert.ToByte rounds half to even, so 127.5 becomes 128. A percentage outside 0..1
            // can push a channel past 0..255 and make this throw OverflowException.
            byte a = System.Convert.ToByte(drA);
            byte r = System.Convert.ToByte(drR);
            byte g = System.Convert.ToByte(drG);
            byte b = System.Convert.ToByte(drB);

            return System.Windows.Media.Color.FromArgb(a, r, g, b);
        }

        /// <summary>
        /// Gets a list of interpolated colors between to given input colors
        /// </summary>
        /// <param name="colorStart">Start color of interpolation</param>
        /// <param name="colorEnd">End color of interpolation</param>
        /// <param name="nColorNum">Number of colors to achieve on the list</param>
        /// <returns>The list of colors</returns>
        public static List<System.Windows.Media.Color> GetInterpolatedColorsList(System.Windows.Media.Color colorStart, System.Windows.Media.Color colorEnd, int nColorNum)
        {
            List<System.Windows.Media.Color> colors = null;
            // A count of 0 or less returns null, not an empty list.
            if (nColorNum > 0)
            {
                colors = new List<System.Windows.Media.Color>(nColorNum);
                // With a single color the step is never used, and the list holds only colorStart.
                // For 5 colors the step is 0.25, giving percentages 0, 0.25, 0.5, 0.75 and 1, so
                // both end colors are included.
                float fStep = 1.0f;
                //Step of the increment, from 0.0f to 1.0f
                if (nColorNum - 1 > 0)
                    fStep = 1.0f / (nColorNum - 1);
                for (int i = 0; i < nColorNum; i++)
                {
                    System.Windows.Media.Color colAdd = new System.Windows.Media.Color();
                    colAdd = InterpolateColors(colorStart, colorEnd, (fStep * i));
                    colors.Add(colAdd);
                }
            }
            return colors;
        }

        #endregion

        /// <summary>
        /// Creates a connection string from the inputs supplied return as string
        /// </summary>
        /// <param name="sServer">Server name with instance</param>
        /// <param name="bIsIntegrSec">True if Integrated security true, else false</param>
        /// <param name="sUser">Logn UserID if Integrated security false</param>
        /// <param name="sPass">Password if Integrared security false</param>
        /// <param name="sDatabase">Database name to use</param>
        /// <returns>Created sql connection string</returns>
        public static string CreateStringConnection(string sServer, bool bIsIntegrSec, string sUser, string sPass, string sDatabase)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            // An assignment that throws is swallowed, and the keys after it stay unset, so the
            // returned string may be partial. User ID and Password are written even when
            // integrated security is true.
            try
            {
                builder["Data Source"] = sServer;
                builder["Integrated Security"] = bIsIntegrSec;
                builder["User ID"] = sUser;
                builder["Password"] = sPass;
                builder["Initial Catalog"] = sDatabase;
            }
            catch
            {
            }
            return builder.ConnectionString;
        }

    }
}
