/*
 * Adapters that let the CoreWCF dispatcher call IVideoCatalogService operations through the
 * untyped IOperationInvoker interface, with one sealed class per operation and a separate class
 * for each Async variant. The dispatcher gets a slot array from AllocateInputs and fills it with
 * the call's arguments in parameter order. It then passes that array and the service instance to
 * InvokeAsync, which unboxes each slot (a null slot becomes the type's default), calls the
 * interface method and returns a tuple of the return value, or null for methods without one, and
 * an empty out-parameter array. RegisterOperationInvoker files each class under a key made of the
 * interface-qualified method name and its parameter types. The classes have no fields, so one
 * registered instance can serve concurrent calls.
 */
namespace CoreWCF.Dispatcher {
    
    
    /// <summary>
    /// Dispatches TagThumbnailWithConfidence, whose method returns nothing, so the reply value is
    /// null.
    /// </summary>
    internal sealed class TagThumbnailWithConfidenceInvoker : CoreWCF.Dispatcher.IOperationInvoker {

        /// <summary>
        /// Not an async method: it runs the whole call and wraps the result in an already completed
        /// ValueTask, so an exception from a cast or from the service escapes from InvokeAsync
        /// itself instead of being stored in the returned task.
        /// </summary>
        public System.Threading.Tasks.ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            // A null slot becomes 0 rather than an error, but a slot holding a boxed int such as 5
            // throws InvalidCastException, because unboxing needs the exact boxed type.
            long p0 = inputs[0] == null ? default(long) : (long)inputs[0];
            long p1 = inputs[1] == null ? default(long) : (long)inputs[1];
            // An omitted confidence arrives at the service as 0.0 rather than being rejected here.
            double p2 = inputs[2] == null ? default(double) : (double)inputs[2];
            ((ZalnoNia.RemoteCatalogService.IVideoCatalogService)instance).TagThumbnailWithConfidence(p0, p1, p2);
            // The operation has no out or ref parameters, so the out array is empty; Array.Empty
            // returns a shared cached instance, so nothing is allocated per call.
            object[] outputs = AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<(object, object[])>((null, outputs));
        }
        
        public object[] AllocateInputs()
        {
            // Three slots, one per parameter; InvokeAsync reads them by these positions, so
            // reordering the method's parameters means changing the indexes as well.
            return new object[3];
        }
        
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            // The sync and Async forms of an operation get distinct keys and separate invoker
            // instances.
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogService.IVideoCatalogService.TagThumbnailWithConfidence(long, long, double)", new TagThumbnailWithConfidenceInvoker());
        }
    }


    /// <summary>
    /// Awaits TagThumbnailWithConfidenceAsync, so unlike the synchronous class, failures surface
    /// through the returned ValueTask.
    /// </summary>
    internal sealed class TagThumbnailWithConfidenceAsyncInvoker : CoreWCF.Dispatcher.IOperationInvoker {

        public async System.Threading.Tasks.ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            long p0 = inputs[0] == null ? default(long) : (long)inputs[0];
            long p1 = inputs[1] == null ? default(long) : (long)inputs[1];
            double p2 = inputs[2] == null ? default(double) : (double)inputs[2];
            // The outputs are built only after the awaited task completes; if the task faults or
            // is canceled, the exception is rethrown here and no tuple is produced.
            await ((ZalnoNia.RemoteCatalogService.IVideoCatalogService)instance).TagThumbnailWithConfidenceAsync(p0, p1, p2);
            object[] outputs = AllocateOutputs();
            // Null is the reply value because the awaited call yields no result.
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
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogService.IVideoCatalogService.TagThumbnailWithConfidenceAsync(long, long, double)", new TagThumbnailWithConfidenceAsyncInvoker());
        }
    }


    /// <summary>
    /// Six positional parameters of mixed types, with no return value.
    /// </summary>
    internal sealed class AddVideoFaceDetectionInvoker : CoreWCF.Dispatcher.IOperationInvoker {

        public System.Threading.Tasks.ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            long p0 = inputs[0] == null ? default(long) : (long)inputs[0];
            int p1 = inputs[1] == null ? default(int) : (int)inputs[1];
            // For the string and byte-array slots the null branch gives null, the same as a plain
            // cast would, so a missing value reaches the service as null.
            string p2 = inputs[2] == null ? default(string) : (string)inputs[2];
            // The cast hands over the same array reference that sits in the slot, not a copy, so
            // the service works on that buffer.
            byte[] p3 = inputs[3] == null ? default(byte[]) : (byte[])inputs[3];
            long p4 = inputs[4] == null ? default(long) : (long)inputs[4];
            // Inputs {42L, 3, "a", data, 7L, null} produce the call (42, 3, "a", data, 7, 0.0).
            double p5 = inputs[5] == null ? default(double) : (double)inputs[5];
            ((ZalnoNia.RemoteCatalogService.IVideoCatalogService)instance).AddVideoFaceDetection(p0, p1, p2, p3, p4, p5);
            object[] outputs = AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<(object, object[])>((null, outputs));
        }
        
        public object[] AllocateInputs()
        {
            // Index 1 must hold a boxed int, unlike the long slots around it.
            return new object[6];
        }
        
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            // The two adjacent literals join into one constant key; the break inside the word
            // string is not part of the signature.
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogService.IVideoCatalogService.AddVideoFaceDetection(long, int, s" +
                    "tring, byte[], long, double)", new AddVideoFaceDetectionInvoker());
        }
    }


    internal sealed class AddVideoFaceDetectionAsyncInvoker : CoreWCF.Dispatcher.IOperationInvoker {

        /// <summary>
        /// Same unpacking as the synchronous class, but the exceptions from the casts and from the
        /// service both end up in the returned task.
        /// </summary>
        public async System.Threading.Tasks.ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            long p0 = inputs[0] == null ? default(long) : (long)inputs[0];
            int p1 = inputs[1] == null ? default(int) : (int)inputs[1];
            string p2 = inputs[2] == null ? default(string) : (string)inputs[2];
            byte[] p3 = inputs[3] == null ? default(byte[]) : (byte[])inputs[3];
            long p4 = inputs[4] == null ? default(long) : (long)inputs[4];
            double p5 = inputs[5] == null ? default(double) : (double)inputs[5];
            await ((ZalnoNia.RemoteCatalogService.IVideoCatalogService)instance).AddVideoFaceDetectionAsync(p0, p1, p2, p3, p4, p5);
            object[] outputs = AllocateOutputs();
            return (null, outputs);
        }
        
        public object[] AllocateInputs()
        {
            return new object[6];
        }
        
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogService.IVideoCatalogService.AddVideoFaceDetectionAsync(lon" +
                    "g, int, string, byte[], long, double)", new AddVideoFaceDetectionAsyncInvoker());
        }
    }


    internal sealed class GetFaceDetectionsForThumbnailInvoker : CoreWCF.Dispatcher.IOperationInvoker {

        public System.Threading.Tasks.ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            long p0 = inputs[0] == null ? default(long) : (long)inputs[0];
            // The DTO array the service returns becomes the reply value as is, whether it is empty
            // or null.
            ZalnoNia.RemoteCatalogService.VideoFaceDetectionDTO[] output0 = ((ZalnoNia.RemoteCatalogService.IVideoCatalogService)instance).GetFaceDetectionsForThumbnail(p0);
            object[] outputs = AllocateOutputs();
            // Item 1 of the tuple carries the method's return value and item 2 the by-reference
            // outputs, which are empty here.
            return new System.Threading.Tasks.ValueTask<(object, object[])>((output0, outputs));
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
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogService.IVideoCatalogService.GetFaceDetectionsForThumbnail(" +
                    "long)", new GetFaceDetectionsForThumbnailInvoker());
        }
    }


    internal sealed class GetFaceDetectionsForThumbnailAsyncInvoker : CoreWCF.Dispatcher.IOperationInvoker {

        public async System.Threading.Tasks.ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            long p0 = inputs[0] == null ? default(long) : (long)inputs[0];
            // The awaited result is the same VideoFaceDetectionDTO[] type, so both variants give
            // the same reply shape.
            ZalnoNia.RemoteCatalogService.VideoFaceDetectionDTO[] output0 = await ((ZalnoNia.RemoteCatalogService.IVideoCatalogService)instance).GetFaceDetectionsForThumbnailAsync(p0);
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
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogService.IVideoCatalogService.GetFaceDetectionsForThumbnai" +
                    "lAsync(long)", new GetFaceDetectionsForThumbnailAsyncInvoker());
        }
    }


    /// <summary>
    /// Same shape as the ForVideo invoker below: one long in and a SceneClassificationEntryDTO
    /// array out; only the called method and the key differ.
    /// </summary>
    internal sealed class GetSceneClassificationsInvoker : CoreWCF.Dispatcher.IOperationInvoker {

        public System.Threading.Tasks.ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            // An absent id arrives as 0, and the service is queried for id 0 instead of the call
            // failing here.
            long p0 = inputs[0] == null ? default(long) : (long)inputs[0];
            ZalnoNia.RemoteCatalogService.SceneClassificationEntryDTO[] output0 = ((ZalnoNia.RemoteCatalogService.IVideoCatalogService)instance).GetSceneClassifications(p0);
            object[] outputs = AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<(object, object[])>((output0, outputs));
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
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogService.IVideoCatalogService.GetSceneClassifications(lon" +
                    "g)", new GetSceneClassificationsInvoker());
        }
    }


    internal sealed class GetSceneClassificationsAsyncInvoker : CoreWCF.Dispatcher.IOperationInvoker {

        public async System.Threading.Tasks.ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            long p0 = inputs[0] == null ? default(long) : (long)inputs[0];
            // Awaiting unwraps the array from the service's task before it is paired with the
            // empty outputs.
            ZalnoNia.RemoteCatalogService.SceneClassificationEntryDTO[] output0 = await ((ZalnoNia.RemoteCatalogService.IVideoCatalogService)instance).GetSceneClassificationsAsync(p0);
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
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogService.IVideoCatalogService.GetSceneClassificationsAsync(l" +
                    "ong)", new GetSceneClassificationsAsyncInvoker());
        }
    }


    internal sealed class GetSceneClassificationsForVideoInvoker : CoreWCF.Dispatcher.IOperationInvoker {

        public System.Threading.Tasks.ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            long p0 = inputs[0] == null ? default(long) : (long)inputs[0];
            // Calls GetSceneClassificationsForVideo rather than GetSceneClassifications, which
            // take the same argument type; registering the wrong key would route requests to the
            // other method.
            ZalnoNia.RemoteCatalogService.SceneClassificationEntryDTO[] output0 = ((ZalnoNia.RemoteCatalogService.IVideoCatalogService)instance).GetSceneClassificationsForVideo(p0);
            object[] outputs = AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<(object, object[])>((output0, outputs));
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
            // The literal break falls inside ForVideo and does not enter the key.
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogService.IVideoCatalogService.GetSceneClassificationsForVid" +
                    "eo(long)", new GetSceneClassificationsForVideoInvoker());
        }
    }


    internal sealed class GetSceneClassificationsForVideoAsyncInvoker : CoreWCF.Dispatcher.IOperationInvoker {

        public async System.Threading.Tasks.ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            long p0 = inputs[0] == null ? default(long) : (long)inputs[0];
            // The awaited array becomes the reply value unchanged.
            ZalnoNia.RemoteCatalogService.SceneClassificationEntryDTO[] output0 = await ((ZalnoNia.RemoteCatalogService.IVideoCatalogService)instance).GetSceneClassificationsForVideoAsync(p0);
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
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogService.IVideoCatalogService.GetSceneClassificationsForVid" +
                    "eoAsync(long)", new GetSceneClassificationsForVideoAsyncInvoker());
        }
    }


    internal sealed class SearchThumbnailIdsBySceneLabelInvoker : CoreWCF.Dispatcher.IOperationInvoker {

        public System.Threading.Tasks.ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            // A null label is passed to the service as null; this invoker does no checks on it.
            string p0 = inputs[0] == null ? default(string) : (string)inputs[0];
            // Inputs {"beach", 0.8} give the call ("beach", 0.8); inputs {null, null} give (null,
            // 0.0).
            double p1 = inputs[1] == null ? default(double) : (double)inputs[1];
            // The long[] of ids is stored in the object-typed tuple item without conversion.
            long[] output0 = ((ZalnoNia.RemoteCatalogService.IVideoCatalogService)instance).SearchThumbnailIdsBySceneLabel(p0, p1);
            object[] outputs = AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<(object, object[])>((output0, outputs));
        }
        
        public object[] AllocateInputs()
        {
            // Slot 0 holds the string label and slot 1 the boxed double.
            return new object[2];
        }
        
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogService.IVideoCatalogService.SearchThumbnailIdsBySceneLab" +
                    "el(string, double)", new SearchThumbnailIdsBySceneLabelInvoker());
        }
    }


    internal sealed class SearchThumbnailIdsBySceneLabelAsyncInvoker : CoreWCF.Dispatcher.IOperationInvoker {

        public async System.Threading.Tasks.ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            string p0 = inputs[0] == null ? default(string) : (string)inputs[0];
            double p1 = inputs[1] == null ? default(double) : (double)inputs[1];
            // The async form returns the same long[] reply as the synchronous one.
            long[] output0 = await ((ZalnoNia.RemoteCatalogService.IVideoCatalogService)instance).SearchThumbnailIdsBySceneLabelAsync(p0, p1);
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
            // The key lists the parameter types string and double, matching the order of the slots
            // read in InvokeAsync.
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogService.IVideoCatalogService.SearchThumbnailIdsBySceneLab" +
                    "elAsync(string, double)", new SearchThumbnailIdsBySceneLabelAsyncInvoker());
        }
    }
}
