/// <summary>
/// Holds the chat error code for exceeding the favorites maximum.
/// </summary>
public class ChatProperties
{
    public ChatProperties() { }

    public const int CHAT_MAX_FAVORITE_EXCEEDED_ERROR = -2;
}
