/*
 * Immutable value holding four separate double offsets for the left, right, top and bottom sides,
 * set once in the constructor with no range checks.
 */
namespace CYTEREN.UI.Controls;

public struct Distance
{
    public double LeftDistance { get; }
    public double RightDistance { get; }
    public double TopDistance { get; }
    public double BottomDistance { get; }

    public Distance(double leftDistance, double rightDistance, double topDistance, double bottomDistance) 
    {
        LeftDistance = leftDistance;
        RightDistance = rightDistance;
        TopDistance = topDistance;
        BottomDistance = bottomDistance;
    }
}
