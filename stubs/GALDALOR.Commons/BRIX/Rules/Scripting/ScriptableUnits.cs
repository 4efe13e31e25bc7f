// Stands in for the maker's GALDALOR.BRIX.Rules.Scripting interfaces offered to scripts for quantities and unit systems.
namespace GALDALOR.BRIX.Rules.Scripting
{
    public interface IScriptableQuantityProvider
    {
        object Scale(object q, double f);
        object Multiply(object q1, object q2);
        object Divide(object q1, object q2);
        object Pow(object q, int n);
    }

    public interface IScriptableUnitSystem
    {
        object FindUnit(string unit);
        object CurrentUnitSystem { get; set; }
    }
}
