/*
 * Validation attributes for use with Validator checks. One requires a non-empty collection, and
 * the others bound a numeric value from above or below, inclusive.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Telsarel.Libraries.Validation
{
    public class CollectionNotEmptyAttribute : ValidationAttribute
    {
        #region Constants (Private)
        private const string errorMessage = "{0} must contain at least 1 item.";
        #endregion

        #region Methods (Public)

        public override string FormatErrorMessage(string name)
        {
            return string.Format(errorMessage, name);
        }

        public override bool IsValid(object value)
        {
            // Only sequences whose elements are reference types cast here. A null value, a string
            // or a List<int> gives null, so it fails.
            IEnumerable<object> list = value as IEnumerable<object>;

            // Count() walks the whole sequence to find its length.
            if (list != null && list.Count() >= 1)
            {
                return true;
            }

            return false;
        }

        #endregion
    }

    public class MaxValueAttribute : ValidationAttribute
    {
        #region Fields (Private)
        private readonly double _maxValue;
        private const string errorMessage = "{0} must be less than or equal to {1}.";
        #endregion

        #region Constructor (Public)
        public MaxValueAttribute(double maxValue)
        {
            _maxValue = maxValue;
        }

        public double MaxValue()
        {
            return _maxValue;
        }

        #endregion

        #region Methods (Public)
        public override bool IsValid(object value)
        {
            // Null passes here, so a missing value is not rejected by this attribute.
            if(value == null)
            {
                return true;
            }

            // The value goes through its string form, so any numeric type compares. Text that is
            // not a number makes double.Parse throw. The bound is inclusive, so with a maximum of
            // 10, a value of 10 is valid.
            return double.Parse(value.ToString()) <= _maxValue;
        }

        public override string FormatErrorMessage(string name)
        {
            // For a property Age with a maximum of 10, this gives "Age must be less than or equal
            // to 10."
            return string.Format(errorMessage, name, _maxValue);
        }
        #endregion
    }

    public class MinValueAttribute : ValidationAttribute
    {
        #region Fields (Private)
        private readonly double _minValue;
        private const string errorMessage = "{0} must be greater than or equal to {1}.";
        #endregion

        #region Constructor (Public)
        public MinValueAttribute(double minValue)
        {
            _minValue = minValue;
        }

        public double MinValue()
        {
            return _minValue;
        }

        #endregion

        #region Methods (Public)
        public override bool IsValid(object value)
        {
            if (value == null)
            {
                return true;
            }

            // The bound is inclusive, so with a minimum of 0, a value of 0 is valid. A non-numeric
            // string form throws.
            return double.Parse(value.ToString()) >= _minValue;
        }

        public override string FormatErrorMessage(string name)
        {
            return string.Format(errorMessage, name, _minValue);
        }
        #endregion
    }
}
