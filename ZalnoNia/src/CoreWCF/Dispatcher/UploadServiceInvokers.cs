/*
 * Adapters that let the CoreWCF dispatcher call IVideoCatalogUploadService operations: setting and
 * reading a long through SetActiveCatalogInstance and GetActiveCatalogInstance, uploading a
 * ResponseFile for a ResponseStatus, and the AcceptUploaded operations, which take (long, long,
 * string). Each operation has a synchronous class that completes its ValueTask at once and an
 * Async class that awaits the service, and each class's RegisterOperationInvoker files it under
 * its method signature string. Arguments arrive in an array sized by AllocateInputs and are read
 * by position. A null slot becomes the parameter type's default, and the reply pairs the return
 * value, or null, with an empty out array.
 */
namespace CoreWCF.Dispatcher {
    
    
    /// <summary>
    /// Passes one long to SetActiveCatalogInstance and replies with null, because that method
    /// returns nothing.
    /// </summary>
    internal sealed class SetActiveCatalogInstanceInvoker2 : CoreWCF.Dispatcher.IOperationInvoker {

        public System.Threading.Tasks.ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            // A null slot sets the value to 0 instead of being rejected by this invoker.
            long p0 = inputs[0] == null ? default(long) : (long)inputs[0];
            ((ZalnoNia.RemoteCatalogUploadService.IVideoCatalogUploadService)instance).SetActiveCatalogInstance(p0);
            object[] outputs = AllocateOutputs();
            // The ValueTask is created already completed, so callers awaiting it continue without
            // a real asynchronous wait.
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
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogUploadService.IVideoCatalogUploadService.SetActiveCatalogI" +
                    "nstance(long)", new SetActiveCatalogInstanceInvoker2());
        }
    }


    internal sealed class SetActiveCatalogInstanceAsyncInvoker3 : CoreWCF.Dispatcher.IOperationInvoker {

        public async System.Threading.Tasks.ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            long p0 = inputs[0] == null ? default(long) : (long)inputs[0];
            // A fault from the service task is rethrown here and flows into this method's returned
            // ValueTask.
            await ((ZalnoNia.RemoteCatalogUploadService.IVideoCatalogUploadService)instance).SetActiveCatalogInstanceAsync(p0);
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
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogUploadService.IVideoCatalogUploadService.SetActiveCatalogI" +
                    "nstanceAsync(long)", new SetActiveCatalogInstanceAsyncInvoker3());
        }
    }


    internal sealed class GetActiveCatalogInstanceInvoker3 : CoreWCF.Dispatcher.IOperationInvoker {

        public System.Threading.Tasks.ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            // The long result is boxed when it is placed in the object-typed tuple item, so a
            // result of 0 is a boxed zero, not the null that void operations reply with.
            long output0 = ((ZalnoNia.RemoteCatalogUploadService.IVideoCatalogUploadService)instance).GetActiveCatalogInstance();
            object[] outputs = AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<(object, object[])>((output0, outputs));
        }
        
        public object[] AllocateInputs()
        {
            // The method has no parameters, so the shared empty array is returned and InvokeAsync
            // never reads its inputs argument.
            return System.Array.Empty<object>();
        }
        
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogUploadService.IVideoCatalogUploadService.GetActiveCatalog" +
                    "Instance()", new GetActiveCatalogInstanceInvoker3());
        }
    }


    internal sealed class GetActiveCatalogInstanceAsyncInvoker3 : CoreWCF.Dispatcher.IOperationInvoker {

        public async System.Threading.Tasks.ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            // Awaits the service's task, then boxes the long the same way as the synchronous
            // class.
            long output0 = await ((ZalnoNia.RemoteCatalogUploadService.IVideoCatalogUploadService)instance).GetActiveCatalogInstanceAsync();
            object[] outputs = AllocateOutputs();
            return (output0, outputs);
        }
        
        public object[] AllocateInputs()
        {
            return System.Array.Empty<object>();
        }
        
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogUploadService.IVideoCatalogUploadService.GetActiveCatalog" +
                    "InstanceAsync()", new GetActiveCatalogInstanceAsyncInvoker3());
        }
    }


    internal sealed class UploadFileInvoker : CoreWCF.Dispatcher.IOperationInvoker {

        public System.Threading.Tasks.ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            // If the slot is null, p0 is default(ResponseFile), which is null for a class or a
            // zero-filled value for a struct; a slot holding any other type throws
            // InvalidCastException.
            ZalnoNia.RemoteCatalogUploadService.ResponseFile p0 = inputs[0] == null ? default(ZalnoNia.RemoteCatalogUploadService.ResponseFile) : (ZalnoNia.RemoteCatalogUploadService.ResponseFile)inputs[0];
            // The ResponseStatus from the service becomes the reply value without any inspection
            // here.
            ZalnoNia.RemoteCatalogUploadService.ResponseStatus output0 = ((ZalnoNia.RemoteCatalogUploadService.IVideoCatalogUploadService)instance).UploadFile(p0);
            object[] outputs = AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<(object, object[])>((output0, outputs));
        }
        
        public object[] AllocateInputs()
        {
            // A single slot for the ResponseFile argument.
            return new object[1];
        }
        
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            // The key spells out the parameter's fully qualified type name; the literal break
            // inside it is not part of the key.
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogUploadService.IVideoCatalogUploadService.UploadFile(Z" +
                    "alnoNia.RemoteCatalogUploadService.ResponseFile)", new UploadFileInvoker());
        }
    }


    internal sealed class UploadFileAsyncInvoker : CoreWCF.Dispatcher.IOperationInvoker {

        public async System.Threading.Tasks.ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            ZalnoNia.RemoteCatalogUploadService.ResponseFile p0 = inputs[0] == null ? default(ZalnoNia.RemoteCatalogUploadService.ResponseFile) : (ZalnoNia.RemoteCatalogUploadService.ResponseFile)inputs[0];
            // The awaited ResponseStatus is returned in the same position as in the synchronous
            // class.
            ZalnoNia.RemoteCatalogUploadService.ResponseStatus output0 = await ((ZalnoNia.RemoteCatalogUploadService.IVideoCatalogUploadService)instance).UploadFileAsync(p0);
            object[] outputs = AllocateOutputs();
            return (output0, outputs);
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
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogUploadService.IVideoCatalogUploadService.UploadFileAsy" +
                    "nc(ZalnoNia.RemoteCatalogUploadService.ResponseFile)", new UploadFileAsyncInvoker());
        }
    }


    internal sealed class AcceptUploadedVideoInvoker : CoreWCF.Dispatcher.IOperationInvoker {

        public System.Threading.Tasks.ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            // Inputs {10L, null, "clip"} produce the call (10, 0, "clip"); only the second id is
            // replaced, with 0.
            long p0 = inputs[0] == null ? default(long) : (long)inputs[0];
            long p1 = inputs[1] == null ? default(long) : (long)inputs[1];
            string p2 = inputs[2] == null ? default(string) : (string)inputs[2];
            ((ZalnoNia.RemoteCatalogUploadService.IVideoCatalogUploadService)instance).AcceptUploadedVideo(p0, p1, p2);
            object[] outputs = AllocateOutputs();
            // Replies with null because AcceptUploadedVideo returns nothing, unlike the image
            // variants below.
            return new System.Threading.Tasks.ValueTask<(object, object[])>((null, outputs));
        }
        
        public object[] AllocateInputs()
        {
            return new object[3];
        }
        
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogUploadService.IVideoCatalogUploadService.AcceptUploadedV" +
                    "ideo(long, long, string)", new AcceptUploadedVideoInvoker());
        }
    }


    internal sealed class AcceptUploadedVideoAsyncInvoker : CoreWCF.Dispatcher.IOperationInvoker {

        public async System.Threading.Tasks.ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            long p0 = inputs[0] == null ? default(long) : (long)inputs[0];
            long p1 = inputs[1] == null ? default(long) : (long)inputs[1];
            string p2 = inputs[2] == null ? default(string) : (string)inputs[2];
            // Completion of the awaited task is the only thing this invoker waits for before
            // replying with null.
            await ((ZalnoNia.RemoteCatalogUploadService.IVideoCatalogUploadService)instance).AcceptUploadedVideoAsync(p0, p1, p2);
            object[] outputs = AllocateOutputs();
            return (null, outputs);
        }
        
        public object[] AllocateInputs()
        {
            return new object[3];
        }
        
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogUploadService.IVideoCatalogUploadService.AcceptUploadedV" +
                    "ideoAsync(long, long, string)", new AcceptUploadedVideoAsyncInvoker());
        }
    }


    /// <summary>
    /// Takes the same three parameters as AcceptUploadedVideo, but the service returns a long,
    /// which becomes the boxed reply value.
    /// </summary>
    internal sealed class AcceptUploadedImageInvoker : CoreWCF.Dispatcher.IOperationInvoker {

        public System.Threading.Tasks.ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            long p0 = inputs[0] == null ? default(long) : (long)inputs[0];
            long p1 = inputs[1] == null ? default(long) : (long)inputs[1];
            string p2 = inputs[2] == null ? default(string) : (string)inputs[2];
            // Whatever long the service returns, including 0, goes back as the reply; this invoker
            // gives it no meaning.
            long output0 = ((ZalnoNia.RemoteCatalogUploadService.IVideoCatalogUploadService)instance).AcceptUploadedImage(p0, p1, p2);
            object[] outputs = AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<(object, object[])>((output0, outputs));
        }
        
        public object[] AllocateInputs()
        {
            return new object[3];
        }
        
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogUploadService.IVideoCatalogUploadService.AcceptUploadedI" +
                    "mage(long, long, string)", new AcceptUploadedImageInvoker());
        }
    }


    internal sealed class AcceptUploadedImageAsyncInvoker : CoreWCF.Dispatcher.IOperationInvoker {

        public async System.Threading.Tasks.ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            long p0 = inputs[0] == null ? default(long) : (long)inputs[0];
            long p1 = inputs[1] == null ? default(long) : (long)inputs[1];
            string p2 = inputs[2] == null ? default(string) : (string)inputs[2];
            // The result is boxed only after the await, when the tuple is built.
            long output0 = await ((ZalnoNia.RemoteCatalogUploadService.IVideoCatalogUploadService)instance).AcceptUploadedImageAsync(p0, p1, p2);
            object[] outputs = AllocateOutputs();
            return (output0, outputs);
        }
        
        public object[] AllocateInputs()
        {
            return new object[3];
        }
        
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogUploadService.IVideoCatalogUploadService.AcceptUploadedI" +
                    "mageAsync(long, long, string)", new AcceptUploadedImageAsyncInvoker());
        }
    }


    /// <summary>
    /// Same argument and result shape as AcceptUploadedImageInvoker; only the interface method and
    /// the registry key differ.
    /// </summary>
    internal sealed class AcceptUploadedActorImageInvoker : CoreWCF.Dispatcher.IOperationInvoker {

        public System.Threading.Tasks.ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            long p0 = inputs[0] == null ? default(long) : (long)inputs[0];
            long p1 = inputs[1] == null ? default(long) : (long)inputs[1];
            string p2 = inputs[2] == null ? default(string) : (string)inputs[2];
            // The long returned by AcceptUploadedActorImage is boxed into the reply just as in the
            // image invoker.
            long output0 = ((ZalnoNia.RemoteCatalogUploadService.IVideoCatalogUploadService)instance).AcceptUploadedActorImage(p0, p1, p2);
            object[] outputs = AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<(object, object[])>((output0, outputs));
        }
        
        public object[] AllocateInputs()
        {
            return new object[3];
        }
        
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogUploadService.IVideoCatalogUploadService.AcceptUploadedA" +
                    "ctorImage(long, long, string)", new AcceptUploadedActorImageInvoker());
        }
    }


    internal sealed class AcceptUploadedActorImageAsyncInvoker : CoreWCF.Dispatcher.IOperationInvoker {

        public async System.Threading.Tasks.ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            long p0 = inputs[0] == null ? default(long) : (long)inputs[0];
            long p1 = inputs[1] == null ? default(long) : (long)inputs[1];
            string p2 = inputs[2] == null ? default(string) : (string)inputs[2];
            // The awaited long becomes the reply value; a faulted task skips the tuple entirely.
            long output0 = await ((ZalnoNia.RemoteCatalogUploadService.IVideoCatalogUploadService)instance).AcceptUploadedActorImageAsync(p0, p1, p2);
            object[] outputs = AllocateOutputs();
            return (output0, outputs);
        }
        
        public object[] AllocateInputs()
        {
            return new object[3];
        }
        
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            // The key separates this operation from AcceptUploadedImageAsync, which has the same
            // parameter list.
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogUploadService.IVideoCatalogUploadService.AcceptUploadedA" +
                    "ctorImageAsync(long, long, string)", new AcceptUploadedActorImageAsyncInvoker());
        }
    }
}
