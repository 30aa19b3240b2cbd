/*
 * Type strings stored on extracted volume and area quantities.
 */
namespace IxnoLin.Geometry;

/// <summary>Quantity type strings.</summary>
public static class QuantityType
{
    public const string CubicMeters = "CubicMeters";
    public const string SquareMeters = "SquareMeters";
}
