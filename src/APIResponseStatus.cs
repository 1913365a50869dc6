
/// <summary>
/// APIのレスポンス status の値
/// </summary>
public enum APIResponseStatus
{
    Success = 0,
}
