/*
 * Adapters that let the CoreWCF dispatcher call IUserAuthService operations. AuthenticateAsync
 * takes two strings and yields an AuthResult, Logout and LogoutAsync take one string and reply
 * with null, and ValidateSession takes one string and replies with a boxed bool. String slots pass
 * null through unchanged, and every reply carries an empty out array.
 */
namespace CoreWCF.Dispatcher {
    
    
    /// <summary>
    /// Awaits AuthenticateAsync, so failed authentication calls that throw surface through the
    /// returned ValueTask rather than from InvokeAsync.
    /// </summary>
    internal sealed class AuthenticateAsyncInvoker : CoreWCF.Dispatcher.IOperationInvoker {

        public async System.Threading.Tasks.ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            // Slot 0 and slot 1 are read in parameter order; swapping them in AllocateInputs'
            // consumer would swap the two strings passed to the service.
            string p0 = inputs[0] == null ? default(string) : (string)inputs[0];
            string p1 = inputs[1] == null ? default(string) : (string)inputs[1];
            // The AuthResult from the service becomes the reply value unchanged.
            ZalnoNia.RemoteUserAuthService.AuthResult output0 = await ((ZalnoNia.RemoteUserAuthService.IUserAuthService)instance).AuthenticateAsync(p0, p1);
            object[] outputs = AllocateOutputs();
            return (output0, outputs);
        }
        
        public object[] AllocateInputs()
        {
            return new object[2];
        }
        
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteUserAuthService.IUserAuthService.AuthenticateAsync(string, stri" +
                    "ng)", new AuthenticateAsyncInvoker());
        }
    }


    internal sealed class LogoutInvoker : CoreWCF.Dispatcher.IOperationInvoker {

        public System.Threading.Tasks.ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            // A null session string reaches Logout as null; this invoker performs no check.
            string p0 = inputs[0] == null ? default(string) : (string)inputs[0];
            ((ZalnoNia.RemoteUserAuthService.IUserAuthService)instance).Logout(p0);
            object[] outputs = AllocateOutputs();
            // Returns a completed ValueTask with a null reply, because Logout returns nothing.
            return new System.Threading.Tasks.ValueTask<(object, object[])>((null, outputs));
        }
        
        public object[] AllocateInputs()
        {
            return new object[1];
        }
        
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteUserAuthService.IUserAuthService.Logout(string)", new LogoutInvoker());
        }
    }


    internal sealed class LogoutAsyncInvoker : CoreWCF.Dispatcher.IOperationInvoker {

        public async System.Threading.Tasks.ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            string p0 = inputs[0] == null ? default(string) : (string)inputs[0];
            // Awaits LogoutAsync, then replies with null and an empty out array.
            await ((ZalnoNia.RemoteUserAuthService.IUserAuthService)instance).LogoutAsync(p0);
            object[] outputs = AllocateOutputs();
            return (null, outputs);
        }
        
        public object[] AllocateInputs()
        {
            return new object[1];
        }
        
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteUserAuthService.IUserAuthService.LogoutAsync(string)", new LogoutAsyncInvoker());
        }
    }


    internal sealed class ValidateSessionInvoker : CoreWCF.Dispatcher.IOperationInvoker {

        public System.Threading.Tasks.ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            string p0 = inputs[0] == null ? default(string) : (string)inputs[0];
            // The bool result is boxed into the reply, so false is returned as a boxed false
            // value, not as null.
            bool output0 = ((ZalnoNia.RemoteUserAuthService.IUserAuthService)instance).ValidateSession(p0);
            object[] outputs = AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<(object, object[])>((output0, outputs));
        }
        
        public object[] AllocateInputs()
        {
            // One slot for the session string.
            return new object[1];
        }
        
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            // The key uses the synchronous method name ValidateSession with its string parameter.
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteUserAuthService.IUserAuthService.ValidateSession(string)", new ValidateSessionInvoker());
        }
    }
}
