namespace LorbeRo.Models.ChatModels
{
	//Типы участников чата
	public enum ChatMemberType
	{
		/// <summary>
		/// Numeric values are shared with the server; do not renumber.
		/// </summary>
		User = 1,
		Client = 2,
		Unit = 3,
		Group = 4
	}
}
