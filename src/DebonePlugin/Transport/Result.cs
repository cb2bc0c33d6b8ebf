/*
 * Holds either a successful value or an error message; the private constructors mean instances
 * come only from Success, which sets IsSuccess, or Failure, which leaves it false.
 */
namespace Resto.Front.Api.VELRERIA.DebonePlugin.Transport
{
    public class Result<T>
    {
        public bool IsSuccess { get; }
        public T Value { get; }
        public string Error { get; }

        private Result(T value)
        {
            IsSuccess = true;
            Value = value;
        }

        private Result(string error)
        {
            IsSuccess = false;
            Error = error;
        }

        public static Result<T> Success(T value) => new Result<T>(value);
        public static Result<T> Failure(string error) => new Result<T>(error);
    }
}
