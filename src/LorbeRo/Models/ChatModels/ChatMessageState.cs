namespace LorbeRo.Models.ChatModels
{
    //Статусы сообщений (в основном для исходящих)
    public enum ChatMessageState
    {
        /// <summary>
        /// Sending moves to Sended or SendError; values start at 1.
        /// </summary>
        New=1,
        Sending=2,
        Sended=3,
        SendError=4
    }
}
