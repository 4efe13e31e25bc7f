// Stands in for the maker's GALDALOR.Brix.Units (quantities with units): value plus SI base-unit exponents.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GALDALOR.Brix.Units
{
    public interface IUnitSystem
    {
    }

    public class Quantity
    {
        // Exponents of m, kg, s, K.
        private readonly int[] _dimensions;

        public Quantity(double value, params int[] dimensions)
        {
            Value = value;
            _dimensions = Enumerable.Range(0, 4).Select(i => i < dimensions.Length ? dimensions[i] : 0).ToArray();
        }

        public double Value { get; private set; }

        public static IUnitSystem CurrentUnitSystem { get; set; }

        public Quantity Multiply(double f)
        {
            return new Quantity(Value * f, _dimensions);
        }

        public Quantity Pow(int n)
        {
            return new Quantity(Math.Pow(Value, n), _dimensions.Select(d => d * n).ToArray());
        }

        public static Quantity operator *(Quantity a, Quantity b)
        {
            return new Quantity(a.Value * b.Value, a._dimensions.Zip(b._dimensions, (x, y) => x + y).ToArray());
        }

        public static Quantity operator /(Quantity a, Quantity b)
        {
            return new Quantity(a.Value / b.Value, a._dimensions.Zip(b._dimensions, (x, y) => x - y).ToArray());
        }
    }

    public static class UnitLookupCache
    {
        private static readonly Dictionary<string, Quantity> Units = new Dictionary<string, Quantity>(StringComparer.Ordinal)
        {
            { "m", new Quantity(1, 1) }, { "mm", new Quantity(0.001, 1) }, { "cm", new Quantity(0.01, 1) }, { "km", new Quantity(1000, 1) },
            { "kg", new Quantity(1, 0, 1) }, { "t", new Quantity(1000, 0, 1) }, { "s", new Quantity(1, 0, 0, 1) }, { "h", new Quantity(3600, 0, 0, 1) },
            { "N", new Quantity(1, 1, 1, -2) }, { "kN", new Quantity(1000, 1, 1, -2) }, { "MN", new Quantity(1e6, 1, 1, -2) },
            { "Pa", new Quantity(1, -1, 1, -2) }, { "MPa", new Quantity(1e6, -1, 1, -2) }, { "K", new Quantity(1, 0, 0, 0, 1) }
        };

        /// <summary>The quantity of one unit of that symbol, or null when unknown.</summary>
        public static object FindUnit(string unit)
        {
            Quantity quantity;
            return unit != null && Units.TryGetValue(unit.Trim(), out quantity) ? quantity : null;
        }
    }
}
