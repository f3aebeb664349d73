using System;

namespace Selnotec.Domain.Model.AfterSales
{
    /// <summary>
    /// Raised when a returns form may not be pretreated or assigned in its current state.
    /// </summary>
    public class PretreatmentExclusiveException : Exception
    {
        public PretreatmentExclusiveException(string message)
            : base(message)
        {
        }
    }
}
