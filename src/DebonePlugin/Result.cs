/*
 * Holds either a success value or an error message. The private constructors make Success and
 * Failure the only ways to create one, so IsSuccess always matches which field is set.
 */
namespace Resto.Front.Api.VELRERIA.DebonePlugin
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
