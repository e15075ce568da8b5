#pragma warning disable
namespace CoreWCF.Dispatcher {
    using System;
    /// <summary>
    /// Passes six positional arguments to UpdateTrainedTag and returns the bool it reports as the
    /// operation's result.
    /// </summary>
    internal sealed class UpdateTrainedTagInvoker : IOperationInvoker {
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> > InvokeAsync(object instance, object[] inputs) {
            // A null value-type slot falls back to its default instead of throwing. A non-null
            // slot must hold a boxed long exactly, because unboxing a boxed int as long raises
            // InvalidCastException.
            long @__paramId = inputs[0] == null ? ((long) 0) : ((long) inputs[0]);
            string @__tagName = inputs[1] == null ? null : ((string) inputs[1]);
            string @__tagGroup = inputs[2] == null ? null : ((string) inputs[2]);
            // The && short-circuits, so a null slot yields false without unboxing. Example: inputs
            // {5L, "A", null, null, 1.5, null} gives id 5, name "A", group null, isNamed false, x
            // 1.5 and y 0.0.
            bool @__isNamed = (inputs[3] != null) && ((bool) inputs[3]);
            double @__x = inputs[4] == null ? ((double) 0) : ((double) inputs[4]);
            double @__y = inputs[5] == null ? ((double) 0) : ((double) inputs[5]);
            // If instance does not implement IVideoCatalogService this cast throws
            // InvalidCastException. Because InvokeAsync is not an async method, any exception from
            // the service call escapes directly from InvokeAsync rather than being stored in the
            // returned ValueTask.
            bool @result = ((global::VideoCatalogService.IVideoCatalogService) instance).UpdateTrainedTag(@__paramId, @__tagName, @__tagGroup, @__isNamed, @__x, @__y);
            // No parameter of the operation is out or ref, so there is nothing to place in the
            // outputs array.
            object[] outputs = AllocateOutputs();
            // The ValueTask is constructed from a finished tuple, so it is complete on return. The
            // bool result is boxed into the tuple's object slot.
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> >((@result, outputs));
        }

        /// <summary>
        /// Sized to the six parameters read by InvokeAsync. Slot order must match the index each
        /// read uses, and a shorter array would make InvokeAsync throw IndexOutOfRangeException.
        /// </summary>
        public object[] AllocateInputs() {
            return new object[6];
        }

        /// <summary>
        /// Array.Empty returns a shared cached instance, so no array is allocated per call.
        /// </summary>
        private object[] AllocateOutputs() {
            return Array.Empty<object>();
        }

        /// <summary>
        /// Pairs a new invoker with a key naming the interface method and its six parameter types
        /// in order. These are the same types and the same order that InvokeAsync reads from the
        /// input slots.
        /// </summary>
        internal static void RegisterOperationInvoker() {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(@"VideoCatalogService.IVideoCatalogService.UpdateTrainedTag(long, string, string, bool, double, double)", new UpdateTrainedTagInvoker());
        }
    }
}

namespace CoreWCF.Dispatcher {
    using System;
    /// <summary>
    /// Forwards an id, raw image bytes, a second id and two strings to AddTrainedTagExample, and
    /// returns the long it yields.
    /// </summary>
    internal sealed class AddTrainedTagExampleInvoker : IOperationInvoker {
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> > InvokeAsync(object instance, object[] inputs) {
            long @__paramId = inputs[0] == null ? ((long) 0) : ((long) inputs[0]);
            // The byte array reference in the slot, or null, goes to the service as it is. This
            // layer checks neither its length nor its contents.
            byte[] @imageData = inputs[1] == null ? null : ((byte[]) inputs[1]);
            // As with slot 0, a null here becomes 0, so once the value reaches the service an
            // absent value cannot be told apart from an explicit zero.
            long @__removedCharacterId = inputs[2] == null ? ((long) 0) : ((long) inputs[2]);
            string @__tagName = inputs[3] == null ? null : ((string) inputs[3]);
            string @__tagGroup = inputs[4] == null ? null : ((string) inputs[4]);
            // The long result is boxed into the tuple's object slot on return.
            long @result = ((global::VideoCatalogService.IVideoCatalogService) instance).AddTrainedTagExample(@__paramId, @imageData, @__removedCharacterId, @__tagName, @__tagGroup);
            object[] outputs = AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> >((@result, outputs));
        }

        public object[] AllocateInputs() {
            // Five slots, one for each parameter of AddTrainedTagExample in declaration order.
            return new object[5];
        }

        private object[] AllocateOutputs() {
            return Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker() {
            // The key lists byte[] in second position, matching slot 1 as read by InvokeAsync.
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(@"VideoCatalogService.IVideoCatalogService.AddTrainedTagExample(long, byte[], long, string, string)", new AddTrainedTagExampleInvoker());
        }
    }
}

namespace CoreWCF.Dispatcher {
    using System;
    /// <summary>
    /// Looks up examples by one id and returns the TrainedTagExampleDTO array from
    /// GetTrainedTagExamples without change, including null if the service returns null.
    /// </summary>
    internal sealed class GetTrainedTagExamplesInvoker : IOperationInvoker {
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> > InvokeAsync(object instance, object[] inputs) {
            // When the slot is null, the service receives 0 as the id.
            long @__paramId = inputs[0] == null ? ((long) 0) : ((long) inputs[0]);
            global::VideoCatalogService.TrainedTagExampleDTO[] @result = ((global::VideoCatalogService.IVideoCatalogService) instance).GetTrainedTagExamples(@__paramId);
            object[] outputs = AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> >((@result, outputs));
        }

        public object[] AllocateInputs() {
            // A single slot for the id.
            return new object[1];
        }

        private object[] AllocateOutputs() {
            return Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker() {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(@"VideoCatalogService.IVideoCatalogService.GetTrainedTagExamples(long)", new GetTrainedTagExamplesInvoker());
        }
    }
}

namespace CoreWCF.Dispatcher {
    using System;
    /// <summary>
    /// Forwards one example id to DeleteTrainedTagExample and returns the bool it reports.
    /// </summary>
    internal sealed class DeleteTrainedTagExampleInvoker : IOperationInvoker {
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> > InvokeAsync(object instance, object[] inputs) {
            // Example: inputs {42L} passes 42, while inputs {null} passes 0.
            long @__trainedTagExampleId = inputs[0] == null ? ((long) 0) : ((long) inputs[0]);
            // The bool is the only value handed back, because no output slots carry extra data.
            bool @result = ((global::VideoCatalogService.IVideoCatalogService) instance).DeleteTrainedTagExample(@__trainedTagExampleId);
            object[] outputs = AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> >((@result, outputs));
        }

        public object[] AllocateInputs() {
            return new object[1];
        }

        private object[] AllocateOutputs() {
            return Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker() {
            // The key's single long parameter matches the one slot that AllocateInputs provides.
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(@"VideoCatalogService.IVideoCatalogService.DeleteTrainedTagExample(long)", new DeleteTrainedTagExampleInvoker());
        }
    }
}

namespace CoreWCF.Dispatcher {
    using System;
    /// <summary>
    /// Calls DeleteTrainedTag with the single id slot and returns its bool, in the same shape as
    /// the example deletion above.
    /// </summary>
    internal sealed class DeleteTrainedTagInvoker : IOperationInvoker {
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> > InvokeAsync(object instance, object[] inputs) {
            // Only the slot position matters to the call, and the local's spelling has no effect
            // on it.
            long @__paramID = inputs[0] == null ? ((long) 0) : ((long) inputs[0]);
            bool @result = ((global::VideoCatalogService.IVideoCatalogService) instance).DeleteTrainedTag(@__paramID);
            object[] outputs = AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> >((@result, outputs));
        }

        public object[] AllocateInputs() {
            // One slot for the one id parameter.
            return new object[1];
        }

        private object[] AllocateOutputs() {
            return Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker() {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(@"VideoCatalogService.IVideoCatalogService.DeleteTrainedTag(long)", new DeleteTrainedTagInvoker());
        }
    }
}

namespace CoreWCF.Dispatcher {
    using System;
    /// <summary>
    /// Passes an array of ids to GetCast and returns the Actor array it produces.
    /// </summary>
    internal sealed class GetCastInvoker : IOperationInvoker {
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> > InvokeAsync(object instance, object[] inputs) {
            // The long[] reference goes through as it is. A null slot passes null and an empty
            // array passes an empty array, so both cases are left to GetCast. A slot holding
            // another array type, such as int[], fails the cast.
            long[] @__thumbIDs = inputs[0] == null ? null : ((long[]) inputs[0]);
            global::VideoCatalogService.Actor[] @result = ((global::VideoCatalogService.IVideoCatalogService) instance).GetCast(@__thumbIDs);
            object[] outputs = AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> >((@result, outputs));
        }

        public object[] AllocateInputs() {
            return new object[1];
        }

        private object[] AllocateOutputs() {
            return Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker() {
            // The key's long[] parameter type matches the array type that InvokeAsync casts.
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(@"VideoCatalogService.IVideoCatalogService.GetCast(long[])", new GetCastInvoker());
        }
    }
}

namespace CoreWCF.Dispatcher {
    using System;
    /// <summary>
    /// Returns the ActorCompanionImage array that GetActorCompanionImages yields for one id.
    /// </summary>
    internal sealed class GetActorCompanionImagesInvoker : IOperationInvoker {
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> > InvokeAsync(object instance, object[] inputs) {
            // A null slot becomes id 0 before it reaches the service.
            long @__paramId = inputs[0] == null ? ((long) 0) : ((long) inputs[0]);
            global::VideoCatalogService.ActorCompanionImage[] @result = ((global::VideoCatalogService.IVideoCatalogService) instance).GetActorCompanionImages(@__paramId);
            object[] outputs = AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> >((@result, outputs));
        }

        public object[] AllocateInputs() {
            return new object[1];
        }

        private object[] AllocateOutputs() {
            return Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker() {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(@"VideoCatalogService.IVideoCatalogService.GetActorCompanionImages(long)", new GetActorCompanionImagesInvoker());
        }
    }
}

namespace CoreWCF.Dispatcher {
    using System;
    /// <summary>
    /// Calls the void DeleteTaggedActors with one id, so there is no return value to pass back.
    /// </summary>
    internal sealed class DeleteTaggedActorsInvoker : IOperationInvoker {
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> > InvokeAsync(object instance, object[] inputs) {
            long @__paramId = inputs[0] == null ? ((long) 0) : ((long) inputs[0]);
            ((global::VideoCatalogService.IVideoCatalogService) instance).DeleteTaggedActors(@__paramId);
            // Outputs are still produced here, so the tuple has the same shape as it has for
            // operations that return a value.
            object[] outputs = AllocateOutputs();
            // null fills the result slot because the contract method returns void.
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> >((null, outputs));
        }

        public object[] AllocateInputs() {
            return new object[1];
        }

        private object[] AllocateOutputs() {
            return Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker() {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(@"VideoCatalogService.IVideoCatalogService.DeleteTaggedActors(long)", new DeleteTaggedActorsInvoker());
        }
    }
}

namespace CoreWCF.Dispatcher {
    using System;
    /// <summary>
    /// Passes an id array to GetTagsForThumbs and returns the TagInstance array it yields.
    /// </summary>
    internal sealed class GetTagsForThumbsInvoker : IOperationInvoker {
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> > InvokeAsync(object instance, object[] inputs) {
            // As in GetCastInvoker, a null array passes through as null and is not replaced by an
            // empty array.
            long[] @__thumbIDs = inputs[0] == null ? null : ((long[]) inputs[0]);
            global::VideoCatalogService.TagInstance[] @result = ((global::VideoCatalogService.IVideoCatalogService) instance).GetTagsForThumbs(@__thumbIDs);
            object[] outputs = AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> >((@result, outputs));
        }

        public object[] AllocateInputs() {
            return new object[1];
        }

        private object[] AllocateOutputs() {
            return Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker() {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(@"VideoCatalogService.IVideoCatalogService.GetTagsForThumbs(long[])", new GetTagsForThumbsInvoker());
        }
    }
}

namespace CoreWCF.Dispatcher {
    using System;
    /// <summary>
    /// Calls RemoveTagsFromThumbnails with one id and returns its bool.
    /// </summary>
    internal sealed class RemoveTagsFromThumbnailsInvoker : IOperationInvoker {
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> > InvokeAsync(object instance, object[] inputs) {
            // A null slot becomes 0 before the call.
            long @__paramId = inputs[0] == null ? ((long) 0) : ((long) inputs[0]);
            bool @result = ((global::VideoCatalogService.IVideoCatalogService) instance).RemoveTagsFromThumbnails(@__paramId);
            object[] outputs = AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> >((@result, outputs));
        }

        public object[] AllocateInputs() {
            return new object[1];
        }

        private object[] AllocateOutputs() {
            return Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker() {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(@"VideoCatalogService.IVideoCatalogService.RemoveTagsFromThumbnails(long)", new RemoveTagsFromThumbnailsInvoker());
        }
    }
}

namespace CoreWCF.Dispatcher {
    using System;
    /// <summary>
    /// Hands a ThumbnailEntry object to the void AddVideoThumbnail and returns a null result.
    /// </summary>
    internal sealed class AddVideoThumbnailInvoker : IOperationInvoker {
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> > InvokeAsync(object instance, object[] inputs) {
            // The cast throws InvalidCastException if the slot holds some other type, while null
            // passes through to the service.
            global::VideoCatalogService.ThumbnailEntry @__thumbnail = inputs[0] == null ? null : ((global::VideoCatalogService.ThumbnailEntry) inputs[0]);
            ((global::VideoCatalogService.IVideoCatalogService) instance).AddVideoThumbnail(@__thumbnail);
            object[] outputs = AllocateOutputs();
            // The void call leaves nothing to return, so the result slot carries null.
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> >((null, outputs));
        }

        public object[] AllocateInputs() {
            return new object[1];
        }

        private object[] AllocateOutputs() {
            return Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker() {
            // The key gives the parameter's namespace-qualified type name,
            // VideoCatalogService.ThumbnailEntry, rather than a bare type name.
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(@"VideoCatalogService.IVideoCatalogService.AddVideoThumbnail(VideoCatalogService.ThumbnailEntry)", new AddVideoThumbnailInvoker());
        }
    }
}

namespace CoreWCF.Dispatcher {
    using System;
    /// <summary>
    /// Reads the same single ThumbnailEntry input as AddVideoThumbnailInvoker, but calls
    /// AddGetVideoThumbnail and returns the long it yields.
    /// </summary>
    internal sealed class AddGetVideoThumbnailInvoker : IOperationInvoker {
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> > InvokeAsync(object instance, object[] inputs) {
            global::VideoCatalogService.ThumbnailEntry @__thumbnail = inputs[0] == null ? null : ((global::VideoCatalogService.ThumbnailEntry) inputs[0]);
            // Unlike the void AddVideoThumbnail call, this one yields a long that is boxed into
            // the result.
            long @result = ((global::VideoCatalogService.IVideoCatalogService) instance).AddGetVideoThumbnail(@__thumbnail);
            object[] outputs = AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> >((@result, outputs));
        }

        public object[] AllocateInputs() {
            return new object[1];
        }

        private object[] AllocateOutputs() {
            return Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker() {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(@"VideoCatalogService.IVideoCatalogService.AddGetVideoThumbnail(VideoCatalogService.ThumbnailEntry)", new AddGetVideoThumbnailInvoker());
        }
    }
}

namespace CoreWCF.Dispatcher {
    using System;
    /// <summary>
    /// Applies one tag name to an array of ids through TagThumbs and returns its int result.
    /// </summary>
    internal sealed class TagThumbsInvoker : IOperationInvoker {
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> > InvokeAsync(object instance, object[] inputs) {
            // Slot 0 must hold the long[] and slot 1 the string, in the parameter order spelled in
            // the registration key.
            long[] @__thumbIDs = inputs[0] == null ? null : ((long[]) inputs[0]);
            string @__tagName = inputs[1] == null ? null : ((string) inputs[1]);
            // The result is boxed as an int, not as a long like the id-returning operations in
            // this file.
            int @result = ((global::VideoCatalogService.IVideoCatalogService) instance).TagThumbs(@__thumbIDs, @__tagName);
            object[] outputs = AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> >((@result, outputs));
        }

        public object[] AllocateInputs() {
            // Two slots, for the id array and the tag name.
            return new object[2];
        }

        private object[] AllocateOutputs() {
            return Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker() {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(@"VideoCatalogService.IVideoCatalogService.TagThumbs(long[], string)", new TagThumbsInvoker());
        }
    }
}

namespace CoreWCF.Dispatcher {
    using System;
    /// <summary>
    /// Returns the byte array that GetThumbnailImageFromID produces for one id.
    /// </summary>
    internal sealed class GetThumbnailImageFromIdInvoker : IOperationInvoker {
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> > InvokeAsync(object instance, object[] inputs) {
            long @__thumbnailId = inputs[0] == null ? ((long) 0) : ((long) inputs[0]);
            // The class name spells Id while the service method and the key spell ID. Only the key
            // text ties this invoker to the operation.
            byte[] @result = ((global::VideoCatalogService.IVideoCatalogService) instance).GetThumbnailImageFromID(@__thumbnailId);
            object[] outputs = AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> >((@result, outputs));
        }

        public object[] AllocateInputs() {
            return new object[1];
        }

        private object[] AllocateOutputs() {
            return Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker() {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(@"VideoCatalogService.IVideoCatalogService.GetThumbnailImageFromID(long)", new GetThumbnailImageFromIdInvoker());
        }
    }
}

namespace CoreWCF.Dispatcher {
    using System;
    /// <summary>
    /// Returns the ThumbnailEntry that GetThumbnail gives for one id.
    /// </summary>
    internal sealed class GetThumbnailInvoker : IOperationInvoker {
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> > InvokeAsync(object instance, object[] inputs) {
            long @__paramId = inputs[0] == null ? ((long) 0) : ((long) inputs[0]);
            // The entry reference, or null if the service returns null, becomes the result as it
            // is.
            global::VideoCatalogService.ThumbnailEntry @result = ((global::VideoCatalogService.IVideoCatalogService) instance).GetThumbnail(@__paramId);
            object[] outputs = AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> >((@result, outputs));
        }

        public object[] AllocateInputs() {
            return new object[1];
        }

        private object[] AllocateOutputs() {
            return Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker() {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(@"VideoCatalogService.IVideoCatalogService.GetThumbnail(long)", new GetThumbnailInvoker());
        }
    }
}

namespace CoreWCF.Dispatcher {
    using System;
    /// <summary>
    /// Calls the parameterless GetAllThumbnailTags and returns its Tag array, and InvokeAsync never
    /// reads inputs.
    /// </summary>
    internal sealed class GetAllThumbnailTagsInvoker : IOperationInvoker {
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> > InvokeAsync(object instance, object[] inputs) {
            global::VideoCatalogService.Tag[] @result = ((global::VideoCatalogService.IVideoCatalogService) instance).GetAllThumbnailTags();
            object[] outputs = AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> >((@result, outputs));
        }

        public object[] AllocateInputs() {
            // The operation takes no parameters, so the shared empty array serves as the input
            // array.
            return Array.Empty<object>();
        }

        private object[] AllocateOutputs() {
            return Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker() {
            // The empty parentheses in the key match the zero-length input array.
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(@"VideoCatalogService.IVideoCatalogService.GetAllThumbnailTags()", new GetAllThumbnailTagsInvoker());
        }
    }
}

namespace CoreWCF.Dispatcher {
    using System;
    /// <summary>
    /// Calls the void DeleteThumbnail with one id and returns a null result.
    /// </summary>
    internal sealed class DeleteThumbnailInvoker : IOperationInvoker {
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> > InvokeAsync(object instance, object[] inputs) {
            // A null slot makes the service receive id 0.
            long @__paramId = inputs[0] == null ? ((long) 0) : ((long) inputs[0]);
            ((global::VideoCatalogService.IVideoCatalogService) instance).DeleteThumbnail(@__paramId);
            object[] outputs = AllocateOutputs();
            // null stands in the result slot for the void call.
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> >((null, outputs));
        }

        public object[] AllocateInputs() {
            return new object[1];
        }

        private object[] AllocateOutputs() {
            return Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker() {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(@"VideoCatalogService.IVideoCatalogService.DeleteThumbnail(long)", new DeleteThumbnailInvoker());
        }
    }
}

namespace CoreWCF.Dispatcher {
    using System;
    /// <summary>
    /// Passes an id and a flag to GetThumbnailsForVideo and returns the Dictionary keyed by long
    /// that the service builds.
    /// </summary>
    internal sealed class GetThumbnailsForVideoInvoker : IOperationInvoker {
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> > InvokeAsync(object instance, object[] inputs) {
            long @__paramID = inputs[0] == null ? ((long) 0) : ((long) inputs[0]);
            // A null flag becomes false. Example: inputs {7L, true} calls with (7, true), and
            // inputs {7L, null} calls with (7, false).
            bool @multiImage = (inputs[1] != null) && ((bool) inputs[1]);
            // The dictionary reference is returned as it is, and this layer does not copy or
            // filter it.
            System.Collections.Generic.Dictionary<long, VideoCatalogService.ThumbnailEntry> @result = ((global::VideoCatalogService.IVideoCatalogService) instance).GetThumbnailsForVideo(@__paramID, @multiImage);
            object[] outputs = AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> >((@result, outputs));
        }

        public object[] AllocateInputs() {
            // Two slots, the id first and the flag second.
            return new object[2];
        }

        private object[] AllocateOutputs() {
            return Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker() {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(@"VideoCatalogService.IVideoCatalogService.GetThumbnailsForVideo(long, bool)", new GetThumbnailsForVideoInvoker());
        }
    }
}

namespace CoreWCF.Dispatcher {
    using System;
    /// <summary>
    /// Returns the long id array that GetThumbnailsIDsForVideo yields for one id.
    /// </summary>
    internal sealed class GetThumbnailsIdsForVideoInvoker : IOperationInvoker {
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> > InvokeAsync(object instance, object[] inputs) {
            long @__id = inputs[0] == null ? ((long) 0) : ((long) inputs[0]);
            // The class name spells Ids while the called method spells IDs, and the key uses the
            // method's spelling.
            long[] @result = ((global::VideoCatalogService.IVideoCatalogService) instance).GetThumbnailsIDsForVideo(@__id);
            object[] outputs = AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> >((@result, outputs));
        }

        public object[] AllocateInputs() {
            return new object[1];
        }

        private object[] AllocateOutputs() {
            return Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker() {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(@"VideoCatalogService.IVideoCatalogService.GetThumbnailsIDsForVideo(long)", new GetThumbnailsIdsForVideoInvoker());
        }
    }
}

namespace CoreWCF.Dispatcher {
    using System;
    /// <summary>
    /// Calls the parameterless GetAllCoverImages and returns its CoverImage array.
    /// </summary>
    internal sealed class GetAllCoverImagesInvoker : IOperationInvoker {
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> > InvokeAsync(object instance, object[] inputs) {
            global::VideoCatalogService.CoverImage[] @result = ((global::VideoCatalogService.IVideoCatalogService) instance).GetAllCoverImages();
            object[] outputs = AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> >((@result, outputs));
        }

        public object[] AllocateInputs() {
            // A zero-length input array, since the operation takes no arguments.
            return Array.Empty<object>();
        }

        private object[] AllocateOutputs() {
            return Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker() {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(@"VideoCatalogService.IVideoCatalogService.GetAllCoverImages()", new GetAllCoverImagesInvoker());
        }
    }
}

namespace CoreWCF.Dispatcher {
    using System;
    /// <summary>
    /// Returns a single CoverImage, not an array, from GetCoverImagesForVideo for one id.
    /// </summary>
    internal sealed class GetCoverImagesForVideoInvoker : IOperationInvoker {
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> > InvokeAsync(object instance, object[] inputs) {
            long @__paramId = inputs[0] == null ? ((long) 0) : ((long) inputs[0]);
            // The plural name aside, the declared result type is one CoverImage.
            global::VideoCatalogService.CoverImage @result = ((global::VideoCatalogService.IVideoCatalogService) instance).GetCoverImagesForVideo(@__paramId);
            object[] outputs = AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> >((@result, outputs));
        }

        public object[] AllocateInputs() {
            return new object[1];
        }

        private object[] AllocateOutputs() {
            return Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker() {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(@"VideoCatalogService.IVideoCatalogService.GetCoverImagesForVideo(long)", new GetCoverImagesForVideoInvoker());
        }
    }
}

namespace CoreWCF.Dispatcher {
    using System;
    /// <summary>
    /// Passes an id and a string array to the void AddCompanionImages and returns a null result.
    /// </summary>
    internal sealed class AddCompanionImagesInvoker : IOperationInvoker {
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> > InvokeAsync(object instance, object[] inputs) {
            long @__paramId = inputs[0] == null ? ((long) 0) : ((long) inputs[0]);
            // A null array passes through as null, and the strings inside are not checked here.
            string[] @__paths = inputs[1] == null ? null : ((string[]) inputs[1]);
            ((global::VideoCatalogService.IVideoCatalogService) instance).AddCompanionImages(@__paramId, @__paths);
            object[] outputs = AllocateOutputs();
            // The void call yields nothing, so the result slot is null.
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> >((null, outputs));
        }

        public object[] AllocateInputs() {
            return new object[2];
        }

        private object[] AllocateOutputs() {
            return Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker() {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(@"VideoCatalogService.IVideoCatalogService.AddCompanionImages(long, string[])", new AddCompanionImagesInvoker());
        }
    }
}

namespace CoreWCF.Dispatcher {
    using System;
    /// <summary>
    /// Passes an id and two strings to AddCompanionImage and returns the long it yields.
    /// </summary>
    internal sealed class AddCompanionImageInvoker : IOperationInvoker {
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> > InvokeAsync(object instance, object[] inputs) {
            long @__paramID = inputs[0] == null ? ((long) 0) : ((long) inputs[0]);
            // The two strings are positional. Slot 1 feeds bodyType and slot 2 feeds filePath, so
            // swapping them in the input array would silently swap the arguments.
            string @__bodyType = inputs[1] == null ? null : ((string) inputs[1]);
            string @__filePath = inputs[2] == null ? null : ((string) inputs[2]);
            long @result = ((global::VideoCatalogService.IVideoCatalogService) instance).AddCompanionImage(@__paramID, @__bodyType, @__filePath);
            object[] outputs = AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> >((@result, outputs));
        }

        public object[] AllocateInputs() {
            // Three slots, the id followed by the two strings.
            return new object[3];
        }

        private object[] AllocateOutputs() {
            return Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker() {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(@"VideoCatalogService.IVideoCatalogService.AddCompanionImage(long, string, string)", new AddCompanionImageInvoker());
        }
    }
}

namespace CoreWCF.Dispatcher {
    using System;
    /// <summary>
    /// Calls the void RemoveVideoCompanionImage with one id and returns a null result.
    /// </summary>
    internal sealed class RemoveVideoCompanionImageInvoker : IOperationInvoker {
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> > InvokeAsync(object instance, object[] inputs) {
            // A null slot makes the service receive 0.
            long @__id = inputs[0] == null ? ((long) 0) : ((long) inputs[0]);
            ((global::VideoCatalogService.IVideoCatalogService) instance).RemoveVideoCompanionImage(@__id);
            object[] outputs = AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> >((null, outputs));
        }

        public object[] AllocateInputs() {
            return new object[1];
        }

        private object[] AllocateOutputs() {
            return Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker() {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(@"VideoCatalogService.IVideoCatalogService.RemoveVideoCompanionImage(long)", new RemoveVideoCompanionImageInvoker());
        }
    }
}

namespace CoreWCF.Dispatcher {
    using System;
    /// <summary>
    /// Returns the long that GetCompanionImageID yields for an id and a string.
    /// </summary>
    internal sealed class GetCompanionImageIdInvoker : IOperationInvoker {
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> > InvokeAsync(object instance, object[] inputs) {
            long @__paramID = inputs[0] == null ? ((long) 0) : ((long) inputs[0]);
            // A null string passes through as null, while a null id becomes 0 on the line above.
            string @__bodyType = inputs[1] == null ? null : ((string) inputs[1]);
            long @result = ((global::VideoCatalogService.IVideoCatalogService) instance).GetCompanionImageID(@__paramID, @__bodyType);
            object[] outputs = AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> >((@result, outputs));
        }

        public object[] AllocateInputs() {
            return new object[2];
        }

        private object[] AllocateOutputs() {
            return Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker() {
            // The key's long, string order matches slots 0 and 1.
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(@"VideoCatalogService.IVideoCatalogService.GetCompanionImageID(long, string)", new GetCompanionImageIdInvoker());
        }
    }
}

namespace CoreWCF.Dispatcher {
    using System;
    /// <summary>
    /// Takes one string and returns the long from GetVideoFileIDForCompanionImage.
    /// </summary>
    internal sealed class GetVideoFileIdForCompanionImageInvoker : IOperationInvoker {
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> > InvokeAsync(object instance, object[] inputs) {
            // The only input here is a reference type, so a null slot reaches the service as null
            // rather than a default.
            string @__path = inputs[0] == null ? null : ((string) inputs[0]);
            long @result = ((global::VideoCatalogService.IVideoCatalogService) instance).GetVideoFileIDForCompanionImage(@__path);
            object[] outputs = AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> >((@result, outputs));
        }

        public object[] AllocateInputs() {
            return new object[1];
        }

        private object[] AllocateOutputs() {
            return Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker() {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(@"VideoCatalogService.IVideoCatalogService.GetVideoFileIDForCompanionImage(string)", new GetVideoFileIdForCompanionImageInvoker());
        }
    }
}

namespace CoreWCF.Dispatcher {
    using System;
    /// <summary>
    /// Passes three longs to the void SetCoverImages and returns a null result.
    /// </summary>
    internal sealed class SetCoverImagesInvoker : IOperationInvoker {
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> > InvokeAsync(object instance, object[] inputs) {
            long @__paramID = inputs[0] == null ? ((long) 0) : ((long) inputs[0]);
            long @__coverThumbnailID = inputs[1] == null ? ((long) 0) : ((long) inputs[1]);
            // Each of the three id slots defaults to 0 on its own. Example: inputs {3L, null, 9L}
            // calls SetCoverImages(3, 0, 9).
            long @__coverActorID = inputs[2] == null ? ((long) 0) : ((long) inputs[2]);
            ((global::VideoCatalogService.IVideoCatalogService) instance).SetCoverImages(@__paramID, @__coverThumbnailID, @__coverActorID);
            object[] outputs = AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> >((null, outputs));
        }

        public object[] AllocateInputs() {
            // Three slots, matching the key's (long, long, long).
            return new object[3];
        }

        private object[] AllocateOutputs() {
            return Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker() {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(@"VideoCatalogService.IVideoCatalogService.SetCoverImages(long, long, long)", new SetCoverImagesInvoker());
        }
    }
}

namespace CoreWCF.Dispatcher {
    using System;
    /// <summary>
    /// Passes two path strings to UpdateCompanionImagePath and returns its bool.
    /// </summary>
    internal sealed class UpdateCompanionImagePathInvoker : IOperationInvoker {
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> > InvokeAsync(object instance, object[] inputs) {
            string @__path = inputs[0] == null ? null : ((string) inputs[0]);
            // Slot 0 is the existing path and slot 1 the new one, following parameter order, and
            // either may be null.
            string @__newPath = inputs[1] == null ? null : ((string) inputs[1]);
            bool @result = ((global::VideoCatalogService.IVideoCatalogService) instance).UpdateCompanionImagePath(@__path, @__newPath);
            object[] outputs = AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> >((@result, outputs));
        }

        public object[] AllocateInputs() {
            return new object[2];
        }

        private object[] AllocateOutputs() {
            return Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker() {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(@"VideoCatalogService.IVideoCatalogService.UpdateCompanionImagePath(string, string)", new UpdateCompanionImagePathInvoker());
        }
    }
}

namespace CoreWCF.Dispatcher {
    using System;
    /// <summary>
    /// Passes an id and a path to the void SetCompanionImagePath and returns a null result.
    /// </summary>
    internal sealed class SetCompanionImagePathInvoker : IOperationInvoker {
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> > InvokeAsync(object instance, object[] inputs) {
            long @__id = inputs[0] == null ? ((long) 0) : ((long) inputs[0]);
            // The path string goes through without any check, including when it is null.
            string @__path = inputs[1] == null ? null : ((string) inputs[1]);
            ((global::VideoCatalogService.IVideoCatalogService) instance).SetCompanionImagePath(@__id, @__path);
            object[] outputs = AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> >((null, outputs));
        }

        public object[] AllocateInputs() {
            return new object[2];
        }

        private object[] AllocateOutputs() {
            return Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker() {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(@"VideoCatalogService.IVideoCatalogService.SetCompanionImagePath(long, string)", new SetCompanionImagePathInvoker());
        }
    }
}

namespace CoreWCF.Dispatcher {
    using System;
    /// <summary>
    /// Returns one VideoCompanionImage from GetVideoCompanionImage for an id.
    /// </summary>
    internal sealed class GetVideoCompanionImageInvoker : IOperationInvoker {
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> > InvokeAsync(object instance, object[] inputs) {
            long @__id = inputs[0] == null ? ((long) 0) : ((long) inputs[0]);
            // The single object, or null, becomes the result as it is.
            global::VideoCatalogService.VideoCompanionImage @result = ((global::VideoCatalogService.IVideoCatalogService) instance).GetVideoCompanionImage(@__id);
            object[] outputs = AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> >((@result, outputs));
        }

        public object[] AllocateInputs() {
            return new object[1];
        }

        private object[] AllocateOutputs() {
            return Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker() {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(@"VideoCatalogService.IVideoCatalogService.GetVideoCompanionImage(long)", new GetVideoCompanionImageInvoker());
        }
    }
}

namespace CoreWCF.Dispatcher {
    using System;
    /// <summary>
    /// Returns the VideoCompanionImage array from GetVideoCompanionImages for one id.
    /// </summary>
    internal sealed class GetVideoCompanionImagesInvoker : IOperationInvoker {
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> > InvokeAsync(object instance, object[] inputs) {
            long @__paramId = inputs[0] == null ? ((long) 0) : ((long) inputs[0]);
            // Unlike GetVideoCompanionImageInvoker, which returns one object, this operation
            // yields an array.
            global::VideoCatalogService.VideoCompanionImage[] @result = ((global::VideoCatalogService.IVideoCatalogService) instance).GetVideoCompanionImages(@__paramId);
            object[] outputs = AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> >((@result, outputs));
        }

        public object[] AllocateInputs() {
            return new object[1];
        }

        private object[] AllocateOutputs() {
            return Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker() {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(@"VideoCatalogService.IVideoCatalogService.GetVideoCompanionImages(long)", new GetVideoCompanionImagesInvoker());
        }
    }
}

namespace CoreWCF.Dispatcher {
    using System;
    /// <summary>
    /// Passes an int and a bool to GetAllVideoCompanionImages and returns its VideoCompanionImage
    /// array.
    /// </summary>
    internal sealed class GetAllVideoCompanionImagesInvoker : IOperationInvoker {
        public System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> > InvokeAsync(object instance, object[] inputs) {
            // This slot unboxes as int, unlike the long slots elsewhere in this file, so a boxed
            // long here throws InvalidCastException, and null becomes 0. Example: inputs {20,
            // true} calls with (20, true).
            int @skip = inputs[0] == null ? ((int) 0) : ((int) inputs[0]);
            // A null flag becomes false without unboxing, because of the short-circuit.
            bool @onlySelected = (inputs[1] != null) && ((bool) inputs[1]);
            VideoCatalogService.VideoCompanionImage[] @result = ((global::VideoCatalogService.IVideoCatalogService) instance).GetAllVideoCompanionImages(@skip, @onlySelected);
            object[] outputs = AllocateOutputs();
            return new System.Threading.Tasks.ValueTask<System.ValueTuple<object, object[]> >((@result, outputs));
        }

        public object[] AllocateInputs() {
            // Two slots, the int first and the bool second.
            return new object[2];
        }

        private object[] AllocateOutputs() {
            return Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker() {
            // The key spells the first parameter as int, matching the unboxing in InvokeAsync.
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(@"VideoCatalogService.IVideoCatalogService.GetAllVideoCompanionImages(int, bool)", new GetAllVideoCompanionImagesInvoker());
        }
    }
}
#pragma warning restore
