/*
 * Checks GetThresholdNormalizedVector: scaling between the vector's extremes, cuts at both
 * thresholds, an untouched input, and zeros for a flat vector.
 */
using EyeBro;
using Xunit;

namespace EyeBro.Tests
{
    public class MatrixHelpersTests
    {
        [Fact]
        public void ScalesBetweenMinimumAndMaximumThenCutsAtTheThresholds()
        {
            // Scaled: 0, 0.1, 0.3, 0.4, 0.6, 1.
            var vector = new[] { 2.0, 3.0, 5.0, 6.0, 8.0, 12.0 };

            var result = MatrixHelpers.GetThresholdNormalizedVector(vector, 0.2, 0.4);

            // 0.4 equals thresholdFuzzy, so it becomes 1.
            Assert.Equal(new[] { 0, 0, 0.3, 1, 1, 1 }, result);
            Assert.Equal(2.0, vector[0]);
            Assert.Equal(new double[3], MatrixHelpers.GetThresholdNormalizedVector(new[] { 0.7, 0.7, 0.7 }, 0.2, 0.4));
        }
    }
}
