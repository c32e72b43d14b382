/*
 * Enumerations for the mud ball wall puzzle's dimensions, attributes, wall shapes and wall colors,
 * each with an Invalid or None sentinel.
 */
using UnityEngine;

public enum MudballDimensions
{
    Invalid = -1, 
    Row, 
    Column,
    Panel
};

public enum MudballAttributes
{
    Invalid = -1,
    Color, 
    Shape, 
    FillColor
};

public enum MudballWallShapes
{
    Square,
    Triangle,
    Star,
    Circle, 
    Diamond,
    None
};

public enum MudballWallColors
{
    Blue,
    Red,
    Yellow,
    Pink,
    Green,
    None
};
