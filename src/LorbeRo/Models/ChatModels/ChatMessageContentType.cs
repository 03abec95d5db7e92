namespace LorbeRo.Models.ChatModels
{
    //Типы элементов контента чатового сообщения
    public enum ChatMessageContentType
    {
        /// <summary>
        /// Values start at 1 and are shared with stored messages.
        /// </summary>
        Text = 1,
        Image = 2,
        File = 3
    }
}
