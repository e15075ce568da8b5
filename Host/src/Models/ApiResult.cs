namespace Host.Models;

/// <summary>
/// Reply of a REST action that returns no data: Ok carries a message, Fail an error.
/// </summary>
public class ApiResult
{
    public bool Success { get; set; }

    public string? Message { get; set; }

    public string? Error { get; set; }

    public static ApiResult Ok(string message)
    {
        return new ApiResult { Success = true, Message = message };
    }

    public static ApiResult Fail(string error)
    {
        return new ApiResult { Success = false, Error = error };
    }
}

/// <summary>
/// Reply of a REST action that returns data; Total is the count before paging, when given.
/// </summary>
public class ApiResponse<T>
{
    public bool Success { get; set; }

    public T? Data { get; set; }

    public int? Total { get; set; }

    public string? Error { get; set; }

    public static ApiResponse<T> Ok(T data, int? total = null)
    {
        return new ApiResponse<T> { Success = true, Data = data, Total = total };
    }

    public static ApiResponse<T> Fail(string error)
    {
        return new ApiResponse<T> { Success = false, Error = error };
    }
}
