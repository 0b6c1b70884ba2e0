namespace Norlelio.Docify.Domain.Enums
{
    /// <summary>
    /// Feature names under which telemetry events are sent.
    /// </summary>
    public enum EventCategory
    {
        AUTHEN
    }

    public enum AuthenEvent
    {
        CLICK_LOGIN,
        LOGIN_SUCCESS
    }
}
