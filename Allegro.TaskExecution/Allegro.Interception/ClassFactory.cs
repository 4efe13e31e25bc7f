namespace Allegro.Interception
{
    /// <summary>
    /// Factory class for objects of type T. Allegro uses interfaces and class implemementations to achieve
    /// a layer of indirection in supporting maintainable code. ClassFactory allows us to create instances blissfully unaware
    /// of even knowing what the instances are.
    /// </summary>
    public static class ClassFactory<T> where T : new()
    {
        public static T New()
        {
            // Needs a public parameterless constructor; every call returns a new instance.
            T newObj = new T();

            return newObj;
        }
    }
}
