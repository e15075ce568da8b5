/*
 * Adapts operations of the catalog admin service interface to the dispatcher's IOperationInvoker
 * contract, one sealed class per operation, paired so that one invoker calls the plain method and
 * the other the method with the Async suffix. InvokeAsync takes the service object and a
 * positional object array, then unboxes or casts each argument by index. It then calls the
 * matching interface method and returns a tuple of the boxed return value (null for void methods)
 * and an outputs array. AllocateInputs sizes the argument array to the method's parameter count.
 * The static RegisterOperationInvoker adds a fresh invoker to DispatchOperationRuntimeHelpers
 * under a key naming the interface method and its parameter types. No invoker holds fields, so one
 * instance can serve any number of calls.
 */
using System;
using System.Threading.Tasks;

namespace CoreWCF.Dispatcher
{
    /// <summary>
    /// Invoker for the parameterless NewCatalogInstance call; the value it returns is passed back
    /// as ReturnValue.
    /// </summary>
    internal sealed class NewCatalogInstanceInvoker : IOperationInvoker
    {
        /// <summary>
        /// Runs synchronously and wraps the finished tuple in a ValueTask without allocating a
        /// Task. Because the method is not async, an exception from the cast or the service call
        /// propagates out of InvokeAsync itself instead of being stored in the returned ValueTask.
        /// The inputs array is not read here.
        /// </summary>
        public ValueTask<(object ReturnValue, object[] Outputs)> InvokeAsync(
            object instance, object[] inputs)
        {
            // The direct cast throws InvalidCastException if the instance does not implement
            // IVideoCatalogAdminService; whatever the method returns is boxed to object if it is a
            // value type.
            var result = ((ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService)instance).NewCatalogInstance();

            // The operation has no out or ref parameters, so the outputs array is empty.
            var outputs = AllocateOutputs();
            return new ValueTask<(object, object[])>((result, outputs));
        }

        /// <summary>
        /// Zero parameters, so the dispatcher is given the shared empty array rather than a new one
        /// per call.
        /// </summary>
        public object[] AllocateInputs() => Array.Empty<object>();
        /// <summary>
        /// Array.Empty returns one cached shared instance, so nothing may write into the outputs
        /// array it hands back.
        /// </summary>
        private object[] AllocateOutputs() => Array.Empty<object>();
        /// <summary>
        /// Adds one invoker instance under a key made of the interface's full name, the method name
        /// and its parameter list; the key text has to be edited if the method is renamed or its
        /// parameters change.
        /// </summary>
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService.NewCatalogInstance()", new NewCatalogInstanceInvoker());
        }
    }
    /// <summary>
    /// Same contract for NewCatalogInstanceAsync: the result comes from awaiting the task the
    /// service returns.
    /// </summary>
    internal sealed class NewCatalogInstanceAsyncInvoker : IOperationInvoker
    {
        /// <summary>
        /// Declared async, so exceptions thrown by the cast or faults of the awaited task end up in
        /// the returned ValueTask instead of escaping the call.
        /// </summary>
        public async ValueTask<(object ReturnValue, object[] Outputs)> InvokeAsync(
            object instance, object[] inputs)
        {
            // Awaiting unwraps the task, and its result is what becomes ReturnValue.
            var result = await ((ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService)instance).NewCatalogInstanceAsync();

            var outputs = AllocateOutputs();
            return (result, outputs);
        }

        public object[] AllocateInputs() => Array.Empty<object>();
        private object[] AllocateOutputs() => Array.Empty<object>();
        internal static void RegisterOperationInvoker()
        {
            // The key names NewCatalogInstanceAsync, so it differs from the synchronous variant's
            // key by the Async suffix.
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService.NewCatalogInstanceAsync()", new NewCatalogInstanceAsyncInvoker());
        }
    }
    /// <summary>
    /// Invoker for SetActiveCatalogInstance, a void method taking one long.
    /// </summary>
    internal sealed class SetActiveCatalogInstanceInvoker : IOperationInvoker
    {
        public ValueTask<(object ReturnValue, object[] Outputs)> InvokeAsync(
            object instance, object[] inputs)
        {
            // A null slot becomes 0, the default of long, so a missing catalog ID is passed on as
            // 0 rather than throwing. A non-null slot must hold exactly a boxed long, since
            // unboxing a boxed int or a string throws InvalidCastException.
            var p_catalogID = inputs[0] == null ? default(long) : (long)inputs[0];
            ((ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService)instance).SetActiveCatalogInstance(p_catalogID);

            var outputs = AllocateOutputs();
            // The method returns nothing, so ReturnValue is null.
            return new ValueTask<(object, object[])>((null, outputs));
        }

        /// <summary>
        /// One slot, matching the single index 0 read above; if parameters are added, the size and
        /// the indices must change together.
        /// </summary>
        public object[] AllocateInputs() => new object[1];
        private object[] AllocateOutputs() => Array.Empty<object>();
        internal static void RegisterOperationInvoker()
        {
            // The parameter type in the key is written as long, the C# keyword, not Int64.
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService.SetActiveCatalogInstance(long)", new SetActiveCatalogInstanceInvoker());
        }
    }
    /// <summary>
    /// Awaited counterpart of the invoker above, calling SetActiveCatalogInstanceAsync.
    /// </summary>
    internal sealed class SetActiveCatalogInstanceAsyncInvoker : IOperationInvoker
    {
        public async ValueTask<(object ReturnValue, object[] Outputs)> InvokeAsync(
            object instance, object[] inputs)
        {
            // Same null-to-0 rule as the synchronous invoker, applied before the await so that a
            // bad argument fails inside the returned ValueTask.
            var p_catalogID = inputs[0] == null ? default(long) : (long)inputs[0];
            await ((ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService)instance).SetActiveCatalogInstanceAsync(p_catalogID);

            var outputs = AllocateOutputs();
            // After the task completes, the void result is reported as null.
            return (null, outputs);
        }

        public object[] AllocateInputs() => new object[1];
        private object[] AllocateOutputs() => Array.Empty<object>();
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService.SetActiveCatalogInstanceAsync(long)", new SetActiveCatalogInstanceAsyncInvoker());
        }
    }
    /// <summary>
    /// Invoker for GetActiveCatalogInstance; it takes no arguments and returns the method's value
    /// unchanged apart from boxing.
    /// </summary>
    internal sealed class GetActiveCatalogInstanceInvoker : IOperationInvoker
    {
        public ValueTask<(object ReturnValue, object[] Outputs)> InvokeAsync(
            object instance, object[] inputs)
        {
            // The service instance is whatever object is passed in; this cast is the only type
            // check made on it.
            var result = ((ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService)instance).GetActiveCatalogInstance();

            var outputs = AllocateOutputs();
            return new ValueTask<(object, object[])>((result, outputs));
        }

        /// <summary>
        /// Empty input array, as the method has no parameters.
        /// </summary>
        public object[] AllocateInputs() => Array.Empty<object>();
        private object[] AllocateOutputs() => Array.Empty<object>();
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService.GetActiveCatalogInstance()", new GetActiveCatalogInstanceInvoker());
        }
    }
    /// <summary>
    /// Async counterpart for GetActiveCatalogInstanceAsync.
    /// </summary>
    internal sealed class GetActiveCatalogInstanceAsyncInvoker : IOperationInvoker
    {
        public async ValueTask<(object ReturnValue, object[] Outputs)> InvokeAsync(
            object instance, object[] inputs)
        {
            // A faulted task rethrows at this await, and the exception is carried by the ValueTask
            // this method returns.
            var result = await ((ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService)instance).GetActiveCatalogInstanceAsync();

            var outputs = AllocateOutputs();
            return (result, outputs);
        }

        public object[] AllocateInputs() => Array.Empty<object>();
        private object[] AllocateOutputs() => Array.Empty<object>();
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService.GetActiveCatalogInstanceAsync()", new GetActiveCatalogInstanceAsyncInvoker());
        }
    }
    /// <summary>
    /// Invoker for Connect, which takes two string arguments and returns a value.
    /// </summary>
    internal sealed class ConnectInvoker : IOperationInvoker
    {
        public ValueTask<(object ReturnValue, object[] Outputs)> InvokeAsync(
            object instance, object[] inputs)
        {
            // Index 0 is the server address and index 1 the password, in the order the interface
            // method declares them; null slots pass through as null, so Connect decides what a
            // missing value means.
            var p_serverAddress = inputs[0] == null ? null : (string)inputs[0];
            // The cast to string throws InvalidCastException if the slot holds another type,
            // whereas a null slot skips the cast.
            var p_password = inputs[1] == null ? null : (string)inputs[1];
            // Both strings reach Connect unchanged; the invoker does no trimming or validation.
            var result = ((ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService)instance).Connect(p_serverAddress, p_password);

            var outputs = AllocateOutputs();
            return new ValueTask<(object, object[])>((result, outputs));
        }

        /// <summary>
        /// InvokeAsync reads indexes 0 and 1, so the array must have at least two elements.
        /// </summary>
        public object[] AllocateInputs() => new object[2];
        private object[] AllocateOutputs() => Array.Empty<object>();
        internal static void RegisterOperationInvoker()
        {
            // The key lists both parameter types as "string, string", separated by a comma and a
            // space.
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService.Connect(string, string)", new ConnectInvoker());
        }
    }
    /// <summary>
    /// Async counterpart calling ConnectAsync with the same two positional arguments.
    /// </summary>
    internal sealed class ConnectAsyncInvoker : IOperationInvoker
    {
        public async ValueTask<(object ReturnValue, object[] Outputs)> InvokeAsync(
            object instance, object[] inputs)
        {
            // Arguments are extracted before the await, so the inputs array is not read after the
            // service call starts.
            var p_serverAddress = inputs[0] == null ? null : (string)inputs[0];
            var p_password = inputs[1] == null ? null : (string)inputs[1];
            var result = await ((ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService)instance).ConnectAsync(p_serverAddress, p_password);

            var outputs = AllocateOutputs();
            return (result, outputs);
        }

        public object[] AllocateInputs() => new object[2];
        private object[] AllocateOutputs() => Array.Empty<object>();
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService.ConnectAsync(string, string)", new ConnectAsyncInvoker());
        }
    }
    /// <summary>
    /// Invoker for IsCatalogWritable; its return value, of whatever type the interface declares, is
    /// boxed into ReturnValue.
    /// </summary>
    internal sealed class IsCatalogWritableInvoker : IOperationInvoker
    {
        public ValueTask<(object ReturnValue, object[] Outputs)> InvokeAsync(
            object instance, object[] inputs)
        {
            var result = ((ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService)instance).IsCatalogWritable();

            var outputs = AllocateOutputs();
            return new ValueTask<(object, object[])>((result, outputs));
        }

        public object[] AllocateInputs() => Array.Empty<object>();
        private object[] AllocateOutputs() => Array.Empty<object>();
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService.IsCatalogWritable()", new IsCatalogWritableInvoker());
        }
    }
    /// <summary>
    /// Async counterpart for IsCatalogWritableAsync.
    /// </summary>
    internal sealed class IsCatalogWritableAsyncInvoker : IOperationInvoker
    {
        public async ValueTask<(object ReturnValue, object[] Outputs)> InvokeAsync(
            object instance, object[] inputs)
        {
            // The awaited result becomes ReturnValue once the task finishes.
            var result = await ((ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService)instance).IsCatalogWritableAsync();

            var outputs = AllocateOutputs();
            return (result, outputs);
        }

        public object[] AllocateInputs() => Array.Empty<object>();
        private object[] AllocateOutputs() => Array.Empty<object>();
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService.IsCatalogWritableAsync()", new IsCatalogWritableAsyncInvoker());
        }
    }
    /// <summary>
    /// Invoker for the parameterless void Vacuum call; it reports only completion.
    /// </summary>
    internal sealed class VacuumInvoker : IOperationInvoker
    {
        public ValueTask<(object ReturnValue, object[] Outputs)> InvokeAsync(
            object instance, object[] inputs)
        {
            ((ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService)instance).Vacuum();

            var outputs = AllocateOutputs();
            // A null ReturnValue with empty outputs is the shape every void invoker in this set
            // returns.
            return new ValueTask<(object, object[])>((null, outputs));
        }

        public object[] AllocateInputs() => Array.Empty<object>();
        private object[] AllocateOutputs() => Array.Empty<object>();
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService.Vacuum()", new VacuumInvoker());
        }
    }
    /// <summary>
    /// Async counterpart for VacuumAsync.
    /// </summary>
    internal sealed class VacuumAsyncInvoker : IOperationInvoker
    {
        public async ValueTask<(object ReturnValue, object[] Outputs)> InvokeAsync(
            object instance, object[] inputs)
        {
            // The returned ValueTask completes only after VacuumAsync's task does, so a slow
            // vacuum keeps this call pending.
            await ((ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService)instance).VacuumAsync();

            var outputs = AllocateOutputs();
            return (null, outputs);
        }

        public object[] AllocateInputs() => Array.Empty<object>();
        private object[] AllocateOutputs() => Array.Empty<object>();
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService.VacuumAsync()", new VacuumAsyncInvoker());
        }
    }
    /// <summary>
    /// Invoker for ChangePassword, a void method taking one string.
    /// </summary>
    internal sealed class ChangePasswordInvoker : IOperationInvoker
    {
        public ValueTask<(object ReturnValue, object[] Outputs)> InvokeAsync(
            object instance, object[] inputs)
        {
            // The value is passed on as received from the inputs array; a null slot yields a null
            // argument, not an empty string.
            var p_plainPassword = inputs[0] == null ? null : (string)inputs[0];
            ((ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService)instance).ChangePassword(p_plainPassword);

            var outputs = AllocateOutputs();
            return new ValueTask<(object, object[])>((null, outputs));
        }

        /// <summary>
        /// One slot for the single string argument.
        /// </summary>
        public object[] AllocateInputs() => new object[1];
        private object[] AllocateOutputs() => Array.Empty<object>();
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService.ChangePassword(string)", new ChangePasswordInvoker());
        }
    }
    /// <summary>
    /// Async counterpart for ChangePasswordAsync.
    /// </summary>
    internal sealed class ChangePasswordAsyncInvoker : IOperationInvoker
    {
        public async ValueTask<(object ReturnValue, object[] Outputs)> InvokeAsync(
            object instance, object[] inputs)
        {
            // Same null pass-through as the synchronous form.
            var p_plainPassword = inputs[0] == null ? null : (string)inputs[0];
            await ((ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService)instance).ChangePasswordAsync(p_plainPassword);

            var outputs = AllocateOutputs();
            return (null, outputs);
        }

        public object[] AllocateInputs() => new object[1];
        private object[] AllocateOutputs() => Array.Empty<object>();
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService.ChangePasswordAsync(string)", new ChangePasswordAsyncInvoker());
        }
    }
    /// <summary>
    /// Invoker for the parameterless void Disconnect call.
    /// </summary>
    internal sealed class DisconnectInvoker : IOperationInvoker
    {
        public ValueTask<(object ReturnValue, object[] Outputs)> InvokeAsync(
            object instance, object[] inputs)
        {
            ((ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService)instance).Disconnect();

            var outputs = AllocateOutputs();
            return new ValueTask<(object, object[])>((null, outputs));
        }

        public object[] AllocateInputs() => Array.Empty<object>();
        private object[] AllocateOutputs() => Array.Empty<object>();
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService.Disconnect()", new DisconnectInvoker());
        }
    }
    /// <summary>
    /// Async counterpart for DisconnectAsync.
    /// </summary>
    internal sealed class DisconnectAsyncInvoker : IOperationInvoker
    {
        public async ValueTask<(object ReturnValue, object[] Outputs)> InvokeAsync(
            object instance, object[] inputs)
        {
            // Any exception from DisconnectAsync surfaces through the returned ValueTask when that
            // ValueTask is awaited.
            await ((ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService)instance).DisconnectAsync();

            var outputs = AllocateOutputs();
            return (null, outputs);
        }

        public object[] AllocateInputs() => Array.Empty<object>();
        private object[] AllocateOutputs() => Array.Empty<object>();
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService.DisconnectAsync()", new DisconnectAsyncInvoker());
        }
    }
    /// <summary>
    /// Invoker for GetConnectionStatus; it takes no arguments and returns the result as
    /// ReturnValue.
    /// </summary>
    internal sealed class GetConnectionStatusInvoker : IOperationInvoker
    {
        public ValueTask<(object ReturnValue, object[] Outputs)> InvokeAsync(
            object instance, object[] inputs)
        {
            var result = ((ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService)instance).GetConnectionStatus();

            // Operations that return a value still put nothing in outputs; the result travels only
            // in ReturnValue.
            var outputs = AllocateOutputs();
            return new ValueTask<(object, object[])>((result, outputs));
        }

        public object[] AllocateInputs() => Array.Empty<object>();
        private object[] AllocateOutputs() => Array.Empty<object>();
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService.GetConnectionStatus()", new GetConnectionStatusInvoker());
        }
    }
    /// <summary>
    /// Async counterpart for GetConnectionStatusAsync.
    /// </summary>
    internal sealed class GetConnectionStatusAsyncInvoker : IOperationInvoker
    {
        public async ValueTask<(object ReturnValue, object[] Outputs)> InvokeAsync(
            object instance, object[] inputs)
        {
            var result = await ((ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService)instance).GetConnectionStatusAsync();

            var outputs = AllocateOutputs();
            return (result, outputs);
        }

        public object[] AllocateInputs() => Array.Empty<object>();
        private object[] AllocateOutputs() => Array.Empty<object>();
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService.GetConnectionStatusAsync()", new GetConnectionStatusAsyncInvoker());
        }
    }
    /// <summary>
    /// Invoker for SetLogFile, a void method taking one string.
    /// </summary>
    internal sealed class SetLogFileInvoker : IOperationInvoker
    {
        public ValueTask<(object ReturnValue, object[] Outputs)> InvokeAsync(
            object instance, object[] inputs)
        {
            // A null path is forwarded as null; how that is handled is up to SetLogFile.
            var p_logFilePath = inputs[0] == null ? null : (string)inputs[0];
            ((ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService)instance).SetLogFile(p_logFilePath);

            var outputs = AllocateOutputs();
            return new ValueTask<(object, object[])>((null, outputs));
        }

        public object[] AllocateInputs() => new object[1];
        private object[] AllocateOutputs() => Array.Empty<object>();
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService.SetLogFile(string)", new SetLogFileInvoker());
        }
    }
    /// <summary>
    /// Async counterpart for SetLogFileAsync.
    /// </summary>
    internal sealed class SetLogFileAsyncInvoker : IOperationInvoker
    {
        public async ValueTask<(object ReturnValue, object[] Outputs)> InvokeAsync(
            object instance, object[] inputs)
        {
            var p_logFilePath = inputs[0] == null ? null : (string)inputs[0];
            await ((ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService)instance).SetLogFileAsync(p_logFilePath);

            var outputs = AllocateOutputs();
            return (null, outputs);
        }

        public object[] AllocateInputs() => new object[1];
        private object[] AllocateOutputs() => Array.Empty<object>();
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService.SetLogFileAsync(string)", new SetLogFileAsyncInvoker());
        }
    }
    /// <summary>
    /// Invoker for the parameterless void CloseLogFile call.
    /// </summary>
    internal sealed class CloseLogFileInvoker : IOperationInvoker
    {
        public ValueTask<(object ReturnValue, object[] Outputs)> InvokeAsync(
            object instance, object[] inputs)
        {
            ((ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService)instance).CloseLogFile();

            var outputs = AllocateOutputs();
            return new ValueTask<(object, object[])>((null, outputs));
        }

        public object[] AllocateInputs() => Array.Empty<object>();
        private object[] AllocateOutputs() => Array.Empty<object>();
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService.CloseLogFile()", new CloseLogFileInvoker());
        }
    }
    /// <summary>
    /// Async counterpart for CloseLogFileAsync.
    /// </summary>
    internal sealed class CloseLogFileAsyncInvoker : IOperationInvoker
    {
        public async ValueTask<(object ReturnValue, object[] Outputs)> InvokeAsync(
            object instance, object[] inputs)
        {
            await ((ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService)instance).CloseLogFileAsync();

            var outputs = AllocateOutputs();
            return (null, outputs);
        }

        public object[] AllocateInputs() => Array.Empty<object>();
        private object[] AllocateOutputs() => Array.Empty<object>();
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService.CloseLogFileAsync()", new CloseLogFileAsyncInvoker());
        }
    }
    /// <summary>
    /// Invoker for SetLogToConsole, a void method taking one bool.
    /// </summary>
    internal sealed class SetLogToConsoleInvoker : IOperationInvoker
    {
        public ValueTask<(object ReturnValue, object[] Outputs)> InvokeAsync(
            object instance, object[] inputs)
        {
            // The && short-circuits, so a null slot gives false without unboxing. A non-null slot
            // must be a boxed bool; for example, a boxed int 1 throws InvalidCastException rather
            // than reading as true.
            var p_logToConsole = inputs[0] != null && (bool)inputs[0];
            ((ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService)instance).SetLogToConsole(p_logToConsole);

            var outputs = AllocateOutputs();
            return new ValueTask<(object, object[])>((null, outputs));
        }

        /// <summary>
        /// One slot for the bool argument.
        /// </summary>
        public object[] AllocateInputs() => new object[1];
        private object[] AllocateOutputs() => Array.Empty<object>();
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService.SetLogToConsole(bool)", new SetLogToConsoleInvoker());
        }
    }
    /// <summary>
    /// Async counterpart for SetLogToConsoleAsync.
    /// </summary>
    internal sealed class SetLogToConsoleAsyncInvoker : IOperationInvoker
    {
        public async ValueTask<(object ReturnValue, object[] Outputs)> InvokeAsync(
            object instance, object[] inputs)
        {
            // Same null-to-false rule as the synchronous form, evaluated before the await.
            var p_logToConsole = inputs[0] != null && (bool)inputs[0];
            await ((ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService)instance).SetLogToConsoleAsync(p_logToConsole);

            var outputs = AllocateOutputs();
            return (null, outputs);
        }

        public object[] AllocateInputs() => new object[1];
        private object[] AllocateOutputs() => Array.Empty<object>();
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService.SetLogToConsoleAsync(bool)", new SetLogToConsoleAsyncInvoker());
        }
    }
    /// <summary>
    /// Invoker for GetServerVersion; it takes no arguments and returns the result as ReturnValue.
    /// </summary>
    internal sealed class GetServerVersionInvoker : IOperationInvoker
    {
        public ValueTask<(object ReturnValue, object[] Outputs)> InvokeAsync(
            object instance, object[] inputs)
        {
            var result = ((ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService)instance).GetServerVersion();

            var outputs = AllocateOutputs();
            return new ValueTask<(object, object[])>((result, outputs));
        }

        public object[] AllocateInputs() => Array.Empty<object>();
        private object[] AllocateOutputs() => Array.Empty<object>();
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService.GetServerVersion()", new GetServerVersionInvoker());
        }
    }
    /// <summary>
    /// Async counterpart for GetServerVersionAsync.
    /// </summary>
    internal sealed class GetServerVersionAsyncInvoker : IOperationInvoker
    {
        public async ValueTask<(object ReturnValue, object[] Outputs)> InvokeAsync(
            object instance, object[] inputs)
        {
            var result = await ((ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService)instance).GetServerVersionAsync();

            var outputs = AllocateOutputs();
            return (result, outputs);
        }

        public object[] AllocateInputs() => Array.Empty<object>();
        private object[] AllocateOutputs() => Array.Empty<object>();
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService.GetServerVersionAsync()", new GetServerVersionAsyncInvoker());
        }
    }
    /// <summary>
    /// Invoker for AddVideoServerMapping, a void method taking three strings.
    /// </summary>
    internal sealed class AddVideoServerMappingInvoker : IOperationInvoker
    {
        public ValueTask<(object ReturnValue, object[] Outputs)> InvokeAsync(
            object instance, object[] inputs)
        {
            // Slots 0, 1 and 2 map by position to mediaType, serverPath and originalPath. If the
            // interface's parameters are reordered without changing these indices, the wrong
            // strings are passed silently, since all three share one type.
            var p_mediaType = inputs[0] == null ? null : (string)inputs[0];
            var p_serverPath = inputs[1] == null ? null : (string)inputs[1];
            var p_originalPath = inputs[2] == null ? null : (string)inputs[2];
            ((ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService)instance).AddVideoServerMapping(p_mediaType, p_serverPath, p_originalPath);

            var outputs = AllocateOutputs();
            return new ValueTask<(object, object[])>((null, outputs));
        }

        /// <summary>
        /// Three slots, one per string parameter read above.
        /// </summary>
        public object[] AllocateInputs() => new object[3];
        private object[] AllocateOutputs() => Array.Empty<object>();
        internal static void RegisterOperationInvoker()
        {
            // The key lists three string parameter types in declaration order.
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService.AddVideoServerMapping(string, string, string)", new AddVideoServerMappingInvoker());
        }
    }
    /// <summary>
    /// Async counterpart for AddVideoServerMappingAsync.
    /// </summary>
    internal sealed class AddVideoServerMappingAsyncInvoker : IOperationInvoker
    {
        public async ValueTask<(object ReturnValue, object[] Outputs)> InvokeAsync(
            object instance, object[] inputs)
        {
            var p_mediaType = inputs[0] == null ? null : (string)inputs[0];
            var p_serverPath = inputs[1] == null ? null : (string)inputs[1];
            var p_originalPath = inputs[2] == null ? null : (string)inputs[2];
            await ((ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService)instance).AddVideoServerMappingAsync(p_mediaType, p_serverPath, p_originalPath);

            var outputs = AllocateOutputs();
            return (null, outputs);
        }

        public object[] AllocateInputs() => new object[3];
        private object[] AllocateOutputs() => Array.Empty<object>();
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService.AddVideoServerMappingAsync(string, string, string)", new AddVideoServerMappingAsyncInvoker());
        }
    }
    /// <summary>
    /// Invoker for AddPhotoServerMapping; argument handling matches the video mapping invoker, and
    /// only the called method differs.
    /// </summary>
    internal sealed class AddPhotoServerMappingInvoker : IOperationInvoker
    {
        public ValueTask<(object ReturnValue, object[] Outputs)> InvokeAsync(
            object instance, object[] inputs)
        {
            // Each null slot is forwarded as null on its own, so any of the three arguments can be
            // null while the others are set.
            var p_mediaType = inputs[0] == null ? null : (string)inputs[0];
            var p_serverPath = inputs[1] == null ? null : (string)inputs[1];
            var p_originalPath = inputs[2] == null ? null : (string)inputs[2];
            ((ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService)instance).AddPhotoServerMapping(p_mediaType, p_serverPath, p_originalPath);

            var outputs = AllocateOutputs();
            return new ValueTask<(object, object[])>((null, outputs));
        }

        public object[] AllocateInputs() => new object[3];
        private object[] AllocateOutputs() => Array.Empty<object>();
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService.AddPhotoServerMapping(string, string, string)", new AddPhotoServerMappingInvoker());
        }
    }
    /// <summary>
    /// Async counterpart for AddPhotoServerMappingAsync.
    /// </summary>
    internal sealed class AddPhotoServerMappingAsyncInvoker : IOperationInvoker
    {
        public async ValueTask<(object ReturnValue, object[] Outputs)> InvokeAsync(
            object instance, object[] inputs)
        {
            var p_mediaType = inputs[0] == null ? null : (string)inputs[0];
            var p_serverPath = inputs[1] == null ? null : (string)inputs[1];
            var p_originalPath = inputs[2] == null ? null : (string)inputs[2];
            await ((ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService)instance).AddPhotoServerMappingAsync(p_mediaType, p_serverPath, p_originalPath);

            var outputs = AllocateOutputs();
            return (null, outputs);
        }

        public object[] AllocateInputs() => new object[3];
        private object[] AllocateOutputs() => Array.Empty<object>();
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService.AddPhotoServerMappingAsync(string, string, string)", new AddPhotoServerMappingAsyncInvoker());
        }
    }
    /// <summary>
    /// Invoker for AddActorPhotoServerMapping, with the same three positional string arguments as
    /// the other mapping invokers.
    /// </summary>
    internal sealed class AddActorPhotoServerMappingInvoker : IOperationInvoker
    {
        public ValueTask<(object ReturnValue, object[] Outputs)> InvokeAsync(
            object instance, object[] inputs)
        {
            // The index order here is also mediaType, serverPath, originalPath.
            var p_mediaType = inputs[0] == null ? null : (string)inputs[0];
            var p_serverPath = inputs[1] == null ? null : (string)inputs[1];
            var p_originalPath = inputs[2] == null ? null : (string)inputs[2];
            ((ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService)instance).AddActorPhotoServerMapping(p_mediaType, p_serverPath, p_originalPath);

            var outputs = AllocateOutputs();
            return new ValueTask<(object, object[])>((null, outputs));
        }

        public object[] AllocateInputs() => new object[3];
        private object[] AllocateOutputs() => Array.Empty<object>();
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService.AddActorPhotoServerMapping(string, string, string)", new AddActorPhotoServerMappingInvoker());
        }
    }
    /// <summary>
    /// Async counterpart for AddActorPhotoServerMappingAsync.
    /// </summary>
    internal sealed class AddActorPhotoServerMappingAsyncInvoker : IOperationInvoker
    {
        public async ValueTask<(object ReturnValue, object[] Outputs)> InvokeAsync(
            object instance, object[] inputs)
        {
            var p_mediaType = inputs[0] == null ? null : (string)inputs[0];
            var p_serverPath = inputs[1] == null ? null : (string)inputs[1];
            var p_originalPath = inputs[2] == null ? null : (string)inputs[2];
            // The await keeps this invoker pending until the mapping call's task completes; it
            // then returns null with empty outputs.
            await ((ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService)instance).AddActorPhotoServerMappingAsync(p_mediaType, p_serverPath, p_originalPath);

            var outputs = AllocateOutputs();
            return (null, outputs);
        }

        public object[] AllocateInputs() => new object[3];
        private object[] AllocateOutputs() => Array.Empty<object>();
        internal static void RegisterOperationInvoker()
        {
            // Registration creates a new instance; the invoker has no fields, so that instance
            // carries no per-call state between calls.
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService.AddActorPhotoServerMappingAsync(string, string, string)", new AddActorPhotoServerMappingAsyncInvoker());
        }
    }
}
