using System;

namespace Selnotec.Services.Legacy.AfterSales.Faults
{
    /// <summary>
    /// Raised when an application may not be changed in its current state.
    /// </summary>
    public class ApplicationExclusiveFault : Exception
    {
        public ApplicationExclusiveFault(string message)
            : base(message)
        {
        }
    }
}
