namespace Assets.ViewModel.Base.Common.Contextes.Core
{
	/// <summary>
	/// A text with the index of the format its label shows it in (for a resource warning: 1 titanite,
	/// 2 uranium, 3 money); 0 is the label's plain format.
	/// </summary>
	public struct FormattedString
	{
		public string Value;
		public int Index;

		public override string ToString()
		{
			return Value;
		}
	}
}
