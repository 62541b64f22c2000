/*
 * A string-to-string dictionary whose Add methods turn typed values into text and silently drop
 * entries with a null or empty key or value. Add(String, Object) picks a format by runtime type
 * and then forwards to Add(String, String), which does the insert.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Aop.Api
{
    public class AopDictionary : Dictionary<string, string>
    {
        /// <summary>
        /// 时间格式
        /// </summary>
        private const string DATE_TIME_FORMAT = "yyyy-MM-dd HH:mm:ss";

        public AopDictionary()
            : base()
        {
        }

        public AopDictionary(IDictionary<string, string> dictionary)
            : base(dictionary)
        {
        }

        public void Add(String key, Object value)
        {


            String strValue;
            // A null value still goes on to Add(String, String), which skips it, so nothing is
            // stored for it.
            if (value == null)
            {
                strValue = null;

            }
            else if (value is String)
            {
                strValue = (String)value;

            }
            else if (value is DateTime?)
            {
                DateTime? dateTime = value as DateTime?;
                // Dates use yyyy-MM-dd HH:mm:ss with no time zone.
                strValue = dateTime.Value.ToString(DATE_TIME_FORMAT);

            }
            else if (value is Int32?)
            {
                Int32? intValue = value as Int32?;
                strValue = intValue.Value.ToString();

            }
            else if (value is Int64?)
            {
                Int64? longValue = value as Int64?;
                strValue = longValue.Value.ToString();

            }
            else if (value is Double?)
            {
                Double? doubleValue = value as Double?;
                // Double.ToString formats with the invariant culture, so the decimal separator is always a point.
                strValue = doubleValue.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);

            }
            else if (value is Boolean?)
            {
                Boolean? booleanValue = value as Boolean?;
                // Booleans become lowercase true or false.
                strValue = booleanValue.Value.ToString().ToLower();

            }
            else
            {
                strValue = value.ToString();
            }

            Add(key, strValue);
        }

        public void Add(String key, String value)
        {
            // Empty keys or values are ignored without error. A duplicate key still reaches
            // base.Add, which throws ArgumentException.
            if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value))
            {
                base.Add(key, value);
            }
        }
    }
}
