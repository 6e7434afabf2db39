using System;

namespace CommonHelpers
{
    /// <summary>
    /// The outcome of an operation: success, or the exception that made it fail.
    /// </summary>
    public class ResultModel
    {
        public bool IsSuccess { get; private set; }

        public Exception Error { get; private set; }

        public ResultModel(bool isSuccess)
        {
            IsSuccess = isSuccess;
        }

        public ResultModel(Exception error)
        {
            Error = error;
        }
    }

    /// <summary>
    /// The outcome of an operation that yields data on success.
    /// </summary>
    public class ResultModel<T> : ResultModel
    {
        public T Data { get; private set; }

        public ResultModel(T data) : base(true)
        {
            Data = data;
        }

        public ResultModel(bool isSuccess) : base(isSuccess)
        {
        }

        public ResultModel(Exception error) : base(error)
        {
        }
    }
}
