/*
 * Stone rise column types, symbols and the connection directions between stones.
 */
using UnityEngine;

public enum StoneRiseColumnTypes
{
    One,
    Two,
    Three,
    /// <summary>
    /// Equals 3, the count of the column types declared before it.
    /// </summary>
    NUM_COLUMN_TYPES,
};

public enum StoneRiseSymbols
{
    Invalid = -1,
    Feet,
    Eyes,
    Hair,
    Nose
};

public enum StoneRiseConnection 
{
    DiagonalLeft,
    DiagonalRight,
    Horizontal
};
