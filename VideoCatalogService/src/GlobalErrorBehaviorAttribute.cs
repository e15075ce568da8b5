using System;

namespace VideoCatalogService
{
    /// <summary>
    /// Names the CoreWCF.Dispatcher.IErrorHandler that turns a service's unhandled exceptions into
    /// faults; the service host creates one and calls it for every failed operation.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class GlobalErrorBehaviorAttribute : Attribute
    {
        public GlobalErrorBehaviorAttribute(Type errorHandlerType)
        {
            ErrorHandlerType = errorHandlerType;
        }

        public Type ErrorHandlerType { get; }
    }
}
