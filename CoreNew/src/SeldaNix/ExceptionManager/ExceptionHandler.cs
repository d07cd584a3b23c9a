/*
 * Abstract base that maps an exception to an OperationResult.
 */
using System;
using Infrastructure.Enums;

namespace CoreNew.SeldaNix.ExceptionManager
{
    public abstract class ExceptionHandler
    {
        public abstract OperationResult InspectionException(Exception ex);
    }
}
