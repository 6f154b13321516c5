/*
 * Argument guards that return quietly when a check passes and throw when it fails:
 * ArgumentNullException for a null value, ArgumentException for the other failed checks. Each
 * check has two overloads. The shorter one builds a default message with ApplyFormat, which
 * formats under the current culture, and hands it to the longer one, which does the actual test.
 */
using System;

namespace LANDALIA.TalteRo
{
    public static class Precondition
    {

        public static void IsTrue(bool value, String parameterName, String exceptionMessage)
        {
            if (!value)
                throw new ArgumentException(exceptionMessage, parameterName);
        }

        public static void NotNull(Object value, String parameterName)
        {
            // The default message is formatted on every call, even when the value is not null.
            Precondition.NotNull(value, parameterName, "{0} cannot be null.".ApplyFormat(parameterName));
        }

        public static void NotNull(Object value, String parameterName, String exceptionMessage)
        {
            if (value == null)
                throw new ArgumentNullException(parameterName, exceptionMessage);
        }

        public static void NotNullOrEmpty(String value, String parameterName)
        {
            Precondition.NotNullOrEmpty(value, parameterName, "{0} cannot be null or empty.".ApplyFormat(parameterName));
        }

        public static void NotNullOrEmpty(String value, String parameterName, String exceptionMessage)
        {
            if (String.IsNullOrEmpty(value))
                throw new ArgumentException(exceptionMessage, parameterName);
        }

        public static void IsBetween(Int32 value, Int32 minValue, Int32 maxValue, String parameterName)
        {
            // For value 12, bounds 1 and 10 and name "count", the message reads "count must be
            // between 1 and 10. Actual value = 12."
            Precondition.IsBetween(value, minValue, maxValue, parameterName, "{0} must be between {1} and {2}. Actual value = {3}.".ApplyFormat(parameterName, minValue, maxValue, value));
        }

        public static void IsBetween(Int32 value, Int32 minValue, Int32 maxValue, String parameterName, String exceptionMessage)
        {
            // Both bounds are inclusive: with bounds 1 and 10, the values 1 and 10 pass, while 0
            // and 11 throw.
            if (value < minValue || value > maxValue)
                throw new ArgumentException(exceptionMessage, parameterName);
        }

        public static void Equals(Object value, Object expectedValue, String parameterName)
        {
            Precondition.Equals(value, expectedValue, parameterName, "Invalid {0}. Expected={1}, Actual={2}".ApplyFormat(parameterName, expectedValue, value));
        }

        public static void Equals(Object value, Object expectedValue, String parameterName, String exceptionMessage)
        {
            Boolean isEqual = true;

            // Two nulls count as equal, while a null expected value with a non-null actual value
            // fails.
            if (expectedValue == null)
            {
                if (value != null)
                {
                    isEqual = false;
                }
            }
            else
            {
                // A null actual value against a non-null expected value throws
                // ArgumentNullException here, before Equals is ever reached.
                NotNull(value, parameterName, exceptionMessage);
                // The expected value's own Equals override decides the match.
                if (!expectedValue.Equals(value))
                {
					isEqual = false;
                }
            }
			if (!isEqual)
                throw new ArgumentException(exceptionMessage, parameterName);
        }

        public static void IsGreaterThan(Int32 value, Int32 lowerBound, String parameterName)
        {
			Precondition.IsGreaterThan(value, lowerBound, parameterName, "{0} must be greater than {1}.".ApplyFormat(parameterName, lowerBound));
        }

        public static void IsGreaterThan(Int32 value, Int32 lowerBound, String parameterName, String exceptionMessage)
        {
            // The bound itself fails: value 5 with lowerBound 5 throws.
            if (!(value > lowerBound))
                throw new ArgumentException(exceptionMessage, parameterName);
        }
    }
}
