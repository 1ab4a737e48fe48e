// A small replacement of the asset-loading library, written for this project: the handle of an asset operation that finishes on a later frame.
using System;
using System.Collections;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }

    /// <summary>
    /// Work started on one frame and done on the first later frame on which anyone looks at it
    /// (a coroutine waiting on the handle looks every frame), or at once by WaitForCompletion.
    /// </summary>
    internal interface IAssetOperation
    {
        bool IsDone { get; }
        object Result { get; }
        bool Released { get; set; }
    }

    internal sealed class AssetOperation<TObject> : IAssetOperation
    {
        private readonly Func<TObject> work;
        private readonly int startFrame;

        public AssetOperation(Func<TObject> work)
        {
            this.work = work;
            startFrame = Time.frameCount;
        }

        public AsyncOperationStatus Status { get; private set; }
        public TObject Result { get; private set; }
        public bool Released { get; set; }
        object IAssetOperation.Result => Result;

        public bool IsDone
        {
            get
            {
                if (Status == AsyncOperationStatus.None && Time.frameCount > startFrame)
                {
                    Complete();
                }
                return Status != AsyncOperationStatus.None;
            }
        }

        public void Complete()
        {
            if (Status != AsyncOperationStatus.None)
            {
                return;
            }
            Result = work();
            Status = Result != null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
        }
    }

    /// <summary>
    /// A coroutine can yield it: it is an enumerator that keeps going until the operation is done.
    /// </summary>
    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        private readonly AssetOperation<TObject> operation;

        internal AsyncOperationHandle(AssetOperation<TObject> operation)
        {
            this.operation = operation;
        }

        internal AssetOperation<TObject> Operation => operation;

        public bool IsDone => IsValid() && operation.IsDone;

        public AsyncOperationStatus Status => IsDone ? operation.Status : AsyncOperationStatus.None;

        public TObject Result => IsDone ? operation.Result : default;

        public bool IsValid()
        {
            return operation != null && !operation.Released;
        }

        /// <summary>Finishes the operation now and returns its result.</summary>
        public TObject WaitForCompletion()
        {
            if (!IsValid())
            {
                return default;
            }
            operation.Complete();
            return operation.Result;
        }

        object IEnumerator.Current => null;

        bool IEnumerator.MoveNext()
        {
            return IsValid() && !operation.IsDone;
        }

        void IEnumerator.Reset()
        {
        }
    }
}
