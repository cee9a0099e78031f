/*
 * Declares enums for query operators, parenthesis counts and function categories, each with
 * explicit integer values.
 */
using System;
using System.Windows;

namespace AeccSHPImportExportApp.Query
{
    #region Enum

    public enum Operator
    {
        /// <summary>
        /// None is 0, so an unset Operator reads as None.
        /// </summary>
        None = 0,
        And = 1,
        Or = 2,
    }

    public enum Parenthesis
    {
        /// <summary>
        /// Each member's value equals the count in its name, from 0 to 10.
        /// </summary>
        None = 0,
        OneParen = 1,
        TwoParen = 2,
        ThreeParen = 3,
        FourParen = 4,
        FiveParen = 5,
        SixParen = 6,
        SevenParen = 7,
        EightParen = 8,
        NineParen = 9,
        TenParen = 10,
    }

    public enum QueryFunctionTypes
    {
        Conversion = 0,
        Math = 1,
        Text = 2,
        Date = 3,
        Geometric = 4,
    }
    #endregion
}
