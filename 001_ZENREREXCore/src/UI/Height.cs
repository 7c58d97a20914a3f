namespace ZENREREX.Core.UI
{
	/// <summary>
	/// A height in pixels. Converts to and from int both ways; null counts as 0. The presets serve as
	/// LabelElement.MaximumHeight, where None (0) means no limit.
	/// </summary>
	public sealed class Height
	{
		private readonly int value;

		public Height(int value)
		{
			this.value = value;
		}

		public static Height None { get { return new Height(0); } }

		/// <summary>
		/// One row, the normal element height.
		/// </summary>
		public static Height SingleLine { get { return new Height(Graphics.DipToPixels(48)); } }

		/// <summary>
		/// About three lines of text.
		/// </summary>
		public static Height Small { get { return new Height(Graphics.DipToPixels(96)); } }

		/// <summary>
		/// About eight lines of text, for normal notes.
		/// </summary>
		public static Height ForNormal { get { return new Height(Graphics.DipToPixels(192)); } }

		public static implicit operator int(Height height)
		{
			return height is null ? 0 : height.value;
		}

		public static implicit operator Height(int value)
		{
			return new Height(value);
		}

		/// <summary>
		/// Equal when both are null or both have the same value.
		/// </summary>
		public static bool operator ==(Height a, Height b)
		{
			if (a is null || b is null)
				return a is null && b is null;
			return a.value == b.value;
		}

		public static bool operator !=(Height a, Height b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return obj is Height && this == (Height)obj;
		}

		public override int GetHashCode()
		{
			return value;
		}

		public override string ToString()
		{
			return value.ToString();
		}
	}
}
