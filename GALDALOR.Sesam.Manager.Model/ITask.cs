/*
 * Unit of work that exposes a message, a progress value and a TaskStatus, and can be executed,
 * aborted, awaited, suspended or resumed.
 */
using System;

namespace GALDALOR.Sesam.Manager.Model
{
    public interface ITask
    {
        string Message
        {
            get;
        }

        double Progress
        {
            get;
        }

        TaskStatus Status
        {
            get;
        }

        void Execute();

        void Abort();

        void Await();

        void Resume();

        void Suspend();
    }
}
