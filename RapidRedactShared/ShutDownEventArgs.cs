/*
 * Event data that carries one Force flag, fixed at construction.
 */
using System;

namespace RapidRedact
{
    public class ShutDownEventArgs : EventArgs
    {
        public readonly bool Force;

        public ShutDownEventArgs(bool force)
        {
            this.Force = force;
        }
    }
}
