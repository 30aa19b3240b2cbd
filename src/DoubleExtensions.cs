namespace IxnoLin;

/// <summary>Supplies double.IsFinite, which net48 lacks.</summary>
internal static class DoubleExtensions
{
    extension(double)
    {
        public static bool IsFinite(double d) => !double.IsNaN(d) && !double.IsInfinity(d);
    }
}
