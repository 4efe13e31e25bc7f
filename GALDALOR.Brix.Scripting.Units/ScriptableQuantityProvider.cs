using System;
using GALDALOR.Brix.Units;
using GALDALOR.BRIX.Rules.Scripting;

namespace GALDALOR.Brix.Scripting.Units
{
    /// <summary>
    /// Adapts Quantity arithmetic for scripts that pass untyped objects; each operation validates
    /// its arguments before casting.
    /// </summary>
    public class ScriptableQuantityProvider : IScriptableQuantityProvider, IScriptableUnitSystem
    {
        public object FindUnit(string unit)
        {
            return UnitLookupCache.FindUnit(unit);
        }

        /// <summary>
        /// Multiplies by a plain number, so scaling by 2.0 doubles the quantity.
        /// </summary>
        public object Scale(object q, double f)
        {
            ValidateQuantity(q);
            return ((Quantity)q).Multiply(f);
        }

        public object Multiply(object q1, object q2)
        {
            // Both operands are checked first, so a wrong type raises ArgumentException instead of
            // InvalidCastException.
            ValidateQuantity(q1);
            ValidateQuantity(q2);
            return (Quantity)q1 * (Quantity)q2;
        }

        public object Divide(object q1, object q2)
        {
            ValidateQuantity(q1);
            ValidateQuantity(q2);
            return (Quantity)q1 / (Quantity)q2;
        }

        public object Pow(object q, int n)
        {
            ValidateQuantity(q);            
            return ((Quantity)q).Pow(n);
        }

        /// <summary>
        /// Reads and writes the static setting on Quantity, so it is shared by every instance of
        /// this provider.
        /// </summary>
        public object CurrentUnitSystem
        {
            get
            {
                return Quantity.CurrentUnitSystem;
            }
            set
            {
                // Because of the as-cast, a value that is not an IUnitSystem sets the system to
                // null.
                Quantity.CurrentUnitSystem = value as IUnitSystem;
            }
        }

        private void ValidateQuantity(object q)
        {
            // Null also fails this check and throws.
            if (!(q is Quantity))
            {
                throw new ArgumentException("Unknown quantity type");
            }
        }
    }
} 
