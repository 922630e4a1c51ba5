namespace Five.Security
{
	/// <summary>
	/// An int kept masked in memory (XOR with a random mask, renewed on every change), so it is not
	/// found or changed by scanning memory for the plain number.
	/// </summary>
	public class SecureScore
	{
		private int mask;
		private int masked;

		public SecureScore(int value)
		{
			Set(value);
		}

		public void Set(int value)
		{
			// System.Random, so the game's own UnityEngine.Random sequence is not disturbed.
			mask = System.Random.Shared.Next(int.MinValue, int.MaxValue);
			masked = value ^ mask;
		}

		public void Add(int value)
		{
			Set(Decrypt() + value);
		}

		public int Decrypt()
		{
			return masked ^ mask;
		}

		public override string ToString()
		{
			return Decrypt().ToString();
		}
	}
}
