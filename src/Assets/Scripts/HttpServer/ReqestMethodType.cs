/// <summary>
/// HttpRooter の HTTP メソッド (HttpListenerRequest.HttpMethod と同じ綴り)
/// </summary>
public enum ReqestMethodType
{
    GET,
    POST,
}
