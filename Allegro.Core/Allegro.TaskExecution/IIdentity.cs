/*
 * Identity shared by tasks and composite items: a read-only Guid and a settable name.
 */
using System;

namespace Allegro.TaskExecution
{
    public interface IIdentity
    {
        Guid Oid { get; }
        string Name { get; set; }
    }
}
