/*
 * Two interfaces with settable names, the first also holding a settable second.
 */
using System;
using System.Xml.XPath;

namespace Allegro.Interception {
    public interface I1 {
        String Name { get; set; }
        I2 InnerInterface { get; set; }
    }

    public interface I2 {
        String Name { get; set; }
    }
}
