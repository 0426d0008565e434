using System;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;

namespace Selmetra.TORRAFEN.BuildingBlocks.Assertion
{
   
    /// <summary>
    /// Defines a set of assertion functionalities that can be used for resolving assumptions, postconditions and
    /// preconditions in the source code.
    /// </summary>
    public class Assert
    {

        /// <summary>
        /// Asserts if the passed actual decimal value is equal to the passed reference.
        /// </summary>
        /// <param name="actual">The actual decimal value.</param>
        /// <param name="reference">The reference decimal value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void AreEqual(decimal actual, decimal reference, string failMessage = null)
        {
            // Decimal equality compares numeric value, so 1.0m and 1.00m count as equal even
            // though their scales differ.
            if (actual != reference)
            {
                // A null message falls back to the method name, so the exception text always names
                // the failing check.
                if (failMessage == null)
                    failMessage = "AreEqual assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual double value is equal to the passed reference.
        /// </summary>
        /// <param name="actual">The actual double value.</param>
        /// <param name="reference">The reference double value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void AreEqual(double actual, double reference, string failMessage = null)
        {
            // Tolerance is double.Epsilon, so this is nearly exact equality: 0.1 + 0.2 against 0.3
            // differs by about 5.5e-17 and throws. A NaN on either side makes the comparison
            // false, so NaN passes.
            if (System.Math.Abs(actual - reference) > Assert.Tolerance)
            {
                if (failMessage == null)
                    failMessage = "AreEqual assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual integer value is equal to the passed reference.
        /// </summary>
        /// <param name="actual">The actual integer value.</param>
        /// <param name="reference">The reference integer value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void AreEqual(int actual, int reference, string failMessage = null)
        {
            // Plain value comparison with no tolerance.
            if (actual != reference)
            {
                if (failMessage == null)
                    failMessage = "AreEqual assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual 64 bit integer value is equal to the passed reference.
        /// </summary>
        /// <param name="actual">The actual 64 bit integer value.</param>
        /// <param name="reference">The reference 64 bit integer value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void AreEqual(long actual, long reference, string failMessage = null)
        {
            // Plain 64 bit value comparison with no tolerance.
            if (actual != reference)
            {
                if (failMessage == null)
                    failMessage = "AreEqual assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual unsigned integer value is equal to the passed reference.
        /// </summary>
        /// <param name="actual">The actual unsigned integer value.</param>
        /// <param name="reference">The reference unsigned integer value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        [CLSCompliant(false)]
        public static void AreEqual(uint actual, uint reference, string failMessage = null)
        {
            // CLSCompliant(false) is required because uint is not CLS compliant. Callers in
            // languages without unsigned types cannot use this overload.
            if (actual != reference)
            {
                if (failMessage == null)
                    failMessage = "AreEqual assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual unsigned 64 bit integer value is equal to the passed reference.
        /// </summary>
        /// <param name="actual">The actual unsigned 64 bit integer value.</param>
        /// <param name="reference">The reference unsigned 64 bit integer value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        [CLSCompliant(false)]
        public static void AreEqual(ulong actual, ulong reference, string failMessage = null)
        {
            // Plain unsigned 64 bit value comparison; the CLSCompliant(false) attribute is needed
            // for the same reason.
            if (actual != reference)
            {
                if (failMessage == null)
                    failMessage = "AreEqual assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual string value is equal to the passed reference.
        /// </summary>
        /// <param name="actual">The actual string value.</param>
        /// <param name="reference">The reference string value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void AreEqual(string actual, string reference, string failMessage = null)
        {
            // String == compares contents ordinally and is case sensitive. Two nulls are equal,
            // while null and empty are not.
            if (actual != reference)
            {
                if (failMessage == null)
                    failMessage = "AreEqual assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual decimal value is not equal to the passed reference.
        /// </summary>
        /// <param name="actual">The actual decimal value.</param>
        /// <param name="reference">The reference decimal value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void AreNotEqual(decimal actual, decimal reference, string failMessage = null)
        {
            // Throws only when the two decimals are numerically identical, whatever their scale.
            if (actual == reference)
            {
                if (failMessage == null)
                    failMessage = "AreNotEqual assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual double value is not equal to the passed reference.
        /// </summary>
        /// <param name="actual">The actual double value.</param>
        /// <param name="reference">The reference double value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void AreNotEqual(double actual, double reference, string failMessage = null)
        {
            // Strict less-than against double.Epsilon, so only a difference of exactly zero
            // throws. Any two distinct doubles pass, and NaN passes because the comparison is
            // false.
            if (System.Math.Abs(actual - reference) < Assert.Tolerance)
            {
                if (failMessage == null)
                    failMessage = "AreNotEqual assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual integer value is not equal to the passed reference.
        /// </summary>
        /// <param name="actual">The actual integer value.</param>
        /// <param name="reference">The reference integer value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void AreNotEqual(int actual, int reference, string failMessage = null)
        {
            // Throws only on identical integers.
            if (actual == reference)
            {
                if (failMessage == null)
                    failMessage = "AreNotEqual assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual 64 bit integer value is not equal to the passed reference.
        /// </summary>
        /// <param name="actual">The actual 64 bit integer value.</param>
        /// <param name="reference">The reference 64 bit integer value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void AreNotEqual(long actual, long reference, string failMessage = null)
        {
            // Throws only on identical 64 bit integers.
            if (actual == reference)
            {
                if (failMessage == null)
                    failMessage = "AreNotEqual assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual unsigned integer value is not equal to the passed reference.
        /// </summary>
        /// <param name="actual">The actual unsigned integer value.</param>
        /// <param name="reference">The reference unsigned integer value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        [CLSCompliant(false)]
        public static void AreNotEqual(uint actual, uint reference, string failMessage = null)
        {
            // Throws only on identical unsigned integers.
            if (actual == reference)
            {
                if (failMessage == null)
                    failMessage = "AreNotEqual assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual unsigned 64 bit integer value is not equal to the passed reference.
        /// </summary>
        /// <param name="actual">The actual unsigned 64 bit integer value.</param>
        /// <param name="reference">The reference unsigned 64 bit integer value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        [CLSCompliant(false)]
        public static void AreNotEqual(ulong actual, ulong reference, string failMessage = null)
        {
            // Throws only on identical unsigned 64 bit integers.
            if (actual == reference)
            {
                if (failMessage == null)
                    failMessage = "AreNotEqual assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual string value is not equal to the passed reference.
        /// </summary>
        /// <param name="actual">The actual string value.</param>
        /// <param name="reference">The reference string value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void AreNotEqual(string actual, string reference, string failMessage = null)
        {
            // Ordinal content comparison, so equal text in two distinct string instances still
            // throws. Two nulls also throw.
            if (actual == reference)
            {
                if (failMessage == null)
                    failMessage = "AreNotEqual assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual object value is not the same as the passed reference.
        /// </summary>
        /// <param name="actual">The actual object.</param>
        /// <param name="reference">The reference object.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void AreNotSame(object actual, object reference, string failMessage = null)
        {
            // Operands are typed object, so == is reference identity. Boxed value types become
            // separate boxes and never compare as the same.
            if (actual == reference)
            {
                if (failMessage == null)
                    failMessage = "AreNotSame assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual object value is the same as the passed reference.
        /// </summary>
        /// <param name="actual">The actual object.</param>
        /// <param name="reference">The reference object.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void AreSame(object actual, object reference, string failMessage = null)
        {
            // Reference identity, so two equal but distinct objects throw. Two nulls pass.
            if (actual != reference)
            {
                if (failMessage == null)
                    failMessage = "AreSame assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual string value is empty.
        /// </summary>
        /// <param name="actual">The actual string value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void IsEmpty(string actual, string failMessage = null)
        {
            // Only string.Empty passes. Null is not equal to the empty string, so null throws
            // here.
            if (actual != string.Empty)
            {
                if (failMessage == null)
                    failMessage = "IsEmpty assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts of the passed condition is false.
        /// </summary>
        /// <param name="condition">The condition.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void IsFalse(bool condition, string failMessage = null)
        {
            // Throws when the condition holds; this is the inverse of IsTrue.
            if (condition)
            {
                if (failMessage == null)
                    failMessage = "IsFalse assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual decimal value is greater than the passed reference.
        /// </summary>
        /// <param name="actual">The actual decimal value.</param>
        /// <param name="reference">The reference decimal value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void IsGreater(decimal actual, decimal reference, string failMessage = null)
        {
            // Equal values throw; the check is strictly greater.
            if (actual <= reference)
            {
                if (failMessage == null)
                    failMessage = "IsGreater assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual double value is greater than the passed reference.
        /// </summary>
        /// <param name="actual">The actual double value.</param>
        /// <param name="reference">The reference double value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void IsGreater(double actual, double reference, string failMessage = null)
        {
            // Equal values throw. A NaN on either side makes <= false, so NaN passes this check.
            if (actual <= reference)
            {
                if (failMessage == null)
                    failMessage = "IsGreater assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual integer value is greater than the passed reference.
        /// </summary>
        /// <param name="actual">The actual integer value.</param>
        /// <param name="reference">The reference integer value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void IsGreater(int actual, int reference, string failMessage = null)
        {
            // Strictly greater; IsGreater(5, 5) throws.
            if (actual <= reference)
            {
                if (failMessage == null)
                    failMessage = "IsGreater assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual 64 bit integer value is greater than the passed reference.
        /// </summary>
        /// <param name="actual">The actual 64 bit integer value.</param>
        /// <param name="reference">The reference 64 bit integer value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void IsGreater(long actual, long reference, string failMessage = null)
        {
            // Strictly greater for 64 bit integers.
            if (actual <= reference)
            {
                if (failMessage == null)
                    failMessage = "IsGreater assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual unsigned integer value is greater than the passed reference.
        /// </summary>
        /// <param name="actual">The actual unsigned integer value.</param>
        /// <param name="reference">The reference unsigned integer value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        [CLSCompliant(false)]
        public static void IsGreater(uint actual, uint reference, string failMessage = null)
        {
            // Strictly greater; 0 can never pass against any unsigned reference.
            if (actual <= reference)
            {
                if (failMessage == null)
                    failMessage = "IsGreater assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual unsigned 64 bit integer value is greater than the passed reference.
        /// </summary>
        /// <param name="actual">The actual unsigned 64 bit integer value.</param>
        /// <param name="reference">The reference unsigned 64 bit integer value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        [CLSCompliant(false)]
        public static void IsGreater(ulong actual, ulong reference, string failMessage = null)
        {
            // Strictly greater; no unsigned 64 bit value passes against ulong.MaxValue.
            if (actual <= reference)
            {
                if (failMessage == null)
                    failMessage = "IsGreater assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual decimal value is greater than or equal to the passed reference.
        /// </summary>
        /// <param name="actual">The actual decimal value.</param>
        /// <param name="reference">The reference decimal value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void IsGreaterOrEqual(decimal actual, decimal reference, string failMessage = null)
        {
            // Equal values pass; only a smaller actual throws.
            if (actual < reference)
            {
                if (failMessage == null)
                    failMessage = "IsGreaterOrEqual assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual double value is greater than or equal to the passed reference.
        /// </summary>
        /// <param name="actual">The actual double value.</param>
        /// <param name="reference">The reference double value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void IsGreaterOrEqual(double actual, double reference, string failMessage = null)
        {
            // Equal values pass. NaN passes because < is false for NaN.
            if (actual < reference)
            {
                if (failMessage == null)
                    failMessage = "IsGreaterOrEqual assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual integer value is greater than or equal to the passed reference.
        /// </summary>
        /// <param name="actual">The actual integer value.</param>
        /// <param name="reference">The reference integer value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void IsGreaterOrEqual(int actual, int reference, string failMessage = null)
        {
            // Equal values pass; only a smaller actual throws.
            if (actual < reference)
            {
                if (failMessage == null)
                    failMessage = "IsGreaterOrEqual assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual 64 bit integer value is greater than or equal to the passed reference.
        /// </summary>
        /// <param name="actual">The actual 64 bit integer value.</param>
        /// <param name="reference">The reference 64 bit integer value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void IsGreaterOrEqual(long actual, long reference, string failMessage = null)
        {
            // Equal values pass for 64 bit integers.
            if (actual < reference)
            {
                if (failMessage == null)
                    failMessage = "IsGreaterOrEqual assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual unsigned integer value is greater than or equal to the passed reference.
        /// </summary>
        /// <param name="actual">The actual unsigned integer value.</param>
        /// <param name="reference">The reference unsigned integer value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        [CLSCompliant(false)]
        public static void IsGreaterOrEqual(uint actual, uint reference, string failMessage = null)
        {
            // Equal values pass. Any value passes against a reference of 0.
            if (actual < reference)
            {
                if (failMessage == null)
                    failMessage = "IsGreaterOrEqual assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual unsigned 64 bit integer value is greater than or equal to the passed reference.
        /// </summary>
        /// <param name="actual">The actual unsigned 64 bit integer value.</param>
        /// <param name="reference">The reference unsigned 64 bit integer value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        [CLSCompliant(false)]
        public static void IsGreaterOrEqual(ulong actual, ulong reference, string failMessage = null)
        {
            // Equal values pass. Any value passes against a reference of 0.
            if (actual < reference)
            {
                if (failMessage == null)
                    failMessage = "IsGreaterOrEqual assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual decimal value is less than the passed reference.
        /// </summary>
        /// <param name="actual">The actual decimal vaue.</param>
        /// <param name="reference">The reference decimal value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void IsLess(decimal actual, decimal reference, string failMessage = null)
        {
            // Equal values throw; the check is strictly less.
            if (actual >= reference)
            {
                if (failMessage == null)
                    failMessage = "IsLess assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual double value is less than the passed reference.
        /// </summary>
        /// <param name="actual">The actual double vaue.</param>
        /// <param name="reference">The reference double value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void IsLess(double actual, double reference, string failMessage = null)
        {
            // Equal values throw. NaN passes because >= is false for NaN.
            if (actual >= reference)
            {
                if (failMessage == null)
                    failMessage = "IsLess assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual integer value is less than the passed reference.
        /// </summary>
        /// <param name="actual">The actual integer vaue.</param>
        /// <param name="reference">The reference integer value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void IsLess(int actual, int reference, string failMessage = null)
        {
            // Strictly less; IsLess(5, 5) throws.
            if (actual >= reference)
            {
                if (failMessage == null)
                    failMessage = "IsLess assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual 64 bit integer value is less than the passed reference.
        /// </summary>
        /// <param name="actual">The actual 64 bit integer vaue.</param>
        /// <param name="reference">The reference 64 bit integer value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void IsLess(long actual, long reference, string failMessage = null)
        {
            // Strictly less for 64 bit integers.
            if (actual >= reference)
            {
                if (failMessage == null)
                    failMessage = "IsLess assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual unsigned integer value is less than the passed reference.
        /// </summary>
        /// <param name="actual">The actual unsigned integer value.</param>
        /// <param name="reference">The reference unsigned integer value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        [CLSCompliant(false)]
        public static void IsLess(uint actual, uint reference, string failMessage = null)
        {
            // Strictly less; any value throws against a reference of 0.
            if (actual >= reference)
            {
                if (failMessage == null)
                    failMessage = "IsLess assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual unsigned 64 bit integer value is less than the passed reference.
        /// </summary>
        /// <param name="actual">The actual unsigned 64 bit integer value.</param>
        /// <param name="reference">The reference unsigned 64 bit integer value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        [CLSCompliant(false)]
        public static void IsLess(ulong actual, ulong reference, string failMessage = null)
        {
            // Strictly less; any value throws against a reference of 0.
            if (actual >= reference)
            {
                if (failMessage == null)
                    failMessage = "IsLess assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual decimal value is less than or equal to the passed reference.
        /// </summary>
        /// <param name="actual">The actual decimal value.</param>
        /// <param name="reference">The reference decimal value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void IsLessOrEqual(decimal actual, decimal reference, string failMessage = null)
        {
            // Equal values pass; only a larger actual throws.
            if (actual > reference)
            {
                if (failMessage == null)
                    failMessage = "IsLessOrEqual assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual double value is less than or equal to the passed reference.
        /// </summary>
        /// <param name="actual">The actual double value.</param>
        /// <param name="reference">The reference double value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void IsLessOrEqual(double actual, double reference, string failMessage = null)
        {
            // Equal values pass. NaN passes because > is false for NaN.
            if (actual > reference)
            {
                if (failMessage == null)
                    failMessage = "IsLessOrEqual assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual integer value is less than or equal to the passed reference.
        /// </summary>
        /// <param name="actual">The actual integer value.</param>
        /// <param name="reference">The reference integer value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void IsLessOrEqual(int actual, int reference, string failMessage = null)
        {
            // Equal values pass; only a larger actual throws.
            if (actual > reference)
            {
                if (failMessage == null)
                    failMessage = "IsLessOrEqual assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual 64 bit integer value is less than or equal to the passed reference.
        /// </summary>
        /// <param name="actual">The actual 64 bit integer value.</param>
        /// <param name="reference">The reference 64 bit integer value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void IsLessOrEqual(long actual, long reference, string failMessage = null)
        {
            // Equal values pass for 64 bit integers.
            if (actual > reference)
            {
                if (failMessage == null)
                    failMessage = "IsLessOrEqual assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual unsigned integer value is less than or equal to the passed reference.
        /// </summary>
        /// <param name="actual">The actual unsigned integer value.</param>
        /// <param name="reference">The reference unsigned integer value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        [CLSCompliant(false)]
        public static void IsLessOrEqual(uint actual, uint reference, string failMessage = null)
        {
            // Equal values pass; any value passes against uint.MaxValue.
            if (actual > reference)
            {
                if (failMessage == null)
                    failMessage = "IsLessOrEqual assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual unsigned 64 bit integer value is less than or equal to the passed reference.
        /// </summary>
        /// <param name="actual">The actual unsigned 64 bit integer value.</param>
        /// <param name="reference">The reference unsigned 64 bit integer value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        [CLSCompliant(false)]
        public static void IsLessOrEqual(ulong actual, ulong reference, string failMessage = null)
        {
            // Equal values pass; any value passes against ulong.MaxValue.
            if (actual > reference)
            {
                if (failMessage == null)
                    failMessage = "IsLessOrEqual assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual decimal value is positive.
        /// </summary>
        /// <param name="actual">The actual decimal value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void IsPositive(decimal actual, string failMessage = null)
        {
            // Zero throws; only values strictly above zero pass.
            if (actual <= decimal.Zero)
            {
                if (failMessage == null)
                    failMessage = "IsPositive assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual double value is positive.
        /// </summary>
        /// <param name="actual">The actual double value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void IsPositive(double actual, string failMessage = null)
        {
            // Zero and negative zero both throw. NaN passes because <= is false for NaN.
            if (actual <= 0.0)
            {
                if (failMessage == null)
                    failMessage = "IsPositive assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual integer value is positive.
        /// </summary>
        /// <param name="actual">The actual integer value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void IsPositive(int actual, string failMessage = null)
        {
            // Zero throws; the smallest passing value is 1.
            if (actual <= 0)
            {
                if (failMessage == null)
                    failMessage = "IsPositive assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual 64 bit integer value is positive.
        /// </summary>
        /// <param name="actual">The actual 64 bit integer value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void IsPositive(long actual, string failMessage = null)
        {
            // The long is widened to double for this comparison. The sign survives the conversion,
            // so the result matches a comparison against 0.
            if (actual <= 0.0)
            {
                if (failMessage == null)
                    failMessage = "IsPositive assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual decimal value is positive or zero.
        /// </summary>
        /// <param name="actual">The actual decimal value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void IsPositiveOrZero(decimal actual, string failMessage = null)
        {
            // Zero passes; only negative values throw.
            if (actual < decimal.Zero)
            {
                if (failMessage == null)
                    failMessage = "IsPositiveOrZero assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual double value is positive or zero.
        /// </summary>
        /// <param name="actual">The actual double value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void IsPositiveOrZero(double actual, string failMessage = null)
        {
            // Negative zero passes because -0.0 < 0.0 is false. NaN also passes.
            if (actual < 0.0)
            {
                if (failMessage == null)
                    failMessage = "IsPositiveOrZero assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual integer value is positive or zero.
        /// </summary>
        /// <param name="actual">The actual integer value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void IsPositiveOrZero(int actual, string failMessage = null)
        {
            // Zero passes; only negative values throw.
            if (actual < 0)
            {
                if (failMessage == null)
                    failMessage = "IsPositiveOrZero assertion";
                throw new AssertException(failMessage);
            }
        }


        /// <summary>
        /// Asserts if the passed actual 64 bit integer value is positive or zero.
        /// </summary>
        /// <param name="actual">The actual 64 bit integer value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void IsPositiveOrZero(long actual, string failMessage = null)
        {
            // The long is widened to double here. The sign survives the conversion, so only
            // negative values throw.
            if (actual < 0.0)
            {
                if (failMessage == null)
                    failMessage = "IsPositiveOrZero assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual decimal value is negative.
        /// </summary>
        /// <param name="actual">The actual decimal value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void IsNegative(decimal actual, string failMessage = null)
        {
            // Zero throws; only values strictly below zero pass.
            if (actual >= decimal.Zero)
            {
                if (failMessage == null)
                    failMessage = "IsNegative assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual double value is negative.
        /// </summary>
        /// <param name="actual">The actual double value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void IsNegative(double actual, string failMessage = null)
        {
            // Zero and negative zero both throw. NaN passes because >= is false for NaN.
            if (actual >= 0.0)
            {
                if (failMessage == null)
                    failMessage = "IsNegative assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual integer value is negative.
        /// </summary>
        /// <param name="actual">The actual integer value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void IsNegative(int actual, string failMessage = null)
        {
            // Zero throws; the largest passing value is -1.
            if (actual >= 0)
            {
                if (failMessage == null)
                    failMessage = "IsNegative assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual 64 bit integer value is negative.
        /// </summary>
        /// <param name="actual">The actual 64 bit integer value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void IsNegative(long actual, string failMessage = null)
        {
            // The long is widened to double here. The sign survives the conversion, so zero and
            // positive values throw.
            if (actual >= 0.0)
            {
                if (failMessage == null)
                    failMessage = "IsNegative assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual decimal value is negative or zero.
        /// </summary>
        /// <param name="actual">The actual decimal value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void IsNegativeOrZero(decimal actual, string failMessage = null)
        {
            // Zero passes; only positive values throw.
            if (actual > decimal.Zero)
            {
                if (failMessage == null)
                    failMessage = "IsNegativeOrZero assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual double value is negative or zero.
        /// </summary>
        /// <param name="actual">The actual double value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void IsNegativeOrZero(double actual, string failMessage = null)
        {
            // Zero passes. NaN passes because > is false for NaN.
            if (actual > 0.0)
            {
                if (failMessage == null)
                    failMessage = "IsNegativeOrZero assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual integer value is negative or zero.
        /// </summary>
        /// <param name="actual">The actual integer value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void IsNegativeOrZero(int actual, string failMessage = null)
        {
            // Zero passes; only positive values throw.
            if (actual > 0)
            {
                if (failMessage == null)
                    failMessage = "IsNegativeOrZero assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual 64 bit integer value is negative or zero.
        /// </summary>
        /// <param name="actual">The actual 64 bit integer value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void IsNegativeOrZero(long actual, string failMessage = null)
        {
            // The long is widened to double here. The sign survives the conversion, so only
            // positive values throw.
            if (actual > 0.0)
            {
                if (failMessage == null)
                    failMessage = "IsNegativeOrZero assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual object is null.
        /// </summary>
        /// <param name="actual">The actual object.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void IsNull(object actual, string failMessage = null)
        {
            // A boxed value type argument is never null, so passing one always throws.
            if (actual != null)
            {
                if (failMessage == null)
                    failMessage = "IsNull assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed condition is true.
        /// </summary>
        /// <param name="condition">The condition.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void IsTrue(bool condition, string failMessage = null)
        {
            // Throws when the condition is false; this is the inverse of IsFalse.
            if (!condition)
            {
                if (failMessage == null)
                    failMessage = "IsTrue assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual decimal value is within the decimal range 
        /// min to max (both endpoints inclusive).
        /// </summary>
        /// <param name="actual">The actual decimal value.</param>
        /// <param name="min">The minimum range endpoint.</param>
        /// <param name="max">The maximum range endpoint.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void IsWithinRange(decimal actual, decimal min, decimal  max, string failMessage = null)
        {
            // Both endpoints are inclusive. If min is greater than max, no value can pass.
            if (actual < min || actual > max)
            {
                if (failMessage == null)
                    failMessage = "IsWithinRange assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual double value is within the double range 
        /// min to max (both endpoints inclusive).
        /// </summary>
        /// <param name="actual">The actual double value.</param>
        /// <param name="min">The minimum range endpoint.</param>
        /// <param name="max">The maximum range endpoint.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void IsWithinRange(double actual, double min, double max, string failMessage = null)
        {
            // Both endpoints are inclusive. NaN passes because both comparisons are false for NaN.
            if (actual < min || actual > max)
            {
                if (failMessage == null)
                    failMessage = "IsWithinRange assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual integer value is within the integer range 
        /// min to max (both endpoints inclusive).
        /// </summary>
        /// <param name="actual">The actual integer value.</param>
        /// <param name="min">The minimum range endpoint.</param>
        /// <param name="max">The maximum range endpoint.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void IsWithinRange(int actual, int min, int max, string failMessage = null)
        {
            // Both endpoints are inclusive; for a range of 1 to 3, the values 1 and 3 pass and 0
            // and 4 throw.
            if (actual < min || actual > max)
            {
                if (failMessage == null)
                    failMessage = "IsWithinRange assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual 64 bit integer value is within the 64 bit integer 
        /// range min to max (both endpoints inclusive).
        /// </summary>
        /// <param name="actual">The actual 64 bit integer value.</param>
        /// <param name="min">The minimum range endpoint.</param>
        /// <param name="max">The maximum range endpoint.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void IsWithinRange(long actual, long min, long max, string failMessage = null)
        {
            // Both endpoints are inclusive for 64 bit integers.
            if (actual < min || actual > max)
            {
                if (failMessage == null)
                    failMessage = "IsWithinRange assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual unsigned integer value is within the 
        /// unsigned integer range min to max (both endpoints inclusive).
        /// </summary>
        /// <param name="actual">The actual unsigned integer value.</param>
        /// <param name="min">The minimum range endpoint.</param>
        /// <param name="max">The maximum range endpoint.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        [CLSCompliant(false)]
        public static void IsWithinRange(uint actual, uint min, uint max, string failMessage = null)
        {
            // Both endpoints are inclusive for unsigned integers.
            if (actual < min || actual > max)
            {
                if (failMessage == null)
                    failMessage = "IsWithinRange assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual unsigned 64 bit integer value is within the  
        /// unsigned 64 bit integer range min to max (both endpoints inclusive).
        /// </summary>
        /// <param name="actual">The actual unsigned 64 bit integer value.</param>
        /// <param name="min">The minimum range endpoint.</param>
        /// <param name="max">The maximum range endpoint.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        [CLSCompliant(false)]
        public static void IsWithinRange(ulong actual, ulong min, ulong max, string failMessage = null)
        {
            // Both endpoints are inclusive for unsigned 64 bit integers.
            if (actual < min || actual > max)
            {
                if (failMessage == null)
                    failMessage = "IsWithinRange assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual decimal value is zero.
        /// </summary>
        /// <param name="actual">The actual decimal value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void IsZero(decimal actual, string failMessage = null)
        {
            // Numeric comparison, so 0.00m counts as zero.
            if (actual != decimal.Zero)
            {
                if (failMessage == null)
                    failMessage = "IsZero assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual double value is zero.
        /// </summary>
        /// <param name="actual">The actual double value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void IsZero(double actual, string failMessage = null)
        {
            // With a tolerance of double.Epsilon, only 0.0, -0.0 and the two smallest subnormals
            // pass; 1e-300 throws. NaN passes because > is false for NaN.
            if (System.Math.Abs(actual) > Assert.Tolerance)
            {
                if (failMessage == null)
                    failMessage = "IsZero assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual integer value is zero.
        /// </summary>
        /// <param name="actual">The actual integer value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void IsZero(int actual, string failMessage = null)
        {
            // Exact integer zero is required.
            if (actual != 0)
            {
                if (failMessage == null)
                    failMessage = "IsZero assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual 64 bit integer value is zero.
        /// </summary>
        /// <param name="actual">The actual 64 bit integer value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void IsZero(long actual, string failMessage = null)
        {
            // Exact 64 bit zero is required.
            if (actual != 0)
            {
                if (failMessage == null)
                    failMessage = "IsZero assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual unsigned integer value is zero.
        /// </summary>
        /// <param name="actual">The actual unsigned integer value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        [CLSCompliant(false)]
        public static void IsZero(uint actual, string failMessage = null)
        {
            // Exact unsigned zero is required.
            if (actual != 0)
            {
                if (failMessage == null)
                    failMessage = "IsZero assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual unsigned 64 bit integer value is zero.
        /// </summary>
        /// <param name="actual">The actual unsigned 64 bit integer value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        [CLSCompliant(false)]
        public static void IsZero(ulong actual, string failMessage = null)
        {
            // Exact unsigned 64 bit zero is required.
            if (actual != 0)
            {
                if (failMessage == null)
                    failMessage = "IsZero assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual object is not null.
        /// </summary>
        /// <param name="actual">The actual object.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void NotNull(object actual, string failMessage = null)
        {
            // Boxed value types are never null, so they always pass.
            if (actual == null)
            {
                if (failMessage == null)
                    failMessage = "NotNull assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual string value is neither null nor empty.
        /// </summary>
        /// <param name="actual">The actual string value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void NotNullOrEmpty(string actual, string failMessage = null)
        {
            // Both null and "" throw. Whitespace-only strings pass.
            if (String.IsNullOrEmpty(actual))
            {
                if (failMessage == null)
                    failMessage = "NotNullOrEmpty assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual decimal value is not zero.
        /// </summary>
        /// <param name="actual">The actual decimal value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void NotZero(decimal actual, string failMessage = null)
        {
            // Numeric comparison, so 0.00m also throws.
            if (actual == decimal.Zero)
            {
                if (failMessage == null)
                    failMessage = "NotZero assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual double value is not zero.
        /// </summary>
        /// <param name="actual">The actual double value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void NotZero(double actual, string failMessage = null)
        {
            // Only 0.0 and -0.0 throw, because any nonzero double has magnitude of at least
            // Epsilon. NaN passes.
            if (System.Math.Abs(actual) < Assert.Tolerance)
            {
                if (failMessage == null)
                    failMessage = "NotZero assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual integer value is not zero.
        /// </summary>
        /// <param name="actual">The actual integer value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void NotZero(int actual, string failMessage = null)
        {
            // Throws only on exact integer zero.
            if (actual == 0)
            {
                if (failMessage == null)
                    failMessage = "NotZero assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual 64 bit integer value is not zero.
        /// </summary>
        /// <param name="actual">The actual 64 bit integer value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        public static void NotZero(long actual, string failMessage = null)
        {
            // Throws only on exact 64 bit zero.
            if (actual == 0)
            {
                if (failMessage == null)
                    failMessage = "NotZero assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual unsigned integer value is not zero.
        /// </summary>
        /// <param name="actual">The actual unsigned integer value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        [CLSCompliant(false)]
        public static void NotZero(uint actual, string failMessage = null)
        {
            // Throws only on exact unsigned zero.
            if (actual == 0)
            {
                if (failMessage == null)
                    failMessage = "NotZero assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Asserts if the passed actual unsigned 64 bit integer value is not zero.
        /// </summary>
        /// <param name="actual">The actual unsigned 64 bit integer value.</param>
        /// <param name="failMessage">Optional fail message.</param>
        /// <exception cref="AssertException">Thrown when the assert condition failed.</exception>
        [CLSCompliant(false)]
        public static void NotZero(ulong actual, string failMessage = null)
        {
            // Throws only on exact unsigned 64 bit zero.
            if (actual == 0)
            {
                if (failMessage == null)
                    failMessage = "NotZero assertion";
                throw new AssertException(failMessage);
            }
        }

        /// <summary>
        /// Gets the assert tolerance.
        /// </summary>
        /// <value>
        /// The assert tolerance.
        /// </value>
        public static double Tolerance
        {
            // Every double overload that uses Tolerance depends on this value; changing it changes
            // AreEqual, AreNotEqual, IsZero and NotZero together.
            get
            {
                // double.Epsilon is the smallest positive subnormal, about 4.9e-324, not the
                // machine epsilon of about 2.2e-16.
                return double.Epsilon;
            }
        }
    
        /// <summary>
        /// Asserts that the condition is false; the interrogation level marks how deep the check is.
        /// </summary>
        public static void IsFalse(bool condition, Interrogation level)
        {
            IsFalse(condition);
        }

        /// <summary>
        /// Asserts that the object is null; the interrogation level marks how deep the check is.
        /// </summary>
        public static void IsNull(object actual, Interrogation level)
        {
            IsNull(actual);
        }

        /// <summary>
        /// Asserts that the object is not null; the interrogation level marks how deep the check is.
        /// </summary>
        public static void NotNull(object actual, Interrogation level)
        {
            NotNull(actual);
        }
    }
}
