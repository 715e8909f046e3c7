using System.Linq;

namespace EyeBro
{
    public class MatrixHelpers
    {
        /// <summary>
        /// Scales a new copy of the vector to 0..1 between its own minimum and maximum. A scaled
        /// value below thresholdNone becomes 0, one at or above thresholdFuzzy becomes 1, and one
        /// in between keeps its value. A vector whose values are all equal gives zeros.
        /// </summary>
        public static double[] GetThresholdNormalizedVector(double[] vector, double thresholdNone, double thresholdFuzzy)
        {
            var result = new double[vector.Length];
            var min = vector.Min();
            var range = vector.Max() - min;
            if (range == 0)
                return result;
            for (var i = 0; i < vector.Length; i++)
            {
                var value = (vector[i] - min) / range;
                result[i] = value < thresholdNone ? 0 : value >= thresholdFuzzy ? 1 : value;
            }
            return result;
        }
    }
}
