namespace Allegro.Interception {
    /// <summary>
    /// Implement a filter for clients that dynamically instantiate and cast interfaces.
    /// </summary>
    public interface IInterceptorAttribute {
        /// <summary>
        /// Runs before member is invoked on o with args, and returns a bool.
        /// </summary>
        bool PreInvoke(object o, string member, object[] args);
    }
}
