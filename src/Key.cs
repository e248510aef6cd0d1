namespace Pelmerel.Connect.Product.Installer
{
	/// <summary>
	/// The licence key the user entered; Empty stands for "continue without key".
	/// </summary>
	public sealed class Key
	{
		public static readonly Key Empty = new Key(string.Empty);

		public Key(string value)
		{
			Value = value;
		}

		public string Value { get; }
	}
}
