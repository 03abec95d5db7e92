namespace AggrServ
{
    /// <summary>
    /// A chat of ChatPageModel; nothing reads its content.
    /// </summary>
    public class Chat
    {
    }
}
