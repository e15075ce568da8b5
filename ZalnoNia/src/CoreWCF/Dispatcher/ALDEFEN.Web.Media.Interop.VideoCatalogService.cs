/*
 * Adapts incoming CoreWCF operation calls to methods of the catalog admin contract
 * (IVideoCatalogAdminService) and the catalog contract (IVideoCatalogService), with one invoker
 * class per contract method and a separate class for each Async variant. For each operation,
 * AllocateInputs supplies an object array with one slot per parameter, and InvokeAsync reads those
 * slots by index. InvokeAsync converts each slot to the parameter's type, turning a null slot into
 * null or zero, casts the service instance to the contract interface and calls the method. It then
 * returns a tuple of the method's result, or null for void methods, and an empty outputs array.
 * None of the classes holds fields, so an invoker keeps no state between calls. Each class's
 * static RegisterOperationInvoker hands a new instance to DispatchOperationRuntimeHelpers under a
 * text key made of the interface's full name, the method name and its parameter types.
 */
namespace CoreWCF.Dispatcher
{
    using CoreWCF.Description;
    using CoreWCF.Channels;
    using CoreWCF;
    using global::ZalnoNia.RemoteCatalogService;
    using global::ZalnoNia.RemoteCatalogAdminService;
    
    
    /// <summary>
    /// Invoker for the parameterless admin Backup call, which returns a string result and has no
    /// output parameters.
    /// </summary>
    internal sealed class BackupOperationInvoker : IOperationInvoker
    {
        
        /// <summary>
        /// Runs synchronously and wraps the finished tuple in a ValueTask, so no Task object is
        /// created. An exception from Backup, or an InvalidCastException when the instance does not
        /// implement the admin contract, is thrown directly from this call rather than stored in a
        /// faulted ValueTask.
        /// </summary>
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]>> InvokeAsync(object instance, object[] inputs)
        {
            // The explicit cast fixes which contract the method is resolved on; the instance must
            // implement IVideoCatalogAdminService.
            string result = ((global::ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService)(instance)).Backup();
            // Outputs are requested only after the service call returns, so a throwing call never
            // builds the tuple.
            object[] outs = this.AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]>>(new System.ValueTuple<object, object[]>(result, outs));
        }
        
        /// <summary>
        /// Backup takes no parameters, so the shared zero-length array from Array.Empty serves
        /// every call without allocating.
        /// </summary>
        public object[] AllocateInputs()
        {
            return System.Array.Empty<global::System.Object>();
        }
        
        /// <summary>
        /// No out or ref parameters exist, so the second tuple element is always a zero-length
        /// array.
        /// </summary>
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<global::System.Object>();
        }
        
        /// <summary>
        /// The empty parentheses in the key mark the zero-parameter overload; each call to this
        /// method creates a fresh invoker instance.
        /// </summary>
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService.Backup()", new BackupOperationInvoker());
        }
    }
    
    /// <summary>
    /// Invoker for the synchronous admin Restore call, which takes one string path and returns a
    /// string.
    /// </summary>
    internal sealed class RestoreOperationInvoker : IOperationInvoker
    {
        
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]>> InvokeAsync(object instance, object[] inputs)
        {
            // A null slot stays null and reaches Restore as is; a non-null slot holding anything
            // other than a string throws InvalidCastException here, before the service is called.
            string backupPath = ((inputs[0] == null) ? ((string)(null)) : ((string)(inputs[0])));
            // The string result becomes the first tuple element unchanged; a null return is passed
            // through as null.
            string result = ((global::ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService)(instance)).Restore(backupPath);
            object[] outs = this.AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]>>(new System.ValueTuple<object, object[]>(result, outs));
        }
        
        /// <summary>
        /// One slot, matching the single index that InvokeAsync reads; a shorter array would make
        /// inputs[0] throw IndexOutOfRangeException.
        /// </summary>
        public object[] AllocateInputs()
        {
            return new System.Object[1];
        }
        
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<global::System.Object>();
        }
        
        /// <summary>
        /// The key names the parameter type as "string", the C# alias, rather than System.String.
        /// </summary>
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService.Restore(string)", new RestoreOperationInvoker());
        }
    }
    
    /// <summary>
    /// Async counterpart of the Restore invoker, registered under its own key so both contract
    /// methods can be dispatched independently.
    /// </summary>
    internal sealed class RestoreAsyncOperationInvoker : IOperationInvoker
    {
        
        /// <summary>
        /// Declared async, so any exception from the cast or from RestoreAsync is captured in the
        /// returned ValueTask instead of being thrown from the call itself.
        /// </summary>
        public async System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]>> InvokeAsync(object instance, object[] inputs)
        {
            string backupPath = ((inputs[0] == null) ? ((string)(null)) : ((string)(inputs[0])));
            // The awaited string is placed in the tuple only after RestoreAsync completes; outputs
            // are allocated after that point.
            string __result = await ((global::ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService)(instance)).RestoreAsync(backupPath);
            object[] outs = this.AllocateOutputs();
            return new System.ValueTuple<object, object[]>(__result, outs);
        }
        
        public object[] AllocateInputs()
        {
            return new System.Object[1];
        }
        
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<global::System.Object>();
        }
        
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService.RestoreAsync(string)", new RestoreAsyncOperationInvoker());
        }
    }
    
    /// <summary>
    /// Invoker for the synchronous admin RecoverCatalog call, taking one string path and returning
    /// a string.
    /// </summary>
    internal sealed class RecoverCatalogOperationInvoker : IOperationInvoker
    {
        
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]>> InvokeAsync(object instance, object[] inputs)
        {
            // Same null handling as the Restore invoker: null passes through, and a non-string
            // value throws InvalidCastException.
            string catalogPath = ((inputs[0] == null) ? ((string)(null)) : ((string)(inputs[0])));
            // The returned string becomes the tuple's result element with no conversion.
            string result = ((global::ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService)(instance)).RecoverCatalog(catalogPath);
            object[] outs = this.AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]>>(new System.ValueTuple<object, object[]>(result, outs));
        }
        
        public object[] AllocateInputs()
        {
            return new System.Object[1];
        }
        
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<global::System.Object>();
        }
        
        internal static void RegisterOperationInvoker()
        {
            // One string parameter, written as "string" inside the parentheses of the key.
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService.RecoverCatalog(string)", new RecoverCatalogOperationInvoker());
        }
    }
    
    /// <summary>
    /// Async counterpart of RecoverCatalog; errors surface through the awaited ValueTask.
    /// </summary>
    internal sealed class RecoverCatalogAsyncOperationInvoker : IOperationInvoker
    {
        
        public async System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]>> InvokeAsync(object instance, object[] inputs)
        {
            string catalogPath = ((inputs[0] == null) ? ((string)(null)) : ((string)(inputs[0])));
            // The await suspends this method until RecoverCatalogAsync completes; the result
            // string is then boxed into nothing, since string is already a reference type.
            string __result = await ((global::ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService)(instance)).RecoverCatalogAsync(catalogPath);
            object[] outs = this.AllocateOutputs();
            return new System.ValueTuple<object, object[]>(__result, outs);
        }
        
        public object[] AllocateInputs()
        {
            return new System.Object[1];
        }
        
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<global::System.Object>();
        }
        
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogAdminService.IVideoCatalogAdminService.RecoverCatalogAsync(string)", new RecoverCatalogAsyncOperationInvoker());
        }
    }
    
    /// <summary>
    /// Invoker for the parameterless GetAllVideoPlaylists call on the catalog contract, which
    /// returns an array of VideoPlaylist.
    /// </summary>
    internal sealed class GetAllVideoPlaylistsOperationInvoker : IOperationInvoker
    {
        
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]>> InvokeAsync(object instance, object[] inputs)
        {
            // The instance is cast to IVideoCatalogService here, not to the admin contract, so it
            // must implement the catalog interface.
            VideoPlaylist[] playlists = ((global::ZalnoNia.RemoteCatalogService.IVideoCatalogService)(instance)).GetAllVideoPlaylists();
            object[] outs = this.AllocateOutputs();
            // The array reference is stored in the tuple as an object with no copy; a null array
            // from the service is returned as null.
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]>>(new System.ValueTuple<object, object[]>(playlists, outs));
        }
        
        public object[] AllocateInputs()
        {
            return System.Array.Empty<global::System.Object>();
        }
        
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<global::System.Object>();
        }
        
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogService.IVideoCatalogService.GetAllVideoPlaylists()", new GetAllVideoPlaylistsOperationInvoker());
        }
    }
    
    /// <summary>
    /// Async counterpart of GetAllVideoPlaylists, taking no inputs.
    /// </summary>
    internal sealed class GetAllVideoPlaylistsAsyncOperationInvoker : IOperationInvoker
    {
        
        public async System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]>> InvokeAsync(object instance, object[] inputs)
        {
            // The awaited array is passed on as the same reference, exactly as in the synchronous
            // invoker.
            VideoPlaylist[] __result = await ((global::ZalnoNia.RemoteCatalogService.IVideoCatalogService)(instance)).GetAllVideoPlaylistsAsync();
            object[] outs = this.AllocateOutputs();
            return new System.ValueTuple<object, object[]>(__result, outs);
        }
        
        public object[] AllocateInputs()
        {
            return System.Array.Empty<global::System.Object>();
        }
        
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<global::System.Object>();
        }
        
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogService.IVideoCatalogService.GetAllVideoPlaylistsAsync()", new GetAllVideoPlaylistsAsyncOperationInvoker());
        }
    }
    
    /// <summary>
    /// Invoker for the void DeletePlaylist call, taking one long identifier.
    /// </summary>
    internal sealed class DeletePlaylistOperationInvoker : IOperationInvoker
    {
        
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]>> InvokeAsync(object instance, object[] inputs)
        {
            // A null slot becomes 0L, so a missing value and an explicit 0 reach DeletePlaylist
            // identically. The cast is an unboxing conversion and needs a boxed long exactly: a
            // boxed int 5 throws InvalidCastException, while a boxed 5L yields 5.
            long playlistID = ((inputs[0] == null) ? ((long)(0L)) : ((long)(inputs[0])));
            ((global::ZalnoNia.RemoteCatalogService.IVideoCatalogService)(instance)).DeletePlaylist(playlistID);
            object[] outs = this.AllocateOutputs();
            // DeletePlaylist returns nothing, so null fills the result position of the tuple.
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]>>(new System.ValueTuple<object, object[]>(null, outs));
        }
        
        public object[] AllocateInputs()
        {
            return new System.Object[1];
        }
        
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<global::System.Object>();
        }
        
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogService.IVideoCatalogService.DeletePlaylist(long)", new DeletePlaylistOperationInvoker());
        }
    }
    
    /// <summary>
    /// Async counterpart of DeletePlaylist; the call is awaited and yields no value.
    /// </summary>
    internal sealed class DeletePlaylistAsyncOperationInvoker : IOperationInvoker
    {
        
        public async System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]>> InvokeAsync(object instance, object[] inputs)
        {
            // Same conversion rule as the synchronous invoker: null gives 0L, and only a boxed
            // long is accepted.
            long playlistID = ((inputs[0] == null) ? ((long)(0L)) : ((long)(inputs[0])));
            await ((global::ZalnoNia.RemoteCatalogService.IVideoCatalogService)(instance)).DeletePlaylistAsync(playlistID);
            object[] outs = this.AllocateOutputs();
            // The awaited task carries no value, so the tuple's result is null.
            return new System.ValueTuple<object, object[]>(null, outs);
        }
        
        public object[] AllocateInputs()
        {
            return new System.Object[1];
        }
        
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<global::System.Object>();
        }
        
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogService.IVideoCatalogService.DeletePlaylistAsync(long)", new DeletePlaylistAsyncOperationInvoker());
        }
    }
    
    /// <summary>
    /// Invoker for the void SetClipToPlaylist call, which takes a long playlist ID followed by two
    /// int values.
    /// </summary>
    internal sealed class SetClipToPlaylistOperationInvoker : IOperationInvoker
    {
        
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]>> InvokeAsync(object instance, object[] inputs)
        {
            // The slots are read by position: index 0 must be a boxed long, and indexes 1 and 2
            // must be boxed int values. For inputs {7L, 3, 2} the call is SetClipToPlaylist(7, 3,
            // 2); for {7L, null, null} it is SetClipToPlaylist(7, 0, 0).
            long playlistID = ((inputs[0] == null) ? ((long)(0L)) : ((long)(inputs[0])));
            // Unboxing to int fails with InvalidCastException if the slot holds a boxed long, even
            // a small one such as 3L.
            int clipID = ((inputs[1] == null) ? ((int)(0)) : ((int)(inputs[1])));
            int sequence = ((inputs[2] == null) ? ((int)(0)) : ((int)(inputs[2])));
            ((global::ZalnoNia.RemoteCatalogService.IVideoCatalogService)(instance)).SetClipToPlaylist(playlistID, clipID, sequence);
            object[] outs = this.AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]>>(new System.ValueTuple<object, object[]>(null, outs));
        }
        
        public object[] AllocateInputs()
        {
            // Three slots, one for each index read in InvokeAsync; indexes 0 to 2 must all exist.
            return new System.Object[3];
        }
        
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<global::System.Object>();
        }
        
        internal static void RegisterOperationInvoker()
        {
            // Parameter types in the key are separated by a comma and a space, in declaration
            // order: long, int, int.
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogService.IVideoCatalogService.SetClipToPlaylist(long, int, int)", new SetClipToPlaylistOperationInvoker());
        }
    }
    
    /// <summary>
    /// Async counterpart of SetClipToPlaylist, with the same three-slot layout.
    /// </summary>
    internal sealed class SetClipToPlaylistAsyncOperationInvoker : IOperationInvoker
    {
        
        public async System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]>> InvokeAsync(object instance, object[] inputs)
        {
            long playlistID = ((inputs[0] == null) ? ((long)(0L)) : ((long)(inputs[0])));
            int clipID = ((inputs[1] == null) ? ((int)(0)) : ((int)(inputs[1])));
            int sequence = ((inputs[2] == null) ? ((int)(0)) : ((int)(inputs[2])));
            // The three converted values are passed in slot order, and the awaited call yields no
            // value, so the tuple's result is null.
            await ((global::ZalnoNia.RemoteCatalogService.IVideoCatalogService)(instance)).SetClipToPlaylistAsync(playlistID, clipID, sequence);
            object[] outs = this.AllocateOutputs();
            return new System.ValueTuple<object, object[]>(null, outs);
        }
        
        public object[] AllocateInputs()
        {
            return new System.Object[3];
        }
        
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<global::System.Object>();
        }
        
        internal static void RegisterOperationInvoker()
        {
            // The Async method name keeps this key distinct from the synchronous one, although the
            // parameter list is identical.
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogService.IVideoCatalogService.SetClipToPlaylistAsync(long, int, int)", new SetClipToPlaylistAsyncOperationInvoker());
        }
    }
    
    /// <summary>
    /// Invoker for GetPlaylistClip, which takes a long playlist ID and an int sequence and returns
    /// a VideoClip.
    /// </summary>
    internal sealed class GetPlaylistClipOperationInvoker : IOperationInvoker
    {
        
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]>> InvokeAsync(object instance, object[] inputs)
        {
            // Index 0 must hold a boxed long, or null, which gives 0L.
            long playlistID = ((inputs[0] == null) ? ((long)(0L)) : ((long)(inputs[0])));
            // Index 1 must hold a boxed int, or null, which gives 0; a boxed long here throws
            // InvalidCastException. For {4L, 1} the call is GetPlaylistClip(4, 1).
            int sequence = ((inputs[1] == null) ? ((int)(0)) : ((int)(inputs[1])));
            VideoClip videoClip = ((global::ZalnoNia.RemoteCatalogService.IVideoCatalogService)(instance)).GetPlaylistClip(playlistID, sequence);
            object[] outs = this.AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]>>(new System.ValueTuple<object, object[]>(videoClip, outs));
        }
        
        public object[] AllocateInputs()
        {
            // Two slots, matching the indexes 0 and 1 read in InvokeAsync.
            return new System.Object[2];
        }
        
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<global::System.Object>();
        }
        
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogService.IVideoCatalogService.GetPlaylistClip(long, int)", new GetPlaylistClipOperationInvoker());
        }
    }
    
    /// <summary>
    /// Async counterpart of GetPlaylistClip, using the same two-slot layout.
    /// </summary>
    internal sealed class GetPlaylistClipAsyncOperationInvoker : IOperationInvoker
    {
        
        public async System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]>> InvokeAsync(object instance, object[] inputs)
        {
            long playlistID = ((inputs[0] == null) ? ((long)(0L)) : ((long)(inputs[0])));
            int sequence = ((inputs[1] == null) ? ((int)(0)) : ((int)(inputs[1])));
            // The awaited VideoClip, or null when the service returns null, becomes the tuple's
            // result.
            VideoClip __result = await ((global::ZalnoNia.RemoteCatalogService.IVideoCatalogService)(instance)).GetPlaylistClipAsync(playlistID, sequence);
            object[] outs = this.AllocateOutputs();
            return new System.ValueTuple<object, object[]>(__result, outs);
        }
        
        public object[] AllocateInputs()
        {
            return new System.Object[2];
        }
        
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<global::System.Object>();
        }
        
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogService.IVideoCatalogService.GetPlaylistClipAsync(long, int)", new GetPlaylistClipAsyncOperationInvoker());
        }
    }
    
    /// <summary>
    /// Invoker for the void RemovePlaylistClip call, with a long playlist ID at index 0 and an int
    /// sequence at index 1.
    /// </summary>
    internal sealed class RemovePlaylistClipOperationInvoker : IOperationInvoker
    {
        
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]>> InvokeAsync(object instance, object[] inputs)
        {
            long playlistID = ((inputs[0] == null) ? ((long)(0L)) : ((long)(inputs[0])));
            // Null slots become 0L and 0. For {4L, null} the call is RemovePlaylistClip(4, 0).
            int sequence = ((inputs[1] == null) ? ((int)(0)) : ((int)(inputs[1])));
            ((global::ZalnoNia.RemoteCatalogService.IVideoCatalogService)(instance)).RemovePlaylistClip(playlistID, sequence);
            // After the void call returns, the tuple carries null as its result.
            object[] outs = this.AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]>>(new System.ValueTuple<object, object[]>(null, outs));
        }
        
        public object[] AllocateInputs()
        {
            return new System.Object[2];
        }
        
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<global::System.Object>();
        }
        
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogService.IVideoCatalogService.RemovePlaylistClip(long, int)", new RemovePlaylistClipOperationInvoker());
        }
    }
    
    /// <summary>
    /// Async counterpart of RemovePlaylistClip, using the same argument conversion.
    /// </summary>
    internal sealed class RemovePlaylistClipAsyncOperationInvoker : IOperationInvoker
    {
        
        public async System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]>> InvokeAsync(object instance, object[] inputs)
        {
            long playlistID = ((inputs[0] == null) ? ((long)(0L)) : ((long)(inputs[0])));
            int sequence = ((inputs[1] == null) ? ((int)(0)) : ((int)(inputs[1])));
            // Awaited for completion only; no value is produced, so the tuple's result is null.
            await ((global::ZalnoNia.RemoteCatalogService.IVideoCatalogService)(instance)).RemovePlaylistClipAsync(playlistID, sequence);
            object[] outs = this.AllocateOutputs();
            return new System.ValueTuple<object, object[]>(null, outs);
        }
        
        public object[] AllocateInputs()
        {
            return new System.Object[2];
        }
        
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<global::System.Object>();
        }
        
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogService.IVideoCatalogService.RemovePlaylistClipAsync(long, int)", new RemovePlaylistClipAsyncOperationInvoker());
        }
    }
    
    /// <summary>
    /// Invoker for GetPlaylistClipIDs, which takes a long playlist ID and returns an int array.
    /// </summary>
    internal sealed class GetPlaylistClipIDsOperationInvoker : IOperationInvoker
    {
        
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]>> InvokeAsync(object instance, object[] inputs)
        {
            // Null becomes 0L; a boxed int instead of a boxed long throws InvalidCastException.
            long playlistID = ((inputs[0] == null) ? ((long)(0L)) : ((long)(inputs[0])));
            int[] clipIDs = ((global::ZalnoNia.RemoteCatalogService.IVideoCatalogService)(instance)).GetPlaylistClipIDs(playlistID);
            object[] outs = this.AllocateOutputs();
            // The int array is stored as a single object in the tuple, not spread into separate
            // elements, and its reference is kept as is.
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]>>(new System.ValueTuple<object, object[]>(clipIDs, outs));
        }
        
        public object[] AllocateInputs()
        {
            return new System.Object[1];
        }
        
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<global::System.Object>();
        }
        
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogService.IVideoCatalogService.GetPlaylistClipIDs(long)", new GetPlaylistClipIDsOperationInvoker());
        }
    }
    
    /// <summary>
    /// Async counterpart of GetPlaylistClipIDs.
    /// </summary>
    internal sealed class GetPlaylistClipIDsAsyncOperationInvoker : IOperationInvoker
    {
        
        public async System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]>> InvokeAsync(object instance, object[] inputs)
        {
            long playlistID = ((inputs[0] == null) ? ((long)(0L)) : ((long)(inputs[0])));
            // The awaited int array is forwarded as the tuple's result without conversion.
            int[] __result = await ((global::ZalnoNia.RemoteCatalogService.IVideoCatalogService)(instance)).GetPlaylistClipIDsAsync(playlistID);
            object[] outs = this.AllocateOutputs();
            return new System.ValueTuple<object, object[]>(__result, outs);
        }
        
        public object[] AllocateInputs()
        {
            return new System.Object[1];
        }
        
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<global::System.Object>();
        }
        
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogService.IVideoCatalogService.GetPlaylistClipIDsAsync(long)", new GetPlaylistClipIDsAsyncOperationInvoker());
        }
    }
    
    /// <summary>
    /// Invoker for SetSubtitle, which takes one Subtitle object and returns a long.
    /// </summary>
    internal sealed class SetSubtitleOperationInvoker : IOperationInvoker
    {
        
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]>> InvokeAsync(object instance, object[] inputs)
        {
            // A null slot yields a null Subtitle; any other object must be a Subtitle, or a type
            // derived from it, or InvalidCastException is thrown.
            Subtitle subtitle = ((inputs[0] == null) ? ((global::ZalnoNia.RemoteCatalogService.Subtitle)(null)) : ((global::ZalnoNia.RemoteCatalogService.Subtitle)(inputs[0])));
            // The long identifier returned by the service is kept as a value here.
            long subtitleID = ((global::ZalnoNia.RemoteCatalogService.IVideoCatalogService)(instance)).SetSubtitle(subtitle);
            object[] outs = this.AllocateOutputs();
            // Placing the long into the object-typed tuple element boxes it, so the result is a
            // boxed long.
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]>>(new System.ValueTuple<object, object[]>(subtitleID, outs));
        }
        
        public object[] AllocateInputs()
        {
            return new System.Object[1];
        }
        
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<global::System.Object>();
        }
        
        internal static void RegisterOperationInvoker()
        {
            // The parameter type appears in the key as its full name,
            // ZalnoNia.RemoteCatalogService.Subtitle, not the short name used in code.
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogService.IVideoCatalogService.SetSubtitle(ZalnoNia.RemoteCatalogService.Subtitle)", new SetSubtitleOperationInvoker());
        }
    }
    
    /// <summary>
    /// Async counterpart of SetSubtitle, with the same single Subtitle slot.
    /// </summary>
    internal sealed class SetSubtitleAsyncOperationInvoker : IOperationInvoker
    {
        
        public async System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]>> InvokeAsync(object instance, object[] inputs)
        {
            Subtitle subtitle = ((inputs[0] == null) ? ((global::ZalnoNia.RemoteCatalogService.Subtitle)(null)) : ((global::ZalnoNia.RemoteCatalogService.Subtitle)(inputs[0])));
            // The awaited long is boxed when the tuple is built on the next lines.
            long __result = await ((global::ZalnoNia.RemoteCatalogService.IVideoCatalogService)(instance)).SetSubtitleAsync(subtitle);
            object[] outs = this.AllocateOutputs();
            return new System.ValueTuple<object, object[]>(__result, outs);
        }
        
        public object[] AllocateInputs()
        {
            return new System.Object[1];
        }
        
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<global::System.Object>();
        }
        
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogService.IVideoCatalogService.SetSubtitleAsync(ZalnoNia.RemoteCatalogService.Subtitle)", new SetSubtitleAsyncOperationInvoker());
        }
    }
    
    /// <summary>
    /// Invoker for GetSubtitle, which takes one long identifier and returns a Subtitle.
    /// </summary>
    internal sealed class GetSubtitleOperationInvoker : IOperationInvoker
    {
        
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]>> InvokeAsync(object instance, object[] inputs)
        {
            // Null becomes 0L, so GetSubtitle(0) is called when the slot is empty; only a boxed
            // long converts.
            long subtitleID = ((inputs[0] == null) ? ((long)(0L)) : ((long)(inputs[0])));
            Subtitle subtitle = ((global::ZalnoNia.RemoteCatalogService.IVideoCatalogService)(instance)).GetSubtitle(subtitleID);
            object[] outs = this.AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]>>(new System.ValueTuple<object, object[]>(subtitle, outs));
        }
        
        public object[] AllocateInputs()
        {
            return new System.Object[1];
        }
        
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<global::System.Object>();
        }
        
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogService.IVideoCatalogService.GetSubtitle(long)", new GetSubtitleOperationInvoker());
        }
    }
    
    /// <summary>
    /// Async counterpart of GetSubtitle; the awaited Subtitle, which may be null, becomes the
    /// result.
    /// </summary>
    internal sealed class GetSubtitleAsyncOperationInvoker : IOperationInvoker
    {
        
        public async System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]>> InvokeAsync(object instance, object[] inputs)
        {
            long subtitleID = ((inputs[0] == null) ? ((long)(0L)) : ((long)(inputs[0])));
            Subtitle __result = await ((global::ZalnoNia.RemoteCatalogService.IVideoCatalogService)(instance)).GetSubtitleAsync(subtitleID);
            object[] outs = this.AllocateOutputs();
            return new System.ValueTuple<object, object[]>(__result, outs);
        }
        
        public object[] AllocateInputs()
        {
            return new System.Object[1];
        }
        
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<global::System.Object>();
        }
        
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogService.IVideoCatalogService.GetSubtitleAsync(long)", new GetSubtitleAsyncOperationInvoker());
        }
    }
    
    /// <summary>
    /// Invoker for GetAllSubtitles, which takes one long and returns a Subtitle array.
    /// </summary>
    internal sealed class GetAllSubtitlesOperationInvoker : IOperationInvoker
    {
        
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]>> InvokeAsync(object instance, object[] inputs)
        {
            // This clipID is a long, unlike the int clipID used by SetClipToPlaylist, so its slot
            // must hold a boxed long; a boxed int throws InvalidCastException.
            long clipID = ((inputs[0] == null) ? ((long)(0L)) : ((long)(inputs[0])));
            Subtitle[] subtitles = ((global::ZalnoNia.RemoteCatalogService.IVideoCatalogService)(instance)).GetAllSubtitles(clipID);
            object[] outs = this.AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]>>(new System.ValueTuple<object, object[]>(subtitles, outs));
        }
        
        public object[] AllocateInputs()
        {
            return new System.Object[1];
        }
        
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<global::System.Object>();
        }
        
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogService.IVideoCatalogService.GetAllSubtitles(long)", new GetAllSubtitlesOperationInvoker());
        }
    }
    
    /// <summary>
    /// Async counterpart of GetAllSubtitles, with the same long conversion at index 0.
    /// </summary>
    internal sealed class GetAllSubtitlesAsyncOperationInvoker : IOperationInvoker
    {
        
        public async System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]>> InvokeAsync(object instance, object[] inputs)
        {
            long clipID = ((inputs[0] == null) ? ((long)(0L)) : ((long)(inputs[0])));
            Subtitle[] __result = await ((global::ZalnoNia.RemoteCatalogService.IVideoCatalogService)(instance)).GetAllSubtitlesAsync(clipID);
            object[] outs = this.AllocateOutputs();
            return new System.ValueTuple<object, object[]>(__result, outs);
        }
        
        public object[] AllocateInputs()
        {
            return new System.Object[1];
        }
        
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<global::System.Object>();
        }
        
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogService.IVideoCatalogService.GetAllSubtitlesAsync(long)", new GetAllSubtitlesAsyncOperationInvoker());
        }
    }
    
    /// <summary>
    /// Invoker for the void RemoveSubtitle call, taking one long identifier.
    /// </summary>
    internal sealed class RemoveSubtitleOperationInvoker : IOperationInvoker
    {
        
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]>> InvokeAsync(object instance, object[] inputs)
        {
            // Null becomes 0L before RemoveSubtitle is called; the void call leaves null as the
            // tuple's result.
            long subtitleID = ((inputs[0] == null) ? ((long)(0L)) : ((long)(inputs[0])));
            ((global::ZalnoNia.RemoteCatalogService.IVideoCatalogService)(instance)).RemoveSubtitle(subtitleID);
            object[] outs = this.AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]>>(new System.ValueTuple<object, object[]>(null, outs));
        }
        
        public object[] AllocateInputs()
        {
            return new System.Object[1];
        }
        
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<global::System.Object>();
        }
        
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogService.IVideoCatalogService.RemoveSubtitle(long)", new RemoveSubtitleOperationInvoker());
        }
    }
    
    /// <summary>
    /// Async counterpart of RemoveSubtitle; the awaited task yields no value.
    /// </summary>
    internal sealed class RemoveSubtitleAsyncOperationInvoker : IOperationInvoker
    {
        
        public async System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]>> InvokeAsync(object instance, object[] inputs)
        {
            long subtitleID = ((inputs[0] == null) ? ((long)(0L)) : ((long)(inputs[0])));
            await ((global::ZalnoNia.RemoteCatalogService.IVideoCatalogService)(instance)).RemoveSubtitleAsync(subtitleID);
            object[] outs = this.AllocateOutputs();
            return new System.ValueTuple<object, object[]>(null, outs);
        }
        
        public object[] AllocateInputs()
        {
            return new System.Object[1];
        }
        
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<global::System.Object>();
        }
        
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogService.IVideoCatalogService.RemoveSubtitleAsync(long)", new RemoveSubtitleAsyncOperationInvoker());
        }
    }
    
    /// <summary>
    /// Invoker for the void RemoveSubtitlesFromVideo call, taking one long clip identifier.
    /// </summary>
    internal sealed class RemoveSubtitlesFromVideoOperationInvoker : IOperationInvoker
    {
        
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]>> InvokeAsync(object instance, object[] inputs)
        {
            // Null becomes 0L, and only a boxed long unboxes; for {12L} the call is
            // RemoveSubtitlesFromVideo(12).
            long clipID = ((inputs[0] == null) ? ((long)(0L)) : ((long)(inputs[0])));
            ((global::ZalnoNia.RemoteCatalogService.IVideoCatalogService)(instance)).RemoveSubtitlesFromVideo(clipID);
            object[] outs = this.AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]>>(new System.ValueTuple<object, object[]>(null, outs));
        }
        
        public object[] AllocateInputs()
        {
            return new System.Object[1];
        }
        
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<global::System.Object>();
        }
        
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogService.IVideoCatalogService.RemoveSubtitlesFromVideo(long)", new RemoveSubtitlesFromVideoOperationInvoker());
        }
    }
    
    /// <summary>
    /// Async counterpart of RemoveSubtitlesFromVideo; completion is awaited and null becomes the
    /// tuple's result.
    /// </summary>
    internal sealed class RemoveSubtitlesFromVideoAsyncOperationInvoker : IOperationInvoker
    {
        
        public async System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]>> InvokeAsync(object instance, object[] inputs)
        {
            long clipID = ((inputs[0] == null) ? ((long)(0L)) : ((long)(inputs[0])));
            await ((global::ZalnoNia.RemoteCatalogService.IVideoCatalogService)(instance)).RemoveSubtitlesFromVideoAsync(clipID);
            object[] outs = this.AllocateOutputs();
            return new System.ValueTuple<object, object[]>(null, outs);
        }
        
        public object[] AllocateInputs()
        {
            return new System.Object[1];
        }
        
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<global::System.Object>();
        }
        
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogService.IVideoCatalogService.RemoveSubtitlesFromVideoAsync(long)", new RemoveSubtitlesFromVideoAsyncOperationInvoker());
        }
    }
    
    /// <summary>
    /// Invoker for SearchSubtitlesFromString, which takes a string and a long and returns a long
    /// array.
    /// </summary>
    internal sealed class SearchSubtitlesFromStringOperationInvoker : IOperationInvoker
    {
        
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]>> InvokeAsync(object instance, object[] inputs)
        {
            // The string slot passes null through; a non-string object throws
            // InvalidCastException.
            string searchString = ((inputs[0] == null) ? ((string)(null)) : ((string)(inputs[0])));
            // Despite the name, this parameter is a long, not a bool, so the slot must hold a
            // boxed long; null becomes 0L. For {"intro", null} the call is
            // SearchSubtitlesFromString("intro", 0).
            long isSubtitleTypeTag = ((inputs[1] == null) ? ((long)(0L)) : ((long)(inputs[1])));
            // The long array is returned by reference as the tuple's single result object.
            long[] matches = ((global::ZalnoNia.RemoteCatalogService.IVideoCatalogService)(instance)).SearchSubtitlesFromString(searchString, isSubtitleTypeTag);
            object[] outs = this.AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]>>(new System.ValueTuple<object, object[]>(matches, outs));
        }
        
        public object[] AllocateInputs()
        {
            // Two slots, one for the string at index 0 and one for the long at index 1.
            return new System.Object[2];
        }
        
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<global::System.Object>();
        }
        
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogService.IVideoCatalogService.SearchSubtitlesFromString(string, long)", new SearchSubtitlesFromStringOperationInvoker());
        }
    }
    
    /// <summary>
    /// Async counterpart of SearchSubtitlesFromString, with the same string and long slot layout.
    /// </summary>
    internal sealed class SearchSubtitlesFromStringAsyncOperationInvoker : IOperationInvoker
    {
        
        public async System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]>> InvokeAsync(object instance, object[] inputs)
        {
            string searchString = ((inputs[0] == null) ? ((string)(null)) : ((string)(inputs[0])));
            long isSubtitleTypeTag = ((inputs[1] == null) ? ((long)(0L)) : ((long)(inputs[1])));
            // The awaited long array becomes the tuple's result unchanged.
            long[] __result = await ((global::ZalnoNia.RemoteCatalogService.IVideoCatalogService)(instance)).SearchSubtitlesFromStringAsync(searchString, isSubtitleTypeTag);
            object[] outs = this.AllocateOutputs();
            return new System.ValueTuple<object, object[]>(__result, outs);
        }
        
        public object[] AllocateInputs()
        {
            return new System.Object[2];
        }
        
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<global::System.Object>();
        }
        
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogService.IVideoCatalogService.SearchSubtitlesFromStringAsync(string, long)", new SearchSubtitlesFromStringAsyncOperationInvoker());
        }
    }
    
    /// <summary>
    /// Invoker for the void SetActiveCatalogInstance call, taking one long instance identifier.
    /// </summary>
    internal sealed class SetActiveCatalogInstanceOperationInvoker : IOperationInvoker
    {
        
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]>> InvokeAsync(object instance, object[] inputs)
        {
            // Null becomes 0L, so an empty slot calls SetActiveCatalogInstance(0); a boxed int
            // throws InvalidCastException.
            long catalogInstanceID = ((inputs[0] == null) ? ((long)(0L)) : ((long)(inputs[0])));
            ((global::ZalnoNia.RemoteCatalogService.IVideoCatalogService)(instance)).SetActiveCatalogInstance(catalogInstanceID);
            object[] outs = this.AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]>>(new System.ValueTuple<object, object[]>(null, outs));
        }
        
        public object[] AllocateInputs()
        {
            return new System.Object[1];
        }
        
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<global::System.Object>();
        }
        
        internal static void RegisterOperationInvoker()
        {
            // Registered under a key naming the single long parameter; unlike most operations
            // here, this one has no Async variant registered in this file.
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("ZalnoNia.RemoteCatalogService.IVideoCatalogService.SetActiveCatalogInstance(long)", new SetActiveCatalogInstanceOperationInvoker());
        }
    }
}
